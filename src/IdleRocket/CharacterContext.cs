/*
 * Represents one character card in the crew picker. The constructor and ReassignCharacter set up
 * the card's display values, experience contexts and skills, plus the flight attributes that
 * matter for the HUD's structure. Update reads level, XP, unlock and assignment state again on
 * each call and decides whether a level-up is affordable. CompareFlightAttributes recomputes the
 * attribute list as this character's totals minus another character's, counting skill boosts from
 * the rest of that structure's crew. OnClick routes assign and unassign to the parent
 * CrewSelectionContext. OnLevelUp spends XP through a transaction and pushes the new level to
 * structures, skills and the overview.
 */
namespace IdleRocket
{
    using Melnovia;
    using Lean;
    using Slash.Unity.DataBind.Core.Data;
    using System.Collections.Generic;

    public class CharacterContext : UpdatedContext
    {

        //Properties

        private readonly Property<string> iconProperty = new Property<string>();

        
        private readonly Property<string> characterNameProperty = new Property<string>();

        
        private readonly Property<ResourceListContext> flightAttributeListProperty = new Property<ResourceListContext>();

        
        private readonly DoubleProperty experienceNeededProperty = new DoubleProperty();

        
        private readonly IntProperty levelProperty = new IntProperty();

        
        private readonly BoolProperty isSelectedProperty = new BoolProperty();

        
        private readonly BoolProperty isUnlockedProperty = new BoolProperty();

        
        private readonly BoolProperty isEventCharacterProperty = new BoolProperty();

        
        private readonly BoolProperty canUpgradeProperty = new BoolProperty();

        
        private readonly BoolProperty upgradeButtonDisplayedProperty = new BoolProperty();

        
        private readonly BoolProperty isUsedProperty = new BoolProperty();

        
        private readonly Property<string> structureIconProperty = new Property<string>();

        
        private readonly BoolProperty flashCantUpgradeProperty = new BoolProperty();

        
        private readonly Property<StructureResourceContext> experienceResourceContextProperty = new Property<StructureResourceContext>();

        
        private readonly Property<ResourceContext> experienceNeededContextProperty = new Property<ResourceContext>();

        
        private readonly Property<string> assignButtonTextProperty = new Property<string>();
        
        private readonly Property<string> backgroundProperty = new Property<string>();

        
        private readonly Property<Collection<SkillContext>> skillsProperty = new Property<Collection<SkillContext>>();

        /// <summary>
        /// Set in ReassignCharacter: "Tier01" for ids containing "Human", otherwise the first six
        /// characters of the id, so such ids need at least six characters.
        /// </summary>
        public string Rarity;

        
        private CrewSelectionContext parentSelectionContext;

        
        private CharacterManager.Character character;

        
        private IdleRocketGame game;

        
        /// <summary>
        /// Id of the structure holding this character; both an empty string and "None" mean it is
        /// not in one.
        /// </summary>
        private string structure;

        
        private StructureDefinition structureDefinition;

        
        private int oldLevel;

        
        private StructureHUDContext hudContext;

        
        /// <summary>
        /// Player's current amount of the "XP" item, read from the DataManager and compared with
        /// the XP still missing for the next level.
        /// </summary>
        private double xpAvailable;

        public CharacterContext(CharacterManager.Character character, IdleRocketGame game, bool isSelected,  CrewSelectionContext parentSelectionContext, StructureHUDContext hudContext)
        {
            this.character = character;
            this.IsSelected = isSelected;
            this.game = game;
            this.hudContext = hudContext;
            this.parentSelectionContext = parentSelectionContext;
            this.Icon = character.Definition.Icon;
            this.Background = character.Definition.Background;
            this.CharacterName = LeanLocalization.GetTranslationText(character.Id, true);

            // An event character is one whose transaction definition carries the "Event" tag.
            this.IsEventCharacter = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(character.Id).Tags.Contains("Event");

            // Runs last because ReassignCharacter uses game and hudContext, which must already be
            // set.
            this.ReassignCharacter(character);
        }

        public string Icon
        {
            get { return this.iconProperty.Value; }
            set { this.iconProperty.Value = value; }
        }

        public string CharacterName
        {
            get { return this.characterNameProperty.Value; }
            set { this.characterNameProperty.Value = value; }
        }

        public ResourceListContext FlightAttributeList
        {
            get { return this.flightAttributeListProperty.Value; }
            set { this.flightAttributeListProperty.Value = value; }
        }

        public double ExperienceNeeded
        {
            get { return this.experienceNeededProperty.Value; }
            set { this.experienceNeededProperty.Value = value; }
        }

