/*
 * Drives one structure's flight map. It owns the destination selection and upgrade flash bar child
 * contexts, plus a list of AreaContext built from the structure's current flight states. When the
 * view reports a new MapHeight, the height is forwarded to the flash bar and the areas are rebuilt
 * to it. Choosing a destination also rebuilds the areas, hides the selection and closes the popup
 * through the parent context. Update ticks the selection, the flash bar and every area each frame.
 */
using Melnovia;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket
{
    /// <summary>
    /// The flight map of the selected structure: its flight areas, the upgrade flash bar and the
    /// destination selection popup.
    /// </summary>
    public class MapContext : UpdatedContext
    {
        private readonly BoolProperty showDestinationSelectionProperty = new BoolProperty();
        private readonly Property<DestinationSelectionContext> destinationSelectionProperty = new Property<DestinationSelectionContext>();
        private readonly Property<FlashUpgradeMapContext> flashUpgradeMapProperty = new Property<FlashUpgradeMapContext>();
        private readonly Property<Collection<AreaContext>> areasProperty = new Property<Collection<AreaContext>>(new Collection<AreaContext>());
        private readonly FloatProperty mapHeightProperty = new FloatProperty();

        private IdleRocketGameContext parentContext;
        private Structure structure;

        public MapContext(IdleRocketGameContext parentContext, Structure structure)
        {
            // Both fields must be set before DestinationSelection is built, because its
            // constructor reaches ChangeDestination, which uses the structure and the parent
            // context.
            this.parentContext = parentContext;
            this.structure = structure;
            FlashUpgradeMap = new FlashUpgradeMapContext(this, structure);
            // Its constructor sets the current destination, which calls ChangeDestination.
            DestinationSelection = new DestinationSelectionContext(structure, this);
        }

        public bool ShowDestinationSelection
        {
            get { return this.showDestinationSelectionProperty.Value; }
            set { this.showDestinationSelectionProperty.Value = value; }
        }

        public DestinationSelectionContext DestinationSelection
        {
            get { return this.destinationSelectionProperty.Value; }
            set { this.destinationSelectionProperty.Value = value; }
        }

        public FlashUpgradeMapContext FlashUpgradeMap
        {
            get { return this.flashUpgradeMapProperty.Value; }
            set { this.flashUpgradeMapProperty.Value = value; }
        }

        public Collection<AreaContext> Areas
        {
            get { return this.areasProperty.Value; }
            set { this.areasProperty.Value = value; }
        }

        /// <summary>
        /// The height of the map on screen, measured by the view; the areas are rebuilt to it.
        /// </summary>
        public float MapHeight
        {
            get { return this.mapHeightProperty.Value; }
            set
            {
                // Skipping an unchanged height keeps repeated layout passes from clearing and
                // refilling Areas each time.
                if (value != MapHeight)
                {
                    this.mapHeightProperty.Value = value;
                    FlashUpgradeMap.MapUiHeight = value;
                    rebuildAreas();
                }
            }
        }

        public IdleRocketGameContext GetParentContext()
        {
            return parentContext;
        }

        private void rebuildAreas()
        {
            // The same collection object is cleared and refilled rather than replaced, so whatever
            // is bound to Areas keeps its reference.
            Areas.Clear();
            foreach (var flightState in structure.GetCurrentStateDefinitions())
            {
                // Each area is sized with the height current at rebuild time, so a later height
                // change needs another rebuild.
                Areas.Add(new AreaContext(flightState, MapHeight, structure));
            }
        }

        public void OnOpenDestinationSelection()
        {
            ShowDestinationSelection = true;
            // Paired with ChangeDestination, which resets the flag and calls ClosePopup.
            parentContext.OpenPopup();
        }

        /// <summary>
        /// A new destination has new flight areas and closes the selection.
        /// </summary>
        public void ChangeDestination()
        {
            rebuildAreas();
            ShowDestinationSelection = false;
            parentContext.ClosePopup();
        }

        public void OnUpgrade()
        {
            FlashUpgradeMap.UpgradeFlash();
        }

        public void RefillGameCharacters()
        {
            // Delegates to the parent's character overview, which this context does not hold
            // itself.
            parentContext.CharacterOverview.FillCharacters();
        }

        public override void Update(float elapsed)
        {
            // Only the children are ticked; this context keeps no time-based state of its own.
            DestinationSelection.Update(elapsed);
            FlashUpgradeMap.Update(elapsed);
            for (int i = 0; i < Areas.Count; i++)
            {
                Areas[i].Update(elapsed);
            }
        }
    }
}
