/*
 * Drives the data-bound HUD for the selected structure. OnSelectedStructureChanged stores the
 * structure and rebuilds the component list, crew slots and map from its definitions.
 * UpdateCrewUnlock and UpdateAchievementsInfluenceInfo refresh those children later, and Update
 * ticks each child context every call. The tier upgrade and crew selection popups each get a new
 * context when shown and a flag that controls whether that context is updated. Each show is paired
 * with the parent's OpenPopup and each hide with ClosePopup. OnSelectedStructureChanged must run
 * before Update or GetStructureId, since both read state it sets.
 */
using Melnovia;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket
{
    /// <summary>
    /// The HUD of the selected structure: its upgradeable components, crew slots and map, and the
    /// tier upgrade and crew selection popups opened from them.
    /// </summary>
    public class StructureHUDContext : UpdatedContext
    {
        /// <summary>
        /// Both collections start empty rather than null, so before the first selection the loops
        /// in Update and in the lookups run zero times.
        /// </summary>
        private readonly Property<Collection<RocketUpgradeableComponentContext>> upgradeableComponentsProperty = new Property<Collection<RocketUpgradeableComponentContext>>(new Collection<RocketUpgradeableComponentContext>());
        private readonly Property<Collection<AssignedCrewContext>> assignedCrewProperty = new Property<Collection<AssignedCrewContext>>(new Collection<AssignedCrewContext>());
        private readonly Property<MapContext> mapProperty = new Property<MapContext>();
        private readonly Property<TierUpgradeContext> tierUpgradeProperty = new Property<TierUpgradeContext>();
        private readonly BoolProperty tierUpgradePopupDisplayedProperty = new BoolProperty();
        private readonly Property<CrewSelectionContext> crewSelectionProperty = new Property<CrewSelectionContext>();
        private readonly BoolProperty crewSelectionDisplayedProperty = new BoolProperty();

        private IdleRocketGame game;
        private IdleRocketGameContext parentContext;
        /// <summary>
        /// Null until OnSelectedStructureChanged runs. GetStructureId, UpdateCrewUnlock and the
        /// popup contexts built here all read it.
        /// </summary>
        private Structure structure;

        public StructureHUDContext(IdleRocketGame game, IdleRocketGameContext parentContext)
        {
            this.game = game;
            this.parentContext = parentContext;
        }

        public Collection<RocketUpgradeableComponentContext> UpgradeableComponents
        {
            get { return this.upgradeableComponentsProperty.Value; }
            set { this.upgradeableComponentsProperty.Value = value; }
        }

        public Collection<AssignedCrewContext> AssignedCrew
        {
            get { return this.assignedCrewProperty.Value; }
            set { this.assignedCrewProperty.Value = value; }
        }

        public MapContext Map
        {
            get { return this.mapProperty.Value; }
            set { this.mapProperty.Value = value; }
        }

        public TierUpgradeContext TierUpgrade
        {
            get { return this.tierUpgradeProperty.Value; }
            set { this.tierUpgradeProperty.Value = value; }
        }

        public bool TierUpgradePopupDisplayed
        {
            get { return this.tierUpgradePopupDisplayedProperty.Value; }
            set { this.tierUpgradePopupDisplayedProperty.Value = value; }
        }

        public CrewSelectionContext CrewSelection
        {
            get { return this.crewSelectionProperty.Value; }
            set { this.crewSelectionProperty.Value = value; }
        }

        public bool CrewSelectionDisplayed
        {
            get { return this.crewSelectionDisplayedProperty.Value; }
            set { this.crewSelectionDisplayedProperty.Value = value; }
        }

        public IdleRocketGameContext GetGameContext()
        {
            return parentContext;
        }

        public string GetStructureId()
        {
            return structure.GetStructureDefinition().StructureId;
        }

        /// <summary>
        /// Rebuilds the components, crew slots and map for the newly selected structure.
        /// </summary>
        public void OnSelectedStructureChanged(Structure s)
        {
            structure = s;

            // The existing collection objects are cleared and refilled rather than replaced, so
            // anything bound to them keeps the same instance.
            UpgradeableComponents.Clear();
            for (int i = 0; i < s.Slot.Components.Count; i++)
            {
                var componentDefinition = Definitions.GetComponentDefinition(s.Slot.Components[i].ComponentId);
                string resourceName = componentDefinition.ResourceName;
                var slider = new StructureResourceContext(s, Definitions.GetResourceDefinition(resourceName).Icon, resourceName, s.GetUpgradedAttribute(resourceName));
                // Component i is paired with ComponentUnlockRewards[i] by index. The cast requires
                // the selected structure to be a StructureModel; any other Structure throws
                // InvalidCastException here.
                UpgradeableComponents.Add(new RocketUpgradeableComponentContext(game, this, s, s.Slot.Components[i], ((StructureModel)s).ComponentUnlockRewards[i], slider));
            }

            AssignedCrew.Clear();
            var definition = s.GetStructureDefinition();
            // One slot is created per MaxCrew, so CrewSlotUnlock needs at least MaxCrew entries.
            // Each slot is given the tier its unlock requires.
            for (int i = 0; i < definition.MaxCrew; i++)
            {
                AssignedCrew.Add(new AssignedCrewContext(game, s, i, definition.CrewSlotUnlock[i].Item2, this));
            }
            // Runs after the slots exist, so every new slot gets its lock state from the current
            // component tiers at once.
            UpdateCrewUnlock();

            Map = new MapContext(parentContext, s);
            // Runs last so it reaches the components that were just built.
            UpdateAchievementsInfluenceInfo();
        }

        /// <summary>
        /// Crew slot i unlocks when the component at CrewSlotUnlock[i].Item1 reaches the tier in
        /// Item2.
        /// </summary>
        public void UpdateCrewUnlock()
        {
            var unlocks = structure.GetStructureDefinition().CrewSlotUnlock;
            for (int i = 0; i < AssignedCrew.Count; i++)
            {
                // Example: with CrewSlotUnlock[1] = (0, 3), slot 1 stays locked while component 0
                // is at tier 2 and unlocks at tier 3 or above. DisplayLock is always the inverse
                // of Unlocked.
                AssignedCrew[i].Unlocked = structure.Slot.Components[unlocks[i].Item1].Tier >= unlocks[i].Item2;
                AssignedCrew[i].DisplayLock = !AssignedCrew[i].Unlocked;
            }
        }

        public void UpdateAchievementsInfluenceInfo()
        {
            for (int i = 0; i < UpgradeableComponents.Count; i++)
            {
                UpgradeableComponents[i].UpdateAchievementsInfluenceInfo();
            }
        }

        public bool IsFlightAttributeRelevantInStructure(string attribute)
        {
            for (int i = 0; i < UpgradeableComponents.Count; i++)
            {
                // This is an exact, case-sensitive string match on each component's resource name.
                // With no components the method returns false.
                if (UpgradeableComponents[i].ComponentDefinition.ResourceName.Equals(attribute))
                {
                    return true;
                }
            }
            return false;
        }

        public void DisplayTierUpgrade(RocketUpgradeableComponentContext component)
        {
            // The context is assigned before the flag is set, so the first Update that sees the
            // flag already has a context to tick.
            TierUpgrade = new TierUpgradeContext(game, structure, component, this);
            TierUpgradePopupDisplayed = true;
            parentContext.OpenPopup();
        }

        public void HideTierUpgrade()
        {
            // The context stays assigned but stops being updated once the flag is false; the next
            // show replaces it.
            TierUpgradePopupDisplayed = false;
            parentContext.ClosePopup();
        }

        public void DisplayCharacterSelection(int crewIndex, CharacterManager.Character currentCharacter)
        {
            // A new selection context is built on every opening, for the given slot index and the
            // character currently in it.
            CrewSelection = new CrewSelectionContext(game, structure, crewIndex, currentCharacter, this);
            CrewSelectionDisplayed = true;
            parentContext.OpenPopup();
        }

        public void HideCrewSelection()
        {
            CrewSelectionDisplayed = false;
            parentContext.ClosePopup();
        }

        /// <summary>
        /// The components take the selected buy mode before they reprice.
        /// </summary>
        public override void Update(float elapsed)
        {
            for (int i = 0; i < UpgradeableComponents.Count; i++)
            {
                UpgradeableComponents[i].BuyMode = BuyModeContext.CurrentBuyMode;
                UpgradeableComponents[i].Update(elapsed);
                // The slider is ticked right after its own component within the same pass.
                UpgradeableComponents[i].SliderContext.Update(elapsed);
            }
            for (int i = 0; i < AssignedCrew.Count; i++)
            {
                AssignedCrew[i].Update(elapsed);
            }
            // Map is null until the first selection, so this line requires
            // OnSelectedStructureChanged to have run.
            Map.Update(elapsed);
            // A hidden popup's context is skipped; only an open popup is ticked.
            if (TierUpgradePopupDisplayed)
            {
                TierUpgrade.Update(elapsed);
            }
            if (CrewSelectionDisplayed)
            {
                CrewSelection.Update(elapsed);
            }
        }
    }
}