        public int Level
        {
            get { return this.levelProperty.Value; }
            set { this.levelProperty.Value = value; }
        }

        public bool IsSelected
        {
            get { return this.isSelectedProperty.Value; }
            set { this.isSelectedProperty.Value = value; }
        }

        public bool IsUnlocked
        {
            get { return this.isUnlockedProperty.Value; }
            set { this.isUnlockedProperty.Value = value; }
        }

        public bool IsEventCharacter
        {
            get { return this.isEventCharacterProperty.Value; }
            set { this.isEventCharacterProperty.Value = value; }
        }

        public bool CanUpgrade
        {
            get { return this.canUpgradeProperty.Value; }
            set { this.canUpgradeProperty.Value = value; }
        }

        public bool UpgradeButtonDisplayed
        {
            get { return this.upgradeButtonDisplayedProperty.Value; }
            set { this.upgradeButtonDisplayedProperty.Value = value; }
        }

        public bool IsUsed
        {
            get { return this.isUsedProperty.Value; }
            set { this.isUsedProperty.Value = value; }
        }

        public string StructureIcon
        {
            get { return this.structureIconProperty.Value; }
            set { this.structureIconProperty.Value = value; }
        }

        public bool FlashCantUpgrade
        {
            get { return this.flashCantUpgradeProperty.Value; }
            set { this.flashCantUpgradeProperty.Value = value; }
        }

        public StructureResourceContext ExperienceResourceContext
        {
            get { return this.experienceResourceContextProperty.Value; }
            set { this.experienceResourceContextProperty.Value = value; }
        }

        public ResourceContext ExperienceNeededContext
        {
            get { return this.experienceNeededContextProperty.Value; }
            set { this.experienceNeededContextProperty.Value = value; }
        }

        public string AssignButtonText
        {
            get { return this.assignButtonTextProperty.Value; }
            set { this.assignButtonTextProperty.Value = value; }
        }

        public string Background
        {
            get { return this.backgroundProperty.Value; }
            set { this.backgroundProperty.Value = value; }
        }

        public Collection<SkillContext> Skills
        {
            get { return this.skillsProperty.Value; }
            set { this.skillsProperty.Value = value; }
        }

        #region Simple Updates

