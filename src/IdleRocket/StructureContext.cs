/*
 * Extends a list slot with a live structure model. The constructor builds supernova and background
 * contexts, then one RocketVisualComponentContext per layouted part of each component above tier
 * 0. Each Update recomputes income per unit of time and applies the bonus multiplier matching the
 * destination's income type. It also refreshes the icon, speed multiplier and active component,
 * ticks the supernova, and ticks the background object only while visible.
 */
using System.Linq;
using Melnovia;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket
{
    /// <summary>
    /// An owned structure in the structure list: its income, flight visuals, supernova and
    /// background object.
    /// </summary>
    public class StructureContext : SlotContext
    {
        private readonly DoubleProperty baseIncomeProperty = new DoubleProperty();
        private readonly DoubleProperty incomeProperty = new DoubleProperty();
        private readonly FloatProperty currentSpeedMultiplierProperty = new FloatProperty(1f);
        private readonly Property<string> activeComponentProperty = new Property<string>();
        private readonly Property<ItemShopItemFeedbackContext> feedbackProperty = new Property<ItemShopItemFeedbackContext>();
        private readonly Property<SupernovaContext> supernovaProperty = new Property<SupernovaContext>();
        private readonly Property<StructureBGObjectContext> bgObjectContextProperty = new Property<StructureBGObjectContext>();
        private readonly Property<Collection<RocketVisualComponentContext>> visualComponentsProperty = new Property<Collection<RocketVisualComponentContext>>(new Collection<RocketVisualComponentContext>());

        public StructureContext(IdleRocketGameContext parentContext, Structure model, bool isEventStructure)
            : base(parentContext, model.GetStructureDefinition(), model.SlotIdx, isEventStructure)
        {
            Model = model;
            Supernova = new SupernovaContext(this);
            BgObjectContext = new StructureBGObjectContext(model);
            // One visual per layouted part of each built component, with the sub parts placed on
            // the slots they name.
            foreach (var component in model.Components.Where(c => c.Tier > 0))
            {
                // Components without a visuals definition get no visuals.
                var visuals = Definitions.GetComponentVisualsDefinition(component.ComponentId);
                if (visuals == null)
                {
                    continue;
                }
                foreach (var layoutedPart in visuals.LayoutedParts)
                {
                    var visual = new RocketVisualComponentContext(layoutedPart);
                    foreach (var subPart in visuals.SubParts)
                    {
                        // Every sub part is offered to each visual; AddMatchingComponentPart
                        // decides which attach.
                        visual.AddMatchingComponentPart(subPart);
                    }
                    VisualComponents.Add(visual);
                }
            }
        }

        public Structure Model { get; private set; }

        public StructureHUDContext StructureHud
        {
            // Shared HUD from the parent context, not one per structure.
            get { return parentContext.RocketHUD; }
        }

        public double BaseIncome
        {
            get { return this.baseIncomeProperty.Value; }
            set { this.baseIncomeProperty.Value = value; }
        }

        public double Income
        {
            get { return this.incomeProperty.Value; }
            set { this.incomeProperty.Value = value; }
        }

        public float CurrentSpeedMultiplier
        {
            get { return this.currentSpeedMultiplierProperty.Value; }
            set { this.currentSpeedMultiplierProperty.Value = value; }
        }

        /// <summary>
        /// The resource the current flight state uses most, whose component parts animate; null
        /// while the structure is idle.
        /// </summary>
        public string ActiveComponent
        {
            get { return this.activeComponentProperty.Value; }
            set { this.activeComponentProperty.Value = value; }
        }

        public ItemShopItemFeedbackContext Feedback
        {
            get { return this.feedbackProperty.Value; }
            set { this.feedbackProperty.Value = value; }
        }

        public SupernovaContext Supernova
        {
            get { return this.supernovaProperty.Value; }
            set { this.supernovaProperty.Value = value; }
        }

        public StructureBGObjectContext BgObjectContext
        {
            get { return this.bgObjectContextProperty.Value; }
            set { this.bgObjectContextProperty.Value = value; }
        }

        public Collection<RocketVisualComponentContext> VisualComponents
        {
            get { return this.visualComponentsProperty.Value; }
            set { this.visualComponentsProperty.Value = value; }
        }

        public void OnSelectNewStructure()
        {
            // The parent context decides what selecting this structure changes.
            parentContext.SelectRocket(this);
        }

        /// <summary>
        /// The tap on the structure: launches it when idle and speeds it up.
        /// </summary>
        public void OnClicked()
        {
            ((StructureModel)Model).StartProgress();
            ((StructureModel)Model).OnClicked();
        }

        public override void Update(float elapsed, bool visible)
        {
            string incomeType = Model.CurrentDestinationDefinition.IncomeType;
            // Any income type other than Money or Science takes the event currency bonus.
            BonusEffect effect = incomeType == "Money" ? BonusEffect.GlobalMoney : incomeType == "Science" ? BonusEffect.GlobalScience : BonusEffect.EventCurrency;

            // Worked case: full cycle income 120 over total time 60 gives 2, and a multiplier of
            // 1.5 makes Income 3. A total time of 0 yields infinity or NaN, since this is double
            // division.
            BaseIncome = Model.CalcFullCycleIncome() / Model.CalculateTotalTime();
            Income = BaseIncome * Model.Game.BonusManager.GetMultiplier((int)effect);
            // Replaces the start resource icon that SlotContext set, following the current
            // destination's income type.
            IncomeIcon = Definitions.GetResourceDefinition(incomeType).Icon;
            CurrentSpeedMultiplier = Model.CurrentSpeedMultiplier;
            // Worked case: multipliers A 1 and B 3 give B. Equal values keep their listed order,
            // since OrderByDescending is stable. A missing state, missing multipliers or an idle
            // structure gives null.
            ActiveComponent = Model.IsBusy ? Model.CurrentStateDefinition?.ResourceMultipliers?.OrderByDescending(x => x.Value).Select(x => x.Key).FirstOrDefault() : null;

            Supernova.Update(elapsed);
            // The supernova ticks always, but a hidden structure's background animation pauses
            // where it is.
            if (visible)
            {
                BgObjectContext.Update(elapsed);
            }
        }
    }
}
