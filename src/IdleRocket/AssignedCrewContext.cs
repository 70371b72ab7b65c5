/*
 * Drives the data-bound view of one crew slot on a structure's HUD. For event slots, the
 * constructor sets the event's default character once, and Update and OnCrewSelection then do
 * nothing. For other slots, it keeps the structure's character list. Each Update reads the entry
 * at crewIndex and refreshes the icon, background and name when the occupant changes. When the
 * occupant's level differs from the last level seen, it rebuilds the skills and refreshes the
 * parent's upgradeable components. OnCrewSelection opens the parent's character picker for
 * unlocked slots and a popup with the unlock value otherwise.
 */
namespace IdleRocket
{
    using System.Linq;
    using Melnovia;
    using Lean;
    using Slash.Unity.DataBind.Core.Data;

    public class AssignedCrewContext : UpdatedContext
    {

        //Properties
        private readonly BoolProperty characterAvailableProperty = new BoolProperty();

        
        private readonly BoolProperty unlockedProperty = new BoolProperty();

        
        private readonly BoolProperty displayLockProperty = new BoolProperty();

        
        private readonly Property<string> iconProperty = new Property<string>();

        
        private readonly Property<string> backgroundProperty = new Property<string>();

        
        private readonly Property<string> characterNameProperty = new Property<string>();

        
        private readonly Property<Collection<SkillContext>> skillsProperty = new Property<Collection<SkillContext>>();

        
        private readonly BoolProperty upgradeAvailableProperty = new BoolProperty();

        
        private readonly Property<int> unlockAtProperty = new Property<int>();

        
        /// <summary>
        /// Position of this slot in the structure's character list; Update indexes the list with it
        /// directly, so it must be below the list's count.
        /// </summary>
        private int crewIndex;

        
        private IdleRocketGame game;

        
        private Structure structure;

        
        /// <summary>
        /// Stays null for event slots, which is why Update and OnCrewSelection return before
        /// touching it.
        /// </summary>
        private System.Collections.ObjectModel.ReadOnlyCollection<CharacterManager.Character> characters;

        
        /// <summary>
        /// Occupant seen on the previous Update, compared by reference to detect an assignment
        /// change.
        /// </summary>
        private CharacterManager.Character currentCharacter;

        
        private StructureHUDContext parentContext;

        
        /// <summary>
        /// Level at which Skills were last built; 0 means not built for the current occupant yet.
        /// </summary>
        private int level;

        //CTOR
        public AssignedCrewContext(IdleRocketGame game, Structure structureModel, int crewIndex, int unlockAt,
            StructureHUDContext parentContext)
        {
            this.crewIndex = crewIndex;
            this.game = game;
            this.parentContext = parentContext;
            this.structure = structureModel;

            // Shown in the lock popup that OnCrewSelection raises while the slot is locked.
            this.UnlockAt = unlockAt;

            this.Skills = new Collection<SkillContext>();
            // An event slot's character comes from the event definition, so display values are set
            // here once and never refreshed.
            if (this.structure.Slot.IsEvent)
            {
                var character = Definitions.GetEventType(structureModel.GetStructureDefinition().StructureId).DefaultCharacter;
                var definition = Definitions.GetCharacterDefinition(character);
                this.Icon = definition.Icon;
                this.Background = definition.Background;
                this.CharacterName = LeanLocalization.GetTranslationText(character, true);
                // An event slot never offers a character for assignment.
                this.CharacterAvailable = false;
            }
            else
            {
                // Only non-event slots keep this list; Update reads the crewIndex entry from it on
                // every call.
                this.characters = game.Characters.GetCharactersInStructure(structureModel.GetStructureDefinition().StructureId);
            }
        }


        public override bool Initialized { get { return true; } }

        public bool CharacterAvailable
        {
            get { return this.characterAvailableProperty.Value; }
            set { this.characterAvailableProperty.Value = value; }
        }

        public bool Unlocked
        {
            get { return this.unlockedProperty.Value; }
            set { this.unlockedProperty.Value = value; }
        }

