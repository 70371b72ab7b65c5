/*
 * Tracks every character's level, unlock state, flight-attribute totals and crew seat, keeping
 * three lookups in step: by id, by structure and by tag. The constructor builds one Character per
 * definition, runs UpdateCharacter on each to derive its level from the owned item amount, and
 * only then calls AddSlot for every saved launch slot, which pulls assigned characters out of the
 * unassigned pool. Each structure's list stays as long as its slot's AssignedCrew, with a shared
 * placeholder in empty seats. AssignCharacter moves a character between seats and writes the
 * change into the slot's AssignedCrew as well, so the in-memory lists and the saved crew ids
 * always change together.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Melnovia;
using UnityEngine;

namespace IdleRocket
{
    public class CharacterManager
    {
        /// <summary>
        /// Runtime state of one character; Level and XP are derived in UpdateCharacter from the
        /// owned item amount, not stored on their own.
        /// </summary>
        public class Character
        {
            public string Id;
            public CharacterDefinition Definition;
            public int Level;
            public int XP;

            /// <summary>
            /// XP already spent on reaching the current level; UpdateCharacter subtracts it from
            /// the owned amount to get the XP left over.
            /// </summary>
            public int totalXP;

            /// <summary>
            /// Rebuilt from scratch by UpdateCharacter; holds the sum over all skills, with
            /// positive effects scaled by level.
            /// </summary>
            public Dictionary<string, double> AggregatedFlightAttributes = new Dictionary<string, double>();
            public string AssignedStructure = UNASSIGNED_CREW_SLOT;

            public Character(string id, CharacterDefinition definition)
            {
                Id = id;
                Definition = definition;
            }

            /// <summary>
            /// Level 0 means locked; UpdateCharacter lifts any character with non-negative XP past
            /// level 0 at no cost.
            /// </summary>
            public bool Unlocked
            {
                get { return Level >= 1; }
            }
        }

        /// <summary>
        /// Shared placeholder put into empty crew seats so each structure's list keeps one entry
        /// per seat; its null Definition and level 0 leave it locked.
        /// </summary>
        public readonly Character UnassignedCharacter = new Character("None", null);
        /// <summary>
        /// Used both as the dictionary key for the pool of unassigned characters and as the marker
        /// written into a slot's AssignedCrew for an empty seat.
        /// </summary>
        public static string UNASSIGNED_CREW_SLOT = "None";

        private IdleRocketGame game;

        private Dictionary<string, Character> charactersById = new Dictionary<string, Character>();
        /// <summary>
        /// Maps a structure id to its seat list, plus the UNASSIGNED_CREW_SLOT key whose list is
        /// the pool of unlocked characters without a seat.
        /// </summary>
        private Dictionary<string, List<Character>> charactersInStructure = new Dictionary<string, List<Character>>();
        /// <summary>
        /// Tag lists only gain characters when they first unlock; the constructor still creates an
        /// empty list for every tag so lookups on locked-only tags do not throw.
        /// </summary>
        private Dictionary<string, List<Character>> charactersByTag = new Dictionary<string, List<Character>>();
        /// <summary>
        /// Filled in rarity order by the constructor, so index order matches characterSort.
        /// </summary>
        public readonly Character[] AllCharacters;

        public CharacterManager(IdleRocketGame game)
        {
            this.game = game;
            Dictionary<string, CharacterDefinition> allDefs = Definitions.GetAllCharacters();

            // The pool must exist before UpdateCharacter runs, because a character found to be
            // unlocked is added to it.
            charactersInStructure[UNASSIGNED_CREW_SLOT] = new List<Character>();

            AllCharacters = new Character[allDefs.Count];
            int i = 0;
            foreach (KeyValuePair<string, CharacterDefinition> item in allDefs.OrderBy(characterSort))
            {
                Character c = new Character(item.Key, item.Value);
                AllCharacters[i++] = c;
                // Registered by id before UpdateCharacter, which looks the character up by that
                // id.
                charactersById[item.Key] = c;
                UpdateCharacter(item.Key);
                TransactionDefinition transDef = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(c.Id);
                // Only ensures each tag has a list; unlocked characters were already added to
                // their tags inside UpdateCharacter.
                for (int j = 0; j < transDef.Tags.Count; j++)
                {
                    string tag = transDef.Tags[j];
                    if (!charactersByTag.ContainsKey(tag))
                    {
                        charactersByTag.Add(tag, new List<Character>());
                    }
                }
            }
            // Slots are loaded only after every character exists and is in the pool, since AddSlot
            // looks characters up by id and removes them from the pool.
            for (int i1 = 0; i1 < game.SaveData.Slots.Count; i1++)
			{
			    AddSlot(i1);
			}
            Debug.Log("Characters initialized " + AllCharacters.Length + " characters available");
        }

        /// <summary>
        /// Builds a sort key of a rarity prefix plus the id, so rarer backgrounds come first and
        /// ids break ties; a Background containing "Epic" with id "ace" gives "02ace", placed after
        /// all "01" keys.
        /// </summary>
        private string characterSort(KeyValuePair<string, CharacterDefinition> pair)
        {
            if (pair.Value.Background.Contains("Legendary"))
            {
                return "01" + pair.Key;
            }
            else if (pair.Value.Background.Contains("Epic"))
            {
                return "02" + pair.Key;
            }
            else if (pair.Value.Background.Contains("Rare"))
            {
                return "03" + pair.Key;
            }
            else if (pair.Value.Background.Contains("Uncommon"))
            {
                return "04" + pair.Key;
            }
            else if (pair.Value.Background.Contains("Common"))
            {
                return "05" + pair.Key;
            }
            else
            {
                return "06" + pair.Key;
            }
        }

        /// <summary>
        /// Throws if the structure id was never added by AddSlot; the list includes placeholder
        /// entries for empty seats.
        /// </summary>
        public ReadOnlyCollection<Character> GetCharactersInStructure(string structureId)
        {
            return charactersInStructure[structureId].AsReadOnly();
        }
        public ReadOnlyCollection<Character> GetAvailableCharacters()
        {
            return charactersInStructure[UNASSIGNED_CREW_SLOT].AsReadOnly();
        }
        public ReadOnlyCollection<Character> GetCharactersWithTag(string tag)
        {
            return charactersByTag[tag].AsReadOnly();
        }

        /// <summary>
        /// Scans every list, including the unassigned pool, and returns the first key holding the
        /// id, or an empty string when none does.
        /// </summary>
        public string GetStructureOfCharacter(string characterId)
        {
            foreach (KeyValuePair<string, List<Character>> pair in charactersInStructure)
            {
                for (int i = 0; i < pair.Value.Count; i++)
                {
                    if (pair.Value[i].Id.Equals(characterId))
                    {
                        return pair.Key;
                    }
                }
            }
            return string.Empty;
        }

        public bool AreCharactersAvailable()
        {
            return charactersInStructure[UNASSIGNED_CREW_SLOT].Count > 0;
        }
        
        /// <summary>
        /// Puts the placeholder into the character's old seat so the seat list keeps its length,
        /// clears the first matching id in the saved crew, and returns the character to the pool.
        /// </summary>
        private void unassignCharacter(Character character)
        {
            string structureId = character.AssignedStructure;
            int charIndex = charactersInStructure[structureId].IndexOf(character);
            charactersInStructure[structureId][charIndex] = UnassignedCharacter;

            IdleRocketSave.LaunchSlot slot = game.GetSlotForStructure(structureId);
            for (int i = 0; i < slot.AssignedCrew.Count; i++)
            {
                if (slot.AssignedCrew[i].Equals(character.Id))
                {
                    slot.AssignedCrew[i] = UNASSIGNED_CREW_SLOT;
                    break;
                }
            }

            charactersInStructure[UNASSIGNED_CREW_SLOT].Add(character);
            character.AssignedStructure = UNASSIGNED_CREW_SLOT;
        }
        /// <summary>
        /// Expects the character to be unassigned already; index must be a valid seat in both the
        /// slot's AssignedCrew and the structure's list, and whatever was at that index is
        /// overwritten.
        /// </summary>
        private void assignCharacter(Character character, string structureId, int index)
        {
            bool removed = charactersInStructure[UNASSIGNED_CREW_SLOT].Remove(character);
            IdleRocketSave.LaunchSlot slot = game.GetSlotForStructure(structureId);
            slot.AssignedCrew[index] = character.Id;

            charactersInStructure[structureId][index] = character;
            character.AssignedStructure = structureId;
        }

        /// <summary>
        /// A null or empty structureId only unassigns. Unassigning first frees the old seat and
        /// returns the character to the pool, so assignCharacter can then take it out of the pool.
        /// </summary>
        public void AssignCharacter(string characterId, string structureId = null, int index = -1)
        {
            Character c = charactersById[characterId];
            if (!c.AssignedStructure.Equals(UNASSIGNED_CREW_SLOT))
            {
                unassignCharacter(c);
            }
            if (!string.IsNullOrEmpty(structureId))
            {
                assignCharacter(c, structureId, index);
            }
        }

        /// <summary>
        /// Cost to go from level to level+1: level 1 needs 30, level 2 needs 70, and levels 0 or
        /// below need nothing.
        /// </summary>
        public int XPNeededForLevelUp(int level)
        {
            if (level <= 0) return 0;
            return 40 * level - 10;
        }

        /// <summary>
        /// Ignores ids that are not characters. Example: owned amount 120 at level 0 with totalXP 0
        /// goes to level 1 for 0, level 2 for 30, level 3 for 70, leaving Level 3, XP 20, totalXP
        /// 100.
        /// </summary>
        public void UpdateCharacter(string transactionId)
        {
            if (charactersById.ContainsKey(transactionId))
            {
                Character c = charactersById[transactionId];
                bool wasUnlocked = c.Unlocked;

                int total = MelnoviaMain.Instance.DataManager.GetItemAmount(c.Id, 0, 0);
                // Only the XP not yet spent on earlier level-ups is counted again, so repeated
                // calls do not level up twice.
                total -= c.totalXP;
                c.XP = total;
                while (c.XP >= XPNeededForLevelUp(c.Level))
                {
                    int cost = XPNeededForLevelUp(c.Level);
                    c.XP -= cost;
                    c.totalXP += cost;
                    c.Level += 1;
                }

                c.AggregatedFlightAttributes.Clear();
                for (int i = 0; i < c.Definition.Skills.Count; i++)
                {
                    SkillDefinition skillDef = Definitions.GetSkillDefinition(c.Definition.Skills[i]);
                    if (skillDef.FlightAttributeEffects != null)
                    {
                        foreach (KeyValuePair<string, double> pair in skillDef.FlightAttributeEffects)
                        {
                            if (!c.AggregatedFlightAttributes.ContainsKey(pair.Key))
                            {
                                c.AggregatedFlightAttributes.Add(pair.Key, 0);
                            }

                            // Negative effects apply once whatever the level, while positive ones
                            // grow with it: +2 at level 3 adds 6, but -1 adds -1.
                            int levelConsideration = pair.Value < 0 ? 1 : c.Level;
                            c.AggregatedFlightAttributes[pair.Key] += pair.Value * levelConsideration;
                        }
                    }
                }

                // Runs only on the locked-to-unlocked change, so a character joins the pool and
                // its tag lists once.
                if (!wasUnlocked && c.Unlocked)
                {
                    charactersInStructure[UNASSIGNED_CREW_SLOT].Add(c);
                    TransactionDefinition transDef = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(c.Id);
                    for (int i = 0; i < transDef.Tags.Count; i++)
                    {
                        string tag = transDef.Tags[i];
                        if (!charactersByTag.ContainsKey(tag))
                        {
                            charactersByTag.Add(tag, new List<Character>());
                        }
                        charactersByTag[tag].Add(c);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces any earlier list for this structure with one entry per saved crew id; every id
        /// other than the empty-seat marker must be a known character id.
        /// </summary>
        public void AddSlot(int slotIndex)
        {
            IdleRocketSave.LaunchSlot slot = game.SaveData.Slots[slotIndex];
            List<Character> easyStructureAccess;
            List<Character> characters = new List<Character>();
            charactersInStructure[slot.StructureId] = characters;
            easyStructureAccess = characters;
            for (int i = 0; i < slot.AssignedCrew.Count; i++)
            {
                string id = slot.AssignedCrew[i];
                if (!id.Equals(UNASSIGNED_CREW_SLOT))
                {
                    Character c = charactersById[id];
                    // An assigned character leaves the pool it joined when it was unlocked, so it
                    // is not offered as available while seated.
                    bool removed = charactersInStructure[UNASSIGNED_CREW_SLOT].Remove(c);
                    c.AssignedStructure = slot.StructureId;
                    easyStructureAccess.Add(c);
                }
                else
                {
                    easyStructureAccess.Add(UnassignedCharacter);
                }
            }
        }
    }
}
