using Melnovia;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket
{
    /// <summary>
    /// One entry of the structure list: an empty slot that can be bought, an event slot, or (as
    /// StructureContext) an owned structure.
    /// </summary>
    public class SlotContext : UpdatedContext
    {
        private readonly BoolProperty isEventSlotProperty = new BoolProperty();
        private readonly BoolProperty genericEventSlotProperty = new BoolProperty();
        private readonly Property<string> incomeIconProperty = new Property<string>();
        private readonly Property<string> headerTextProperty = new Property<string>();

        protected IdleRocketGameContext parentContext;
        protected StructureDefinition definition;

        public SlotContext(IdleRocketGameContext parentContext, StructureDefinition definition, int slotIndex, bool isEventSlot)
        {
            this.parentContext = parentContext;
            this.definition = definition;
            IsEventSlot = isEventSlot;
            HeaderText = definition.StructureId;
            IncomeIcon = Definitions.GetResourceDefinition(definition.StartResource)?.Icon;
            BuyCost = new CurrencyDefinition("Money", definition.Price);
            // The destination whose reward unlocks the purchase.
            UnlockDestination = definition.UnlockTransaction;
        }

        public bool IsEventSlot
        {
            get { return this.isEventSlotProperty.Value; }
            set { this.isEventSlotProperty.Value = value; }
        }

        /// <summary>
        /// The placeholder event slot shows no income.
        /// </summary>
        public bool GenericEventSlot
        {
            get { return this.genericEventSlotProperty.Value; }
            set
            {
                this.genericEventSlotProperty.Value = value;
                if (value)
                {
                    IncomeIcon = null;
                }
            }
        }

        public string IncomeIcon
        {
            get { return this.incomeIconProperty.Value; }
            set { this.incomeIconProperty.Value = value; }
        }

        public string HeaderText
        {
            get { return this.headerTextProperty.Value; }
            set { this.headerTextProperty.Value = value; }
        }

        public CurrencyDefinition BuyCost { get; private set; }

        public string UnlockDestination { get; private set; }

        /// <summary>
        /// An event slot opens the event information; any other opens the unlock popup, whose buy
        /// option shows once the unlock destination's reward is collected.
        /// </summary>
        public void OnClick()
        {
            if (IsEventSlot)
            {
                parentContext.ToggleEventInformationDisplay();
            }
            else
            {
                parentContext.ToggleStructureUnlock(null, this, parentContext.Model.UsedReward(UnlockDestination));
            }
        }

        public void BuyStructure()
        {
            parentContext.Model.UnlockNewStructure(definition.StructureId, BuyCost);
        }

        public virtual void Update(float elapsed, bool visible)
        {
        }

        public override void Update(float elapsed)
        {
            Update(elapsed, true);
        }
    }
}
