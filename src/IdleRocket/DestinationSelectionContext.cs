/*
 * Holds the destination picker for one structure: the current target's title and graphics, and a
 * data-bound list of DestinationContext cards. CheckForDestinations rebuilds that list from the
 * slot's unlocked destination IDs. It offers the highest-tier destination for each of the
 * structure's two resource types, plus a mission card when the slot has one available.
 * SetNewDestination changes the structure's target, notifies the parent MapContext and rebuilds
 * the list. Update refreshes the current-target fields, runs the arrival timer that opens the
 * picker, applies queued removals and updates each card, keeping its selection in step with the
 * current destination.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket
{
    public class DestinationSelectionContext : Melnovia.UpdatedContext
    {
        private readonly Property<string> currentDestinationProperty = new Property<string>();
        private readonly BoolProperty newUnlockProperty = new BoolProperty(false);
        private readonly Property<string> currentDestinationGraphicProperty = new Property<string>();
        private readonly Property<string> currentDestinationTypeGraphicProperty = new Property<string>();
        private readonly Property<Collection<DestinationContext>> destinationContextsProperty = new Property<Collection<DestinationContext>>();
        private readonly BoolProperty missionAvailableProperty = new BoolProperty();


        public Structure Structure;
        private List<DestinationDefinition> destinations;
        private List<DestinationDefinition> selectableDestinations;
        private int currentDestinationIndex;
        private int currentDestinationTier;
        private string currentDestinationId;
        private MapContext parentContext;
        /// <summary>
        /// Card queued by RemoveDestination; Update removes it from the collection on its next
        /// pass.
        /// </summary>
        private DestinationContext contextToRemove = null;
        private bool contextsChanged = false;

        #region Methods

        /// <summary>
        /// Leaves Structure, parentContext and both lists unset. Only the two-argument constructor
        /// prepares the state that Update reads.
        /// </summary>
        public DestinationSelectionContext()
        {
            
        }

        public DestinationSelectionContext(Structure structure, MapContext parentContext)
        {
            destinations = new List<DestinationDefinition>();
            selectableDestinations = new List<DestinationDefinition>();
            DestinationContexts = new Collection<DestinationContext>();
            foreach (string destinationId in structure.Game.SaveData.Slots[structure.SlotIdx].UnlockedDestinations)
            {
                destinations.Add(Definitions.GetDestinationDefinition(destinationId));
            }
            Structure = structure;
            // Structure and parentContext must be set before SetNewDestination, which calls into
            // both. That call already rebuilds the lists, and CheckForDestinations then runs once
            // more.
            this.parentContext = parentContext;
            currentDestinationId = Structure.CurrentDestinationDefinition.DestinationId;
            CurrentDestination = Structure.CurrentDestinationDefinition.Title;
            currentDestinationTier = Structure.CurrentDestinationDefinition.Tier;
            SetCurrentDestinationTypeGraphic();
            SetNewDestination(Structure.CurrentDestinationDefinition.DestinationId);
            CheckForDestinations();
        }
        #endregion

        #region Properties
        public string CurrentDestination
        {
            get => currentDestinationProperty.Value;
            set => currentDestinationProperty.Value = value;
        }

        /// <summary>
        /// Missions give no prefix; a tier 4 destination gives "4: ".
        /// </summary>
        public string DestinationTier => destinations[currentDestinationIndex].IsMission ? string.Empty : destinations[currentDestinationIndex].Tier + ": ";
        public bool NewUnlock
        {
            get => newUnlockProperty.Value;
            set => newUnlockProperty.Value = value;
        }
    
        public string CurrentDestinationGraphic
        {
            get => currentDestinationGraphicProperty.Value;
            set => currentDestinationGraphicProperty.Value = value;
        }

        public string CurrentDestinationTypeGraphic
        {
            get => currentDestinationTypeGraphicProperty.Value;
            set => currentDestinationTypeGraphicProperty.Value = value;
        }

        public Collection<DestinationContext> DestinationContexts
        {
            get => destinationContextsProperty.Value;
            set => destinationContextsProperty.Value = value;
        }

        public bool MissionAvailable
        {
            get => missionAvailableProperty.Value;
            set => missionAvailableProperty.Value = value;
        }

        #endregion

        private int nextDestinationTier => currentDestinationTier + 1;

        /// <summary>
        /// Mission targets use the small mission icon. Otherwise the icon comes from whichever of
        /// the structure's two resources matches the income type. If neither matches, the previous
        /// graphic stays.
        /// </summary>
        private void SetCurrentDestinationTypeGraphic()
        {
            string m1 = ((Structure as StructureModel).GetResource1());
            string m2 = ((Structure as StructureModel).GetResource2());
            if (Structure.CurrentDestinationDefinition.IsMission)
            {
                CurrentDestinationTypeGraphic = "UI-IconMissionSmall";
            }
            else if (Structure.CurrentDestinationDefinition.IncomeType.Equals(m1))
            {
                CurrentDestinationTypeGraphic = Definitions.GetResourceDefinition(m1).Icon;
            }
            else if (Structure.CurrentDestinationDefinition.IncomeType.Equals(m2))
            {
                CurrentDestinationTypeGraphic = Definitions.GetResourceDefinition(m2).Icon;
            }
        }

        public void SetNewDestination(string destinationId)
        {
            Structure.SetNewDestination(destinationId);
            parentContext.ChangeDestination();
            CheckForDestinations();
        }

        public MapContext GetParentContext()
        {
            return parentContext;
        }

        public void CheckForDestinations()
        {
            // Both lists are rebuilt from scratch on each call. This picks up destinations
            // unlocked since the last call, including those added by DestinationContext
            // constructors during the previous rebuild.
            destinations = new List<DestinationDefinition>();
            selectableDestinations = new List<DestinationDefinition>();

            foreach (string destinationId in Structure.Game.SaveData.Slots[Structure.SlotIdx].UnlockedDestinations)
            {
                destinations.Add(Definitions.GetDestinationDefinition(destinationId));
            }

            DestinationDefinition destination;

            // Only the highest tier per resource type is offered, so tier 10 ranks above tier 9.
            destination = destinations
                .Where(d => d.IncomeType.Equals((Structure as StructureModel).GetResource1()))
                .OrderByDescending(d => d.Tier).FirstOrDefault();
            // For example, with unlocked destinations of tiers 1 and 2 for resource 1, only the
            // tier 2 one becomes selectable. If no destination matches, that resource offers no
            // card.
            if (destination != null)
                checkIfNext(destination);

            destination = destinations
                .Where(d => d.IncomeType.Equals((Structure as StructureModel).GetResource2()))
                .OrderByDescending(d => d.Tier).FirstOrDefault();
            if (destination != null)
                checkIfNext(destination);


            DestinationContexts.Clear();
            foreach (DestinationDefinition selectableDestination in selectableDestinations)
            {
                string mode = null;
                // CalculateRange may fill mode, which is not read here. The card's rate is the
                // full-cycle income divided by the total trip time for that range: 600 per cycle
                // over a time of 120 gives 5.
                double range = Structure.CalculateRange(ref mode, selectableDestination);
                double time = Structure.CalculateTotalTimeForDestination(selectableDestination, range);
                DestinationContexts.Add(new DestinationContext(selectableDestination, this, Structure.CalcFullCycleIncomeForDestination(selectableDestination) / time, selectableDestination.DestinationId.Equals(currentDestinationId)));
            }

            Tuple<List<FlightStateDefinition>, DestinationDefinition> eventDestinations = null;
            if (Structure.Slot.MissionAvailable)
            {
                eventDestinations = Structure.GenerateEventDestination(Structure.Slot.MissionDestination);
            }
            // The mission card gets a rate of 0 and is never preselected. Its definition is also
            // added to destinations, so FindIndex can locate it when it is the current target.
            if (eventDestinations != null)
            {
                DestinationContexts.Add(new DestinationContext(eventDestinations.Item2, this, 0, false));
                destinations.Add(eventDestinations.Item2);
            }


            // FindIndex returns -1 when the current target is not among these destinations; Update
            // resets such an index to 0 before using it.
            currentDestinationIndex = destinations.FindIndex(e => e.DestinationId.Equals(Structure.CurrentDestinationDefinition.DestinationId));
            // Tells a running Update to stop walking the contexts it held from before this rebuild.
            contextsChanged = true;
        }

        private void checkIfNext(DestinationDefinition selectable)
        {
            selectableDestinations.Add(selectable);
        }

        /// <summary>
        /// Seconds accumulated while the structure sits at its destination.
        /// </summary>
        private float openDestinationTimer = 0f;

        public void OnOpenDestinationSelection()
        {
            parentContext.OnOpenDestinationSelection();
            CheckForDestinations();

        }

        /// <summary>
        /// Only queues the card. Update removes it before its card loop starts, so the removal
        /// never happens in the middle of that loop.
        /// </summary>
        public void RemoveDestination(DestinationContext context)
        {
            contextToRemove = context;
        }

        #region Implemented Methods

        public override void Update(float elapsed)
        {
            var readchedDestination = Structure.ReachedDestination;
            MissionAvailable = Structure.Slot.MissionAvailable;
            if (Structure.CurrentDestinationDefinition.IsMission)
            {
                CurrentDestinationGraphic = "UI-DestinationMission";
            }
            else
            {
                CurrentDestinationGraphic = Structure.CurrentDestinationDefinition.TargetGraphic;
            }

            // An index of -1, or one past the end, yields null here and is reset to 0; the
            // following check caps the index at the last element.
            if (destinations.ElementAtOrDefault(currentDestinationIndex) == null)
            {
                currentDestinationIndex = 0;
            }

            if (currentDestinationIndex > destinations.Count - 1)
            {
                currentDestinationIndex = destinations.Count - 1;
            }

            currentDestinationId = destinations[currentDestinationIndex].DestinationId;
            CurrentDestination = destinations[currentDestinationIndex].Title;
            currentDestinationTier = destinations[currentDestinationIndex].Tier;
            SetCurrentDestinationTypeGraphic();
            
            // The arrival timer advances only on frames with positive elapsed time, so zero-length
            // updates neither start it nor reset it.
            if (elapsed > 0)
            {
                if (readchedDestination)
                {
                    NewUnlock = true;
                    float openStart = openDestinationTimer;
                    openDestinationTimer += elapsed;
                    // The unlock sound plays only on the first frame after arrival. The picker
                    // opens once, on the frame the timer crosses 1.3 seconds: with 0.5-second
                    // frames it opens on the third frame (0.5, 1.0, 1.5).
                    if (openStart == 0f)
                    {
                        Melnovia.SoundManager.PlaySound("Unlock");
                    }

                    if (openStart < 1.3f && openDestinationTimer >= 1.3f)
                    {
                        OnOpenDestinationSelection();
                    }
                }
                else
                {
                    // Leaving the destination resets the timer, so the next arrival plays the
                    // sound and opens the picker again.
                    openDestinationTimer = 0f;
                    NewUnlock = false;
                }
            }

            if (contextToRemove != null)
            {
                DestinationContexts.Remove(contextToRemove);
                contextToRemove = null;
            }

            bool hasMission = false;
            contextsChanged = false;
            for (int i = 0; i < DestinationContexts.Count; i++)
            {
                if (contextsChanged)
                {
                    contextsChanged = false;
                    break;
                }

                DestinationContexts[i].Update(elapsed);
                // A card's Update may shrink the collection, so the count is checked again before
                // the card at i is touched.
                if (i >= DestinationContexts.Count) break;
                // Selection follows currentDestinationId, which was just taken from destinations
                // above, rather than each card's own click state.
                DestinationContexts[i].IsSelected = DestinationContexts[i].DestinationId.Equals(currentDestinationId);

                if (!hasMission)
                {
                    hasMission = DestinationContexts[i].DestinationId.Contains("Mission");
                }
            }

            // MissionAvailable was first copied from the slot and is overwritten here by whether
            // any walked card's ID contains "Mission".
            MissionAvailable = hasMission;
        }

        #endregion

        public void RefillGameCharacters()
        {
            parentContext.RefillGameCharacters();
        }
    }
}