        /// <summary>
        /// Recomputes every display value from the model on each call; CrewSelectionContext calls
        /// it with 0 when a page is shown and after assignments.
        /// </summary>
        public override void Update(float elapsed)
        {
            this.Icon = this.character.Definition.Icon;
            this.Background = this.character.Definition.Background;
            this.CharacterName = LeanLocalization.GetTranslationText(character.Id, true);
            this.Level = this.character.Level;
            // XP required to go from the current level to the next.
            this.ExperienceNeeded = this.game.Characters.XPNeededForLevelUp(this.Level);
            this.IsUnlocked = this.character.Unlocked;
            this.xpAvailable = MelnoviaMain.Instance.DataManager.GetItemAmount("XP", 0, 0);
            // The level-up button is hidden from level 50 upward.
            this.UpgradeButtonDisplayed = this.Level < 50;

            this.structure = this.game.Characters.GetStructureOfCharacter(this.character.Id);
            this.structureDefinition = Definitions.GetStructureDefinition(this.structure);

            // Reset first so a character moved out of a structure does not keep the old
            // structure's icon.
            this.StructureIcon = null;
            if (this.structureDefinition != null)
            {
                this.StructureIcon = Definitions.GetStructureDefinition(this.structure).Icon;
            }
            
            // Button text precedence: a selected card offers Unassign, a card in a known structure
            // offers Reassign, anything else offers Assign.
            if (this.IsSelected)
            {
                this.AssignButtonText = "Unassign";
            }
            else if (this.structureDefinition != null)
            {
                this.AssignButtonText = "Reassign";
            }
            else
            {
                this.AssignButtonText = "Assign";
            }

            // Both an empty id and "None" mean "not in a structure".
            this.IsUsed = !this.structure.Equals(string.Empty) && this.structure != "None";

            // Worked example: XP 30 and ExperienceNeeded 120 give Percent 0.25 and a remaining
            // amount of 90; the division is on doubles, so a Max of 0 yields infinity or NaN
            // instead of an exception.
            this.ExperienceResourceContext.Amount = this.character.XP;
            this.ExperienceResourceContext.Max = this.ExperienceNeeded;
            this.ExperienceResourceContext.Percent = this.ExperienceResourceContext.Amount / this.ExperienceResourceContext.Max;

            this.ExperienceNeededContext.Amount = this.ExperienceResourceContext.Max - this.ExperienceResourceContext.Amount;

            // With 100 XP available and 90 remaining, CanUpgrade is true; with 80 available it is
            // false.
            this.CanUpgrade = this.xpAvailable >= this.ExperienceNeededContext.Amount;

            this.oldLevel = this.Level;
        }
        #endregion
        /// <summary>
        /// Rebuilds FlightAttributeList as one row per attribute where this character's total
        /// differs from other's, for the resources of the HUD's upgradeable components. Totals
        /// start from each character's aggregated attributes and add skill boosts from the
        /// structure's other crew, excluding both compared characters and "None" entries.
        /// </summary>
        public void CompareFlightAttributes(CharacterManager.Character other, string structureID)
        {
            this.FlightAttributeList = new ResourceListContext();

            var attributes = new List<string>();

            for (var i = 0; i < this.hudContext.UpgradeableComponents.Count;i++)
            {
                attributes.Add(this.hudContext.UpgradeableComponents[i].ComponentDefinition.ResourceName);
            }
            attributes.Reverse();

            var charactersInStructure = this.game.Characters.GetCharactersInStructure(structureID);
            // Counts how many other crew members have each skill; later code only tests its keys,
            // to see whether a boosted skill is present in the crew.
            IDictionary<string, int> countSkillDictionary = new Dictionary<string, int>();
            // Per target skill id, sums boost value times booster level; two crew members at level
            // 3, each boosting skill S by 0.5, give S 3.0.
            IDictionary<string, double> skillBoostDictionary = new Dictionary<string, double>();
            IDictionary<string, double> currentFlightAttributes = new Dictionary<string, double>();
            IDictionary<string, double> otherFlightAttributes = new Dictionary<string, double>();

            //Count the skills fro characters in that structure except the compared characters
            for (var i = 0; i < charactersInStructure.Count; i++)
            {
                var boostingCharacter = charactersInStructure[i];

                // The placeholder and both compared characters are left out, so each character's
                // own skills never boost itself.
                if(boostingCharacter.Id.Equals("None") || boostingCharacter == other || boostingCharacter == this.character)
                {
                    continue;
                }

                //count character skill
                for (var j = 0; j < boostingCharacter.Definition.Skills.Count;j++)
                {
                    if (countSkillDictionary.ContainsKey(boostingCharacter.Definition.Skills[j]))
                    {
                        countSkillDictionary[boostingCharacter.Definition.Skills[j]]++;
                    }
                    else
                    {
                        countSkillDictionary.Add(boostingCharacter.Definition.Skills[j], 1);
                    }

                    //count character skill boost effects
                    var skill = Definitions.GetSkillDefinition(boostingCharacter.Definition.Skills[j]);

                    if(skill.SkillBoostEffect == null)
                    {
                        continue;
                    }

                    foreach(var effect in skill.SkillBoostEffect)
                    {
                        if (skillBoostDictionary.ContainsKey(effect.Key))
                        {
                            skillBoostDictionary[effect.Key]+= effect.Value* boostingCharacter.Level;
                        }
                        else
                        {
                            skillBoostDictionary.Add(effect.Key, effect.Value * boostingCharacter.Level);
                        }
                    }
                }
            }

            //generate dictionarys containing the current and compared flight attributes
            for (var i = 0; i < attributes.Count; i++)
            {
                var attribute = attributes[i];
                // Attributes missing from a character's aggregated map count as 0. The +=
                // additions below use the indexer, which throws KeyNotFoundException for keys not
                // added here, so they depend on IsFlightAttributeRelevantInStructure passing only
                // these resources.
                currentFlightAttributes.Add(attribute, this.character.AggregatedFlightAttributes.ContainsKey(attribute) ? this.character.AggregatedFlightAttributes[attribute] : 0);
                otherFlightAttributes.Add(attribute, other.AggregatedFlightAttributes.ContainsKey(attribute) ? other.AggregatedFlightAttributes[attribute] : 0);
            }

            //Add the skill values for all skills of both characters
            if (!this.character.Id.Equals("None"))
            {
                for (var j = 0; j < this.character.Definition.Skills.Count; j++)
                {
                    var skill = Definitions.GetSkillDefinition(this.character.Definition.Skills[j]);
                    //add the skill effects
                    if (skillBoostDictionary.ContainsKey(character.Definition.Skills[j]))
                    {
                        // The total boost other crew give this skill is added once to every
                        // relevant attribute the skill affects; a boost of 3.0 on a skill
                        // affecting two attributes adds 3.0 to each.
                        var skillMod = skillBoostDictionary[character.Definition.Skills[j]];
                        
                        foreach (var effect in skill.FlightAttributeEffects)
                        {
                            //skip the flight attributes that are not upgradeable in this structure
                            if (!this.hudContext.IsFlightAttributeRelevantInStructure(effect.Key))
                            {
                                continue;
                            }

                            currentFlightAttributes[effect.Key] += skillMod;
                        }
                    }

                    //add the skill boost effects
                    if (skill.SkillBoostEffect == null)
                    {
                        continue;
                    }

                    // This character's boost skills count only if some other crew member has the
                    // boosted skill, and they add boost times this character's level regardless of
                    // how many crew members have it; a boost of 0.5 at level 4 adds 2 to each
                    // affected attribute.
                    foreach (var skillBoostEffect in skill.SkillBoostEffect)
                    {
                        if (!countSkillDictionary.ContainsKey(skillBoostEffect.Key))
                        {
                            continue;
                        }

                        var boostedSkill = Definitions.GetSkillDefinition(skillBoostEffect.Key);
                        foreach (var boostSkillEffect in boostedSkill.FlightAttributeEffects)
                        {
                            //skip the flight attributes that are not upgradeable in this structure
                            if (!hudContext.IsFlightAttributeRelevantInStructure(boostSkillEffect.Key))
                            {
                                continue;
                            }

                            var skillMod = skillBoostEffect.Value * character.Level;
                            currentFlightAttributes[boostSkillEffect.Key] += skillMod;
                        }
                    }
                }
            }
            // Mirrors the block above for the compared character, scaling boosts by that
            // character's level.
            if (!other.Id.Equals("None"))
            {
                for (var j = 0; j < other.Definition.Skills.Count; j++)
                {
                    var skill = Definitions.GetSkillDefinition(other.Definition.Skills[j]);
                    //add the skill effects
                    if (skillBoostDictionary.ContainsKey(other.Definition.Skills[j]))
                    {
                        var skillMod = skillBoostDictionary[other.Definition.Skills[j]];

                        foreach (var effect in skill.FlightAttributeEffects)
                        {
                            //skip the flight attributes that are not upgradeable in this structure
                            if (!hudContext.IsFlightAttributeRelevantInStructure(effect.Key))
                            {
                                continue;
                            }

                            otherFlightAttributes[effect.Key] += skillMod;
                        }
                    }

                    //add the skill boost effects
                    if (skill.SkillBoostEffect == null)
                    {
                        continue;
                    }

                    foreach (var skillBoostEffect in skill.SkillBoostEffect)
                    {
                        if (!countSkillDictionary.ContainsKey(skillBoostEffect.Key))
                        {
                            continue;
                        }

                        var boostedSkill = Definitions.GetSkillDefinition(skillBoostEffect.Key);
                        foreach (var boostSkillEffect in boostedSkill.FlightAttributeEffects)
                        {
                            //skip the flight attributes that are not upgradeable in this structure
                            if (!hudContext.IsFlightAttributeRelevantInStructure(boostSkillEffect.Key))
                            {
                                continue;
                            }
                            var skillMod = skillBoostEffect.Value * other.Level;
                            otherFlightAttributes[boostSkillEffect.Key] += skillMod;
                        }
                    }
                }
            }

            //Calculate and display the flight attribute differences
            foreach (var kv in currentFlightAttributes)
            {
                // The row value is this character's total minus the other's, so a positive value
                // means this character has the higher total; equal totals add no row.
                var diff = kv.Value - otherFlightAttributes[kv.Key];
                if (diff == 0)
                {
                    continue;
                }
                this.FlightAttributeList.Add(new ResourceContext(Definitions.GetResourceDefinition(kv.Key).Icon, kv.Key, diff, -1));
            }
        }

