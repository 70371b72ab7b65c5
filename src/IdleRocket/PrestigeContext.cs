/*
 * Feeds the prestige screen with whether a prestige is ready and how long until it is. It also
 * supplies the money multiplier before and after, and each structure's tier now and after
 * prestige. The constructor fixes the unlock destination's labels and the rocket, space station
 * and space base names from the model's structures. Update recomputes everything else each frame
 * from the data manager, the save data and the model. Prestige only hands control to the parent's
 * prestige display and sets the effect flag.
 */
namespace IdleRocket {
    using Melnovia;
    using Lean;
    using Slash.Unity.DataBind.Core.Data;
    using System;

    public class PrestigeContext : UpdatedContext {
        private IdleRocketGameContext parentContext;
        /// <summary>
        /// Destination id whose tier gates the unlock; it is looked up with
        /// GetDestinationDefinition rather than run as a transaction.
        /// </summary>
        private const string unlockTransaction = "RocketMoney10";

        private readonly BoolProperty canPrestigeProperty = new BoolProperty();
        private readonly BoolProperty isUnlockedProperty = new BoolProperty();
        private readonly Property<string> unlockDestinationProperty = new Property<string>();
        private readonly Property<string> unlockDestinationTierProperty = new Property<string>();
        private readonly Property<string> timeToNextPrestigeProperty = new Property<string>();
        private readonly DoubleProperty currentMultiplierProperty = new DoubleProperty();
        private readonly DoubleProperty newMultiplierProperty = new DoubleProperty();
        private readonly DoubleProperty currentRocketTierProperty = new DoubleProperty();
        private readonly DoubleProperty currentSpaceStationTierProperty = new DoubleProperty();
        private readonly DoubleProperty currentSpaceBaseTierProperty = new DoubleProperty();
        private readonly DoubleProperty newRocketTierProperty = new DoubleProperty();
        private readonly DoubleProperty newSpaceStationTierProperty = new DoubleProperty();
        private readonly DoubleProperty newSpaceBaseTierProperty = new DoubleProperty();
        private readonly Property<string> rocketNameProperty = new Property<string>();
        private readonly Property<string> spaceStationNameProperty = new Property<string>();
        private readonly Property<string> spaceBaseNameProperty = new Property<string>();
        private readonly Property<bool> EffectRunningProperty = new Property<bool>();
        
        public PrestigeContext(IdleRocketGameContext parentContext) {
            this.parentContext = parentContext;
            UnlockDestination = Definitions.GetDestinationDefinition(unlockTransaction).Title;
            // The tier is stored as text with a trailing colon and space, ready to be shown before
            // the title.
            UnlockDestinationTier = Definitions.GetDestinationDefinition(unlockTransaction).Tier + ": ";

            // Each structure is classified by its slot. If two structures share a slot kind, the
            // later one's id wins.
            for (int i = 0; i < parentContext.Model.Structures.Count; i++)
            {
                if (parentContext.Model.Structures[i].Slot.IsRocket)
                {
                    // The structure id itself is used as the displayed name.
                    RocketName = parentContext.Model.Structures[i].GetStructureDefinition().StructureId;
                }
                else if (parentContext.Model.Structures[i].Slot.IsSpaceStation)
                {
                    SpaceStationName = parentContext.Model.Structures[i].GetStructureDefinition().StructureId;
                }
                else if (parentContext.Model.Structures[i].Slot.IsSpaceBase)
                {
                    SpaceBaseName = parentContext.Model.Structures[i].GetStructureDefinition().StructureId;
                }
            }
        }

        public bool CanPrestige
        {
            get
            {
                return canPrestigeProperty.Value;
            }
            set
            {
                canPrestigeProperty.Value = value;
            }
        }

        public bool IsUnlocked
        {
            get {
                return isUnlockedProperty.Value;
            }

            set {
                isUnlockedProperty.Value = value;
            }
        }

        public string UnlockDestination {
            get {
                return unlockDestinationProperty.Value;
            }

            set {
                unlockDestinationProperty.Value = value;
            }
        }

        public string UnlockDestinationTier {
            get {
                return unlockDestinationTierProperty.Value;
            }

            set {
                unlockDestinationTierProperty.Value = value;
            }
        }

        public string TimeToNextPrestige {
            get {
                return timeToNextPrestigeProperty.Value;
            }

            set {
                timeToNextPrestigeProperty.Value = value;
            }
        }

        public double CurrentMultiplier {
            get {
                return currentMultiplierProperty.Value;
            }

            set {
                currentMultiplierProperty.Value = value;
            }
        }

        public double NewMultiplier {
            get {
                return newMultiplierProperty.Value;
            }

            set {
                newMultiplierProperty.Value = value;
            }
        }

        public double CurrentRocketTier {
            get {
                return currentRocketTierProperty.Value;
            }

            set {
                currentRocketTierProperty.Value = value;
            }
        }

        public double CurrentSpaceStationTier {
            get {
                return currentSpaceStationTierProperty.Value;
            }

            set {
                currentSpaceStationTierProperty.Value = value;
            }
        }

        public double CurrentSpaceBaseTier {
            get {
                return currentSpaceBaseTierProperty.Value;
            }

            set {
                currentSpaceBaseTierProperty.Value = value;
            }
        }

