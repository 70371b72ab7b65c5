/*
 * Tracks the player's first-time tutorial progress and unlocks UI sections. Each Update picks the
 * furthest qualifying Money destination from the data manager's item amounts. From that and launch
 * slot 0 it derives the current step and a progress parameter, and reports each new state to
 * tracking once. It then latches unlock flags, and once no linear step remains it picks a
 * post-tutorial hint and opens or closes the parent's popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melnovia;
using DG.Tweening;
using Slash.Unity.DataBind.Core.Data;
using Slash.Unity.DataBind.Core.Presentation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket {
    public class TutorialContext : UpdatedContext {

        /// <summary>
        /// Last state string sent to tracking, including any step parameter; compared against so
        /// each state is reported once.
        /// </summary>
        private string currentState;
        /// <summary>
        /// Last hint opened automatically, so the same hint is not reopened on every tick.
        /// </summary>
        private string postTutorialStepAutoOpened;
        private IdleRocketGame game;
        private IdleRocketGameContext parent;

        private readonly BoolProperty charactersUnlockedProperty = new BoolProperty(false);
        private readonly BoolProperty premiumUnlockedProperty = new BoolProperty(false);
        private readonly BoolProperty mapUnlockedProperty = new BoolProperty(false);
        private readonly BoolProperty navigationUnlockedProperty = new BoolProperty(false);
        private readonly BoolProperty offersUnlockedProperty = new BoolProperty(false);
        private readonly BoolProperty promosUnlockedProperty = new BoolProperty(false);
        private readonly Property<string> currentStepProperty = new Property<string>();
        private readonly IntProperty currentStepNumberProperty = new IntProperty();
        /// <summary>
        /// Initialised from the length of ALL_STEPS, so it is 9 and matches the 1-based
        /// CurrentStepNumber.
        /// </summary>
        private readonly IntProperty maxStepNumberProperty = new IntProperty(ALL_STEPS.Length);
        private readonly Property<string> postTutorialStepProperty = new Property<string>();
        private readonly BoolProperty showPostTutorialStepProperty = new BoolProperty(false);

        /// <summary>
        /// Ids of rocket destinations whose income type is "Money", in definition order; Update
        /// scans them from the end.
        /// </summary>
        private List<string> progressDestinations = new List<string>();

        public TutorialContext(IdleRocketGame game, IdleRocketGameContext parent) {
            this.game = game;
            this.parent = parent;
            List<DestinationDefinition> rocketDest = Definitions.GetRocketDestinationDefinitions();
            for (int i = 0; i < rocketDest.Count; i++) {
                if (rocketDest[i].IncomeType.Equals("Money")) {
                    progressDestinations.Add(rocketDest[i].DestinationId);
                }
            }
        }

        /// <summary>
        /// Reports initialized unconditionally.
        /// </summary>
        public override bool Initialized {
            get {
                return true;
            }
        }

        [DataBindProperty]
        public bool CharactersUnlocked {
            get {
                return this.charactersUnlockedProperty.Value;
            }
            set {
                this.charactersUnlockedProperty.Value = value;
            }
        }

        [DataBindProperty]
        public bool PremiumUnlocked {
            get {
                return this.premiumUnlockedProperty.Value;
            }
            set {
                this.premiumUnlockedProperty.Value = value;
            }
        }

        [DataBindProperty]
        public bool MapUnlocked {
            get {
                return this.mapUnlockedProperty.Value;
            }
            set {
                this.mapUnlockedProperty.Value = value;
            }
        }

        [DataBindProperty]
        public bool NavigationUnlocked {
            get {
                return this.navigationUnlockedProperty.Value;
            }
            set {
                this.navigationUnlockedProperty.Value = value;
            }
        }

        [DataBindProperty]
        public bool OffersUnlocked {
            get {
                return this.offersUnlockedProperty.Value;
            }
            set {
                this.offersUnlockedProperty.Value = value;
            }
        }

        [DataBindProperty]
        public bool PromosUnlocked {
            get {
                return this.promosUnlockedProperty.Value;
            }
            set {
                this.promosUnlockedProperty.Value = value;
            }
        }

        [DataBindProperty]
        public string CurrentStep {
            get {
                return this.currentStepProperty.Value;
            }
            set {
                this.currentStepProperty.Value = value;
            }
        }

        [DataBindProperty]
        public int CurrentStepNumber {
            get {
                return this.currentStepNumberProperty.Value;
            }
            set {
                this.currentStepNumberProperty.Value = value;
            }
        }

        [DataBindProperty]
        public int MaxStepNumber {
            get {
                return this.maxStepNumberProperty.Value;
            }
            set {
                this.maxStepNumberProperty.Value = value;
            }
        }

        [DataBindProperty]
        public string PostTutorialStep {
            get {
                return this.postTutorialStepProperty.Value;
            }
            set {
                this.postTutorialStepProperty.Value = value;
            }
        }

        [DataBindProperty]
        public bool ShowPostTutorialStep {
            get {
                return this.showPostTutorialStepProperty.Value;
            }
            set {
                this.showPostTutorialStepProperty.Value = value;
            }
        }

        /// <summary>
        /// Manual way to show the current hint, separate from the automatic opening in Update.
        /// </summary>
        public void OnTutorialAdvice() {
            ShowPostTutorialStep = true;
            parent.OpenPopup();
        }

        /// <summary>
        /// The order defines step numbers: index plus one becomes CurrentStepNumber, so
        /// "FTUE_CollectReward" is step 4.
        /// </summary>
        private static string[] ALL_STEPS = new string[] {
            "FTUE_StartRocket",
            "FTUE_UpgradeAcceleration",
            "FTUE_ReachStratosphere",
            "FTUE_CollectReward",
            "FTUE_SelectSecondGoal",
            "FTUE_BuyManeuver",
            "FTUE_ReachSecondGoal",
            "FTUE_AssignCrew",
            "FTUE_ReachThirdGoal"
        };

        /// <summary>
        /// A null destId means no progress destination qualified, and the step comes from launch
        /// slot 0 alone. The branches read Components[1] and Components[2], so the slot needs that
        /// many components on those paths.
        /// </summary>
        private void updateStateForDestId(string destId) {
            string stepParam = null;
            if (destId == null) {
                IdleRocketSave.LaunchSlot slot = game.SaveData.Slots[0];
                if (slot.MaxHeightReached < 5){
                    CurrentStep = "FTUE_StartRocket";
                }
                else if (slot.Components[1].Level <= 1) {
                    CurrentStep = "FTUE_UpgradeAcceleration";
                }
                else if (slot.MaxHeightReached < Definitions.GetDestinationDefinition("RocketMoney01").Distance) {
                    int level = slot.Components[1].Level;
                    // The parameter is level minus 1 for levels 2 to 4, so level 3 tracks
                    // "FTUE_ReachStratosphere2"; above level 4 no parameter is added.
                    if (level <= 4) {
                        stepParam = (level - 1).ToString();
                    }
                    CurrentStep = "FTUE_ReachStratosphere";
                }
                else {
                    CurrentStep = "FTUE_CollectReward";
                }
            }
            else if (destId.Equals("RocketMoney01")) {
                IdleRocketSave.LaunchSlot slot = game.SaveData.Slots[0];
                // Still targeting RocketMoney01 means the second goal has not been selected yet.
                if (slot.Destination.Equals("RocketMoney01")) {
                    CurrentStep = "FTUE_SelectSecondGoal";
                }
                else if (slot.Components[2].Tier <= 0){
                    CurrentStep = "FTUE_BuyManeuver";
                }
                else {
                    double heightReached = slot.MaxHeightReached;
                    if (heightReached < Definitions.GetDestinationDefinition("RocketMoney02").Distance) {
                        // One bucket per 30000 height units, so 75000 gives 3 and
                        // "FTUE_ReachSecondGoal3" is tracked. Once the RocketMoney02 distance is
                        // reached, no parameter is added.
                        stepParam = ((int) (heightReached / 30000) + 1).ToString();
                    }
                    CurrentStep = "FTUE_ReachSecondGoal";
                }
            }
            else if (destId.Equals("RocketMoney02")) {
                if (!hasAssignedCrew()) {
                    CurrentStep = "FTUE_AssignCrew";
                }
                else {
                    IdleRocketSave.LaunchSlot slot = game.SaveData.Slots[0];
                    double heightReached = slot.MaxHeightReached;
                    if (heightReached < Definitions.GetDestinationDefinition("RocketMoney03").Distance) {
                        // Same scheme in units of 100000: a height of 250000 gives 3.
                        stepParam = ((int) (heightReached/ 100000) + 1).ToString();
                    }
                    CurrentStep = "FTUE_ReachThirdGoal";
                }
            }
            else {
                // Any other destination ends the linear tutorial, and the destination id itself
                // becomes the tracked state below.
                CurrentStep = null;
            }

            if (CurrentStep != null) {
                int stepNumber = 0;
                // A step missing from ALL_STEPS would give ALL_STEPS.Length + 1. When CurrentStep
                // is null, the previous step number is kept.
                while (stepNumber < ALL_STEPS.Length && !ALL_STEPS[stepNumber].Equals(CurrentStep)) {
                    stepNumber++;
                }
                CurrentStepNumber = stepNumber + 1;
            }

            // currentState is not null here, because the null-destination path always sets a step.
            string currentState = CurrentStep ?? destId;
            if (stepParam != null) {
                currentState += stepParam;

            }
            // Tracking and logging happen only on change, so repeated ticks in the same state
            // report nothing.
            if (!currentState.Equals(this.currentState)) {
                this.currentState = currentState;
                Tracking.TrackLinearProgress(currentState);
                Debug.Log("Progress: " + currentState + " Step: " + CurrentStep);
            }
        }

        private bool hasAssignedCrew() {
            IdleRocketSave.LaunchSlot launch = game.SaveData.Slots[0];
            // True when at least one crew entry is not "None"; an empty list gives false.
            return launch.AssignedCrew.Where(e => e.Equals("None")).Count() < launch.AssignedCrew.Count;
        }

        private bool hasUpgradedCharacter() {
            for (int i = 0; i < game.Characters.AllCharacters.Length; i++) {
                if (game.Characters.AllCharacters[i].Level > 1) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The loop passes the highest-index destination whose id contains "Mission" or whose item
        /// amount is 0 or less. Amounts 0, 0, 1 across three destinations pass the second one. If
        /// none qualifies, index 0 triggers the null path. An empty list calls nothing.
        /// </summary>
        public override void Update(float elapsed) {

            // Update step
            for (int i = progressDestinations.Count - 1; i >= 0; i--) {
                string pdi = progressDestinations[i];
                if (pdi.Contains("Mission") || MelnoviaMain.Instance.DataManager.GetItemAmount(pdi) <= 0) {
                    updateStateForDestId(pdi);
                    break;
                }
                else if (i == 0) {
                    updateStateForDestId(null);
                }
            }

            // Update unlocked items
            if (!CharactersUnlocked && MelnoviaMain.Instance.DataManager.GetItemAmount("Human01") >= 0) {
                CharactersUnlocked = true;
            }

            // Unlock flags here only go from false to true and stay set; navigation and premium
            // unlock together on one condition.
            if (!NavigationUnlocked && MelnoviaMain.Instance.DataManager.GetItemAmount("RocketMoney03") <= 0) {
                NavigationUnlocked = true;
                PremiumUnlocked = true;
            }

            string promoTransaction = Constants.Instance.GetRemoteString("PromoUnlockTransaction", true, false);
            if (promoTransaction == null) {
                promoTransaction = "RocketMoney05";
            }
            // The transaction must be listed in the available transactions before its item amount
            // is checked.
            if (!PromosUnlocked && MelnoviaMain.Instance.DataManager.CurrentData.AvailableTransactions.ContainsKey(promoTransaction)) {
                if (MelnoviaMain.Instance.DataManager.GetItemAmount(promoTransaction) <= 0) {
                    PromosUnlocked = true;
                }
            }

            // FTUE PostTutorial step
            if (string.IsNullOrEmpty(CurrentStep)) {
                // Hints are chosen only after the linear steps are done, in priority order where
                // the first match wins. A positive SpaceStationScience01 amount shows
                // "FTUE_UseSpaceStation" regardless of the others.
                string oldPts = PostTutorialStep;
                string newPts = null;
                if (MelnoviaMain.Instance.DataManager.GetItemAmount("SpaceStationScience01") > 0) {
                    newPts = "FTUE_UseSpaceStation";
                }
                else if (MelnoviaMain.Instance.DataManager.GetItemAmount("MissionTutorial") >= 1 &&
                    MelnoviaMain.Instance.DataManager.GetItemAmount("RocketMoney04") == 0 &&
                    MelnoviaMain.Instance.DataManager.GetItemAmount("LootTokenTutorial") == 0) {
                    newPts = "FTUE_CompleteMission";
                }
                else if (MelnoviaMain.Instance.DataManager.GetItemAmount("LootTokenTutorial") >= 1) {
                    newPts = "FTUE_OpenPod";
                }
                else if (MelnoviaMain.Instance.DataManager.GetItemAmount("RocketMoney05") == 0 &&
                    MelnoviaMain.Instance.DataManager.GetItemAmount("SpaceBaseMoney01") > 0) {
                    newPts = "FTUE_UseSpaceBase";
                }
                else if (MelnoviaMain.Instance.DataManager.GetItemAmount("XP") >= 30 && !hasUpgradedCharacter()) {
                    newPts = "FTUE_UseXP";
                }
                PostTutorialStep = newPts;
                // The popup closes when a hint disappears, and is left alone when only the hint
                // text changes.
                if (!string.IsNullOrEmpty(oldPts) && string.IsNullOrEmpty(newPts)) {
                    ShowPostTutorialStep = false;
                    parent.ClosePopup();
                }
                // Only the last auto-opened hint is remembered, so going from A to B and back to A
                // can open A again. CanOpenAutoPopup lets the parent hold back the automatic
                // opening.
                if (!string.IsNullOrEmpty(newPts) && !newPts.Equals(postTutorialStepAutoOpened) && parent.CanOpenAutoPopup) {
                    ShowPostTutorialStep = true;
                    parent.OpenPopup();
                    postTutorialStepAutoOpened = newPts;
                }
            }

            // FTUE: show offers
            if (!OffersUnlocked) {
                if (MelnoviaMain.Instance.DataManager.GetItemAmount("RocketMoney03") <= 0 ||
                    (MelnoviaMain.Instance.DataManager.GetItemAmount("RocketMoney02") <= 0 && hasAssignedCrew())) {
                    OffersUnlocked = true;
                }
            }
        }

        /// <summary>
        /// Resets the bound flag and asks the parent to close, mirroring OnTutorialAdvice.
        /// </summary>
        public void OnPopupClosed() {
            ShowPostTutorialStep = false;
            parent.ClosePopup();
        }

    }
}