        public bool DisplayLock
        {
            get { return this.displayLockProperty.Value; }
            set { this.displayLockProperty.Value = value; }
        }

        public string Icon
        {
            get { return this.iconProperty.Value; }
            set { this.iconProperty.Value = value; }
        }

        public string Background
        {
            get { return this.backgroundProperty.Value; }
            set { this.backgroundProperty.Value = value; }
        }

        public string CharacterName
        {
            get { return this.characterNameProperty.Value; }
            set { this.characterNameProperty.Value = value; }
        }

        public Collection<SkillContext> Skills
        {
            get { return this.skillsProperty.Value; }
            set { this.skillsProperty.Value = value; }
        }

        public bool UpgradeAvailable
        {
            get { return this.upgradeAvailableProperty.Value; }
            set { this.upgradeAvailableProperty.Value = value; }
        }

        public int UnlockAt
        {
            get { return this.unlockAtProperty.Value; }
            set { this.unlockAtProperty.Value = value; }
        }
        #region Simple Updates

        public override void Update(float elapsed)
        {
            if (this.structure.Slot.IsEvent)
            {
                return;
            }
            var character = this.characters[this.crewIndex];
            if (this.currentCharacter != character)
            {
                this.currentCharacter = character;
                this.level = 0;
                // The placeholder clears all display fields to null; the null CharacterName later
                // makes Update ask whether any character could fill the slot.
                if (this.currentCharacter == this.game.Characters.UnassignedCharacter)
                {
                    this.Icon = null;
                    this.Background = null;
                    this.CharacterName = null;
                }
                else
                {
                    this.Icon = character.Definition.Icon;
                    this.Background = character.Definition.Background;
                    this.CharacterName = LeanLocalization.GetTranslationText(character.Id, true);
                    // A filled slot never offers assignment; only the null-name branch further
                    // down can turn this back on.
                    this.CharacterAvailable = false;
                }
            }

            // level starts at 0 and is reset on a character change, so the first frame with a newly
            // assigned character always builds the skills and refreshes the components. After
            // that, only a level change triggers this.
            if (this.currentCharacter.Level != this.level && this.currentCharacter != this.game.Characters.UnassignedCharacter)
            {
                this.UpdateCharacterStats();
                for (var i = 0; i < parentContext.UpgradeableComponents.Count; i++)
                {
                    parentContext.UpgradeableComponents[i].UpdateSliderMax();
                    parentContext.UpgradeableComponents[i].UpdateCrewInfluenceInfo();
                }
                this.level = character.Level;
            }

            // Availability is polled only while the slot shows no character name.
            if (this.CharacterName == null)
            {
                this.CharacterAvailable = this.game.Characters.AreCharactersAvailable();
            }
            // True only when the slot shows no icon and at least one unlocked character is
            // assigned to "None".
            this.UpgradeAvailable = this.Icon == null && this.game.Characters.AllCharacters.Where(x => x.Unlocked && x.AssignedStructure.Equals("None")).Count() > 0;
        }

        /// <summary>
        /// Clears and refills the existing Skills collection from the occupant's definition,
        /// passing the occupant's current level to each SkillContext.
        /// </summary>
        private void UpdateCharacterStats()
        {
            this.Skills.Clear();
            foreach (var skill in this.currentCharacter.Definition.Skills)
            {
                this.Skills.Add(new SkillContext(Definitions.GetSkillDefinition(skill), this.parentContext, currentCharacter.Level));
            }
        }
        #endregion

        /// <summary>
        /// Clicks on event slots are ignored because their character is fixed.
        /// </summary>
        public void OnCrewSelection()
        {
            if (this.structure.Slot.IsEvent)
            {
                return;
            }
            if (this.Unlocked)
            {
                this.parentContext.DisplayCharacterSelection(this.crewIndex,this.currentCharacter);
            }
            else
            {
                // Arguments are the title key, the text key and the unlock value as text.
                this.parentContext.GetGameContext().ShowGenericPopup("CharacterSlotUnlockTitle", "CharacterSlotUnlockText", this.UnlockAt.ToString());
            }
        }

    }
}
