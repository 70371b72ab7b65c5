/*
 * Backs a panel for skipping a component's tier-upgrade lock. Update copies the lock timer text
 * and percentage and the video availability from the component context, and the stock of
 * InstantEvolve items from the data manager. The click handlers then start the video path, spend
 * one InstantEvolve item and evolve instantly, or open the item shop for that item. Each handler
 * closes the panel through the HUD context afterward.
 */
using Slash.Unity.DataBind.Core.Presentation;
using UnityEngine;
using DG.Tweening;
using TMPro;
using Melnovia;
using Slash.Unity.DataBind.Core.Data;
using static IdleRocket.IdleRocketSave;

namespace IdleRocket {
    public class TierUpgradeContext : UpdatedContext {

        private IdleRocketGame model;
        private RocketUpgradeableComponentContext context;
        private StructureHUDContext parentContext;
        private Structure structureModel;

        private StructureComponent equippedComponent;

        private readonly BoolProperty videoAvailableProperty = new BoolProperty();
        private readonly BoolProperty premiumAvailableProperty = new BoolProperty();
        private readonly Property<string> lockedTimerProperty = new Property<string>();
        private readonly Property<string> lockedTimerMaxProperty = new Property<string>();
        private readonly DoubleProperty timerPercentageProperty = new DoubleProperty();
        private readonly DoubleProperty instantEvolvePriceProperty = new DoubleProperty();
        private readonly Property<string> upgradeResourceIconProperty = new Property<string>();
        private readonly DoubleProperty upgradePriceProperty = new DoubleProperty();
        private readonly DoubleProperty itemAmountProperty = new DoubleProperty();

        public TierUpgradeContext(IdleRocketGame model, Structure structureModel, RocketUpgradeableComponentContext context, StructureHUDContext parentContext) {

            // Read once from the transaction definition and not refreshed by Update.
            InstantEvolvePrice = MelnoviaMain.Instance.DataManager.GetTransactionDefinition("InstantEvolve").Cost.Amount;
            this.model = model;
            this.context = context;
            this.parentContext = parentContext;
            // Captured at construction; PremiumAvailable later reads this reference rather than
            // re-reading context.EquippedComponent.
            this.equippedComponent = context.EquippedComponent;
            this.structureModel = structureModel;

            LockedTimer = context.LockedTimer;
            // The maximum is set only here, while LockedTimer is refreshed in every Update.
            LockedTimerMax = context.LockedTimerMax;
        }

        [DataBindProperty]
        public bool VideoAvailable {
            get {
                return this.videoAvailableProperty.Value;
            }
            set {
                this.videoAvailableProperty.Value = value;
            }
        }

        [DataBindProperty]
        public bool PremiumAvailable {
            get {
                return this.premiumAvailableProperty.Value;
            }
            set {
                this.premiumAvailableProperty.Value = value;
            }
        }

        [DataBindProperty]
        public string LockedTimer {
            get {
                return this.lockedTimerProperty.Value;
            }
            set {
                this.lockedTimerProperty.Value = value;
            }
        }

        [DataBindProperty]
        public string LockedTimerMax {
            get {
                return this.lockedTimerMaxProperty.Value;
            }
            set {
                this.lockedTimerMaxProperty.Value = value;
            }
        }

        [DataBindProperty]
        public double TimerPercentage {
            get {
                return this.timerPercentageProperty.Value;
            }
            set {
                this.timerPercentageProperty.Value = value;
            }
        }

        [DataBindProperty]
        public double InstantEvolvePrice {
            get {
                return this.instantEvolvePriceProperty.Value;
            }
            set {
                this.instantEvolvePriceProperty.Value = value;
            }
        }

        [DataBindProperty]
        public string UpgradeResourceIcon {
            get {
                return this.upgradeResourceIconProperty.Value;
            }
            set {
                this.upgradeResourceIconProperty.Value = value;
            }
        }

        [DataBindProperty]
        public double UpgradePrice {
            get {
                return this.upgradePriceProperty.Value;
            }
            set {
                this.upgradePriceProperty.Value = value;
            }
        }

        [DataBindProperty]
        public double ItemAmount {
            get {
                return this.itemAmountProperty.Value;
            }
            set {
                this.itemAmountProperty.Value = value;
            }
        }

        public override void Update(float elapsed) {

            VideoAvailable = context.IsUnlockVideoAvailable();
            // Instant evolve is offered only above tier 1, so a tier-1 component reports false.
            PremiumAvailable = equippedComponent.Tier > 1;
            LockedTimer = context.LockedTimer;
            TimerPercentage = context.LockedTimerPercent;
            // Refreshed each tick so OnClickIAP can decide from a recent count without querying
            // the data manager again.
            ItemAmount = MelnoviaMain.Instance.DataManager.GetItemAmount("InstantEvolve");
        }

        /// <summary>
        /// The video is handled by the component context, and the panel is hidden right after the
        /// request rather than after the video ends.
        /// </summary>
        public void OnClickVideo() {
            context.OnShowVideo();
            parentContext.HideTierUpgrade();
        }

        public void OnClickIAP() {
            // Uses ItemAmount from the last Update. With 0 items the player is sent to the item
            // shop for InstantEvolve instead of being charged.
            if (ItemAmount >= 1) {
                // One item is consumed through the transaction before the instant evolve is
                // applied to the component.
                MelnoviaMain.Instance.DataManager.ExecuteTransaction("InstantEvolve", false, true, 1);
                context.InstantEvolve();
            }
            else {
                parentContext.GetGameContext().ToggleItemShop("InstantEvolve");
            }

            // Runs on both branches, so the panel closes whether the evolve happened or the shop
            // was opened.
            parentContext.HideTierUpgrade();
        }

        /// <summary>
        /// Closes the panel without touching the lock or the item stock.
        /// </summary>
        public void OnClickAbort() {
            parentContext.HideTierUpgrade();
        }


    }
}