        public double NewRocketTier {
            get {
                return newRocketTierProperty.Value;
            }

            set {
                newRocketTierProperty.Value = value;
            }
        }

        public double NewSpaceStationTier {
            get {
                return newSpaceStationTierProperty.Value;
            }

            set {
                newSpaceStationTierProperty.Value = value;
            }
        }

        public double NewSpaceBaseTier {
            get {
                return newSpaceBaseTierProperty.Value;
            }

            set {
                newSpaceBaseTierProperty.Value = value;
            }
        }

        public string RocketName
        {
            get
            {
                return rocketNameProperty.Value;
            }
            set
            {
                rocketNameProperty.Value = value;
            }
        }

        public string SpaceStationName
        {
            get
            {
                return spaceStationNameProperty.Value;
            }
            set
            {
                spaceStationNameProperty.Value = value;
            }
        }

        public string SpaceBaseName
        {
            get
            {
                return spaceBaseNameProperty.Value;
            }
            set
            {
                spaceBaseNameProperty.Value = value;
            }
        }

        public bool EffectRunning
        {
            get
            {
                return EffectRunningProperty.Value;
            }
            set
            {
                EffectRunningProperty.Value = value;
            }
        }

        public override void Update(float elapsed) {
            CanPrestige = MelnoviaMain.Instance.DataManager.GetItemAmount("Prestige", 0) == 1;

            // Time to next prestige
            double timeToNext = MelnoviaMain.Instance.DataManager.GetTimeToNextChange("Prestige");
            // Formats the time until the next prestige change, cast to float for LocaHelper.
            TimeToNextPrestige = LocaHelper.AsTimeString((float)timeToNext, true, false);
            // A return of -1 from GetTimeToNextChange marks prestige as ready now.
            CanPrestige = timeToNext == -1;

            if (CanPrestige) {
                // Replaces the formatted time with "Now" while prestige is ready.
                TimeToNextPrestige = "Now";
            }

            //unlocked destinations
            int maxUnlocked = 0;

            // Only slot 0's unlocked destinations count. Starting from 0, the highest tier among
            // them is kept, so an empty list leaves 0.
            for (int i = 0; i < parentContext.Model.SaveData.Slots[0].UnlockedDestinations.Count; i++) {
                DestinationDefinition dest = Definitions.GetDestinationDefinition(parentContext.Model.SaveData.Slots[0].UnlockedDestinations[i]);
                if (dest.Tier > maxUnlocked) {
                    maxUnlocked = dest.Tier;
                }
            }

            // The comparison is strict. With the unlock destination at tier 3, unlocking a tier 4
            // destination sets IsUnlocked, while reaching tier 3 alone does not.
            IsUnlocked = Definitions.GetDestinationDefinition(unlockTransaction).Tier < maxUnlocked;

            // Multiplier
            CurrentMultiplier = Math.Round(parentContext.Model.BonusManager.MoneyPrestigeEffect.GetValueForScore(parentContext.Model.SaveData.MaxPrestigeScore), 2);

            // CurrentMultiplier comes from the best score ever reached. A new value is computed
            // only when the current PrestigeScore beats that score; otherwise both show the same
            // multiplier.
            if (parentContext.Model.SaveData.MaxPrestigeScore < parentContext.Model.PrestigeScore)
            {
                // Rounded to two decimals like CurrentMultiplier, so 1.2345 shows as 1.23.
                NewMultiplier = Math.Round(parentContext.Model.BonusManager.MoneyPrestigeEffect.GetValueForScore(parentContext.Model.PrestigeScore), 2);
            }
            else
            {
                NewMultiplier = CurrentMultiplier;
            }

            for (int i = 0; i < parentContext.Model.Structures.Count; i++)
            {
                // Per structure, the average tier of its components decides both tier values
                // shown.
                double tierVal = 0;

                for (int j = 0; j < parentContext.Model.Structures[i].Components.Count; j++)
                {
                    tierVal += parentContext.Model.Structures[i].Components[j].Tier;
                }

                // Average component tier: tiers 12, 13 and 14 give 39 / 3 = 13.
                tierVal /= parentContext.Model.Structures[i].Components.Count;

                if (parentContext.Model.Structures[i].Slot.IsRocket)
                {
                    // Flooring drops the fraction, so an average of 13.67 shows as 13.
                    CurrentRocketTier = Math.Floor(tierVal);
                    // A fifth of the average, truncated: an average of 13 gives (int)2.6 = 2. The
                    // same rule is used for all three structure kinds.
                    NewRocketTier = (int)(tierVal * 0.2);
                }
                else if (parentContext.Model.Structures[i].Slot.IsSpaceStation)
                {
                    CurrentSpaceStationTier = Math.Floor(tierVal);
                    NewSpaceStationTier = (int)(tierVal * 0.2);
                }
                else if (parentContext.Model.Structures[i].Slot.IsSpaceBase)
                {
                    CurrentSpaceBaseTier = Math.Floor(tierVal);
                    NewSpaceBaseTier = (int)(tierVal * 0.2);
                }
            }
        }

        public void Prestige() {
            // Nothing is reset in this method. It toggles the parent's prestige display and flags
            // the effect as running.
            parentContext.TogglePrestigeDisplayed();
            EffectRunning = true;
        }
    }
}
