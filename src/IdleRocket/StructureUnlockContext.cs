/*
 * Backs a bindable panel for buying a structure slot. The constructor copies the price and header
 * text from the slot context and looks up the slot's unlock destination to expose its tier and
 * title. Update re-evaluates affordability against the saved money balance every tick.
 * BuyStructure relies on that cached flag: when it is set, the purchase goes to the slot context
 * and the game context toggles the unlock for this structure; otherwise the error flag is pulsed
 * for the view.
 */
using Slash.Unity.DataBind.Core.Presentation;
using UnityEngine;
using DG.Tweening;
using TMPro;
using Melnovia;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket {
    public class StructureUnlockContext : UpdatedContext {
        private Structure structure;

        private SlotContext slotContext;

        private IdleRocketGameContext gameContext;

        private readonly DoubleProperty priceProperty = new DoubleProperty();
        private readonly BoolProperty canBuyProperty = new BoolProperty();
        private readonly Property<string> nameProperty = new Property<string>();
        private readonly BoolProperty flashErrorProperty = new BoolProperty();
        private readonly BoolProperty buyOptionDisplayedProperty = new BoolProperty();
        private readonly Property<int> unlockDestinationTierProperty = new Property<int>();
        private readonly Property<string> unlockDestinationProperty = new Property<string>();

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public StructureUnlockContext(Structure structure, SlotContext slotContext, IdleRocketGameContext gameContext, bool buyOptionDisplayed = true) {
            this.structure = structure;
            this.slotContext = slotContext;
            this.gameContext = gameContext;

            // Price is read once here and never refreshed, so CanBuy in Update always compares
            // against this construction-time amount.
            Price = slotContext.BuyCost.Amount;
            Name = slotContext.HeaderText;
            // The comparison is inclusive: with Price 100, a balance of 99.5 gives false and
            // exactly 100 gives true.
            CanBuy = gameContext.Model.SaveData.Resources["Money"] >= Price;
            BuyOptionDisplayed = buyOptionDisplayed;
            // The slot's destination id is resolved to its definition, whose tier and title are
            // exposed as separate bound values.
            DestinationDefinition dest = Definitions.GetDestinationDefinition(slotContext.UnlockDestination);
            UnlockDestinationTier = dest.Tier;
            UnlockDestination = dest.Title;
        }

        /// <summary>
        /// Price for the unlock.
        /// </summary>
        [DataBindProperty]
        public double Price {
            get {
                return this.priceProperty.Value;
            }
            set {
                this.priceProperty.Value = value;
            }
        }

        /// <summary>
        /// Can one buy this unlock?
        /// </summary>
        [DataBindProperty]
        public bool CanBuy {
            get {
                return this.canBuyProperty.Value;
            }
            set {
                this.canBuyProperty.Value = value;
            }
        }

        /// <summary>
        /// The structure's name.
        /// </summary>
        [DataBindProperty]
        public string Name {
            get {
                return this.nameProperty.Value;
            }
            set {
                this.nameProperty.Value = value;
            }
        }

        [DataBindProperty]
        public bool FlashError {
            get {
                return this.flashErrorProperty.Value;
            }
            set {
                this.flashErrorProperty.Value = value;
            }
        }

        /// <summary>
        /// True, iff the buy option is visible.
        /// </summary>
        [DataBindProperty]
        public bool BuyOptionDisplayed {
            get {
                return this.buyOptionDisplayedProperty.Value;
            }
            set {
                this.buyOptionDisplayedProperty.Value = value;
            }
        }

        [DataBindProperty]
        public int UnlockDestinationTier {
            get {
                return this.unlockDestinationTierProperty.Value;
            }
            set {
                this.unlockDestinationTierProperty.Value = value;
            }
        }

        [DataBindProperty]
        public string UnlockDestination {
            get {
                return this.unlockDestinationProperty.Value;
            }
            set {
                this.unlockDestinationProperty.Value = value;
            }
        }

        /// <summary>
        /// Recomputed every tick so the buy state follows the balance; money rising from 80 to 120
        /// against a price of 100 flips CanBuy to true on the next call.
        /// </summary>
        public override void Update(float elapsed) {
            CanBuy = gameContext.Model.SaveData.Resources["Money"] >= Price;
        }

        /// <summary>
        /// Uses the CanBuy value from the latest Update or the constructor instead of rechecking
        /// money, so it can lag the balance by one tick.
        /// </summary>
        public void BuyStructure() {
            if (CanBuy) {
                slotContext.BuyStructure();
                // Runs only after the slot has performed the purchase, so the game context toggles
                // with the bought state in place.
                gameContext.ToggleStructureUnlock(structure, slotContext);
            }
            else {
                // Setting true then false emits two changes in one call, so a view bound to the
                // rising edge can play its error flash. The flag is left false, so the next failed
                // attempt triggers it again.
                FlashError = true;
                FlashError = false;
            }
        }
    }
}