        // Events

        public void OnClick()
        {
            if (this.IsSelected)
            {
                this.parentSelectionContext.UnassignCrewMember();
                // Set right away so the button changes before the next Update recomputes it.
                this.AssignButtonText = "Assign";
                this.IsSelected = false;
            }
            else
            {
                // The parent's AssignCrewMember also hides the crew selection panel.
                this.parentSelectionContext.AssignCrewMember(this.character);
                this.IsSelected = true;
            }
        }

        /// <summary>
        /// Points the card at a character and rebuilds all derived display data; the constructor
        /// uses it for initial setup.
        /// </summary>
        public void ReassignCharacter(CharacterManager.Character character)
        {
            this.character = character;

            if (character.Id.Contains("Human"))
            {
                this.Rarity = "Tier01";
            }
            else
            {
                this.Rarity = character.Id.Substring(0, 6);
            }
            this.structure = this.game.Characters.GetStructureOfCharacter(this.character.Id);
            if (!this.structure.Equals("None"))
            {
                this.structure = this.game.Characters.GetStructureOfCharacter(this.character.Id);
            }

            // The same "not in a structure" rule as in Update: an empty id or "None".
            this.IsUsed = !this.structure.Equals(string.Empty) && this.structure != "None";

            this.structureDefinition = Definitions.GetStructureDefinition(this.structure);

            // Unlike Update, StructureIcon is left unchanged when no definition is found.
            if (this.structureDefinition != null)
            {
                this.StructureIcon = Definitions.GetStructureDefinition(this.structure).Icon;
            }

            if (this.IsSelected)
            {
                this.AssignButtonText = "Unassign";
            }
            else if (this.structureDefinition != null)
            {
                this.AssignButtonText = "Reassign";
            }
            else
            {
                this.AssignButtonText = "Assign";
            }

            this.xpAvailable = MelnoviaMain.Instance.DataManager.GetItemAmount("XP", 0, 0);


            this.FlightAttributeList = new ResourceListContext();
            // ExperienceNeeded still holds whatever the last Update set, not a value for this
            // character; the next Update overwrites Amount, Max and the remaining amount.
            this.ExperienceResourceContext = new StructureResourceContext(null, Definitions.GetResourceDefinition("XP").Icon, "XP", this.ExperienceNeeded);
            this.ExperienceNeededContext = new ResourceContext(Definitions.GetResourceDefinition("XP").Icon, "XP", this.ExperienceNeeded - character.XP, -1);

            if (this.Skills != null)
            {
                this.Skills.Clear();
            }
            else
            {
                this.Skills = new Collection<SkillContext>();
            }

            foreach (var skill in character.Definition.Skills)
            {
                var def = Definitions.GetSkillDefinition(skill);
                this.Skills.Add(new SkillContext(def, this.hudContext,  character.Level));
            }

            // Before any Update has copied the real level, a 0 level is shown as 1.
            if (this.Level == 0)
            {
                this.Level = 1;
            }

            this.oldLevel = this.Level;

            // The list starts as raw aggregated values for relevant attributes;
            // CompareFlightAttributes replaces it with differences when the card's page is shown.
            foreach (var flightAttribute in character.AggregatedFlightAttributes)
            {
                if (this.hudContext.IsFlightAttributeRelevantInStructure(flightAttribute.Key))
                {
                    this.FlightAttributeList.Add(new ResourceContext(Definitions.GetResourceDefinition(flightAttribute.Key).Icon, flightAttribute.Key, flightAttribute.Value, -1));
                }
            }
            
            // The overview may not exist yet, so it is refreshed only when present.
            if(this.hudContext.GetGameContext().CharacterOverview!=null)
                this.hudContext.GetGameContext().CharacterOverview.UpdateCharacters();
        }

        /// <summary>
        /// Spends XP only when CanUpgrade is true. The amount passed is the remaining XP cast to
        /// int, which drops any fraction, so 89.7 becomes 89. The model, max level, bonuses and
        /// matching structures are refreshed before the card's level and skills.
        /// </summary>
        public void OnLevelUp()
        {
            if (this.CanUpgrade)
            {
                MelnoviaMain.Instance.DataManager.ExecuteTransaction(this.character.Id, true, false, (int) this.ExperienceNeededContext.Amount);

                var settings = new Dictionary<string, object>();
                settings["CharacterId"] = this.character.Id;
                // The level is recorded before UpdateCharacter runs.
                settings["Level"] = this.character.Level;
                Tracking.TrackEvent("TrainCharacter", settings);

                this.game.Characters.UpdateCharacter(this.character.Id);
                this.game.UpdateCharacterMaxLevel();
                this.game.BonusManager.CharacterMaxLevelChange();
                SoundManager.PlaySound("ButtonClick");

                // Only structures whose id matches the character's assignment recompute their
                // stats.
                if (!this.character.AssignedStructure.Equals("None"))
                {
                    for (var i = 0; i < this.game.Structures.Count; i++)
                    {
                        if (this.character.AssignedStructure.Equals(this.game.Structures[i].GetStructureDefinition().StructureId))
                        {
                            this.game.Structures[i].UpdateStats();
                        }
                    }
                }

                this.Level = this.character.Level;
                for(var i = 0; i < this.Skills.Count; i++)
                {
                    this.Skills[i].SetLevel(this.Level);
                }

                this.hudContext.GetGameContext().CharacterOverview.UpdateCharacters();
            }
            else
            {
                // Setting true and then false in the same call gives observers a change to true
                // followed by a change to false, which acts as a one-shot trigger.
                this.FlashCantUpgrade = true;
                this.FlashCantUpgrade = false;
            }
        }
    }
}
