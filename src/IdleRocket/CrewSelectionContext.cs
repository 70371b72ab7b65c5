/*
 * Builds a paged list of character cards for choosing who fills one crew slot of a structure. The
 * constructor puts the current occupant first, marked selected, followed by unlocked characters
 * not already in this structure, ranked by getRankPos. Cards are shown five per page through
 * SelectableCharacters, and each shown card is compared against the current occupant when its page
 * is built. AssignCrewMember and UnassignCrewMember, called from the cards, update the structure
 * model, refresh the map and every upgradeable component, and update the shown cards.
 */
namespace IdleRocket
{
    using System.Collections.Generic;
    using System.Linq;
    using Lean;
    using Melnovia;
    using Slash.Unity.DataBind.Core.Data;

    public class CrewSelectionContext : UpdatedContext
    {
        // Declaration Section -----------------------------------------------------
        // Properties ---------------------------------

        
        private readonly Property<Collection<CharacterContext>> selectableCharactersProperty = new Property<Collection<CharacterContext>>();

        
        private readonly Property<string> pageSelectProperty = new Property<string>();

        
        private readonly Property<bool> pagingDisplayedProperty = new Property<bool>();

        
        private IdleRocketGame game;

        
        private Structure model;

        
        private CharacterManager.Character currentCharacter;

        
        private StructureHUDContext parentContext;

        
        private int crewIndex;

        
        /// <summary>
        /// Every card, in display order, with the current occupant first; pages are slices of this
        /// list.
        /// </summary>
        private List<CharacterContext> allCharacters;

        
        private int page;

        
        private int maxPage;

        
        private const int PAGE_SIZE = 5;


        public CrewSelectionContext(IdleRocketGame game, Structure structureModel, int crewIndex, CharacterManager.Character currentCharacter, StructureHUDContext parentContext)
        {
            this.game = game;

            this.model = structureModel;

            this.crewIndex = crewIndex;
            this.parentContext = parentContext;

            // Deferred LINQ: ordering and filtering run when the foreach below enumerates the
            // query, so parentContext, used by getRankPos, must already be set. The filter drops
            // locked characters, the current occupant and anyone already assigned to this slot's
            // structure.
            var availableCharacters = game.Characters.AllCharacters.OrderByDescending(x =>this.getRankPos(x)).Where(x => x.Unlocked && currentCharacter.Id != x.Id && !x.AssignedStructure.Equals(structureModel.Slot.StructureId));

            this.currentCharacter = currentCharacter;

            this.allCharacters = new List<CharacterContext>();

            // The occupant's card is created selected and first in the list, so it always appears
            // on page 0.
            if (currentCharacter != null && currentCharacter.Definition != null)
            {
                this.allCharacters.Add(new CharacterContext(currentCharacter, this.game, true, this, parentContext));
            }

            //Add all character contexts
            foreach (var selectableCharacter in availableCharacters)
            {
                this.allCharacters.Add(new CharacterContext(selectableCharacter, this.game, false, this, parentContext));
            }

            // Ceiling division: 12 cards give 12 / 5 = 2 plus 1 for the remainder, so 3 pages; 10
            // cards give 2 pages; no cards give 0.
            this.maxPage = this.allCharacters.Count / PAGE_SIZE;
            if (this.allCharacters.Count % PAGE_SIZE != 0)
                this.maxPage++;

            // pageChanged creates SelectableCharacters, which UpdateCharacters then enumerates, so
            // the order matters.
            this.pageChanged();
            this.UpdateCharacters();
        }

        // Properties

        public Collection<CharacterContext> SelectableCharacters
        {
            get { return this.selectableCharactersProperty.Value; }
            set { this.selectableCharactersProperty.Value = value; }
        }
        public string PageSelect
        {
            get { return this.pageSelectProperty.Value; }
            set { this.pageSelectProperty.Value = value; }
        }

        public bool PagingDisplayed
        {
            get { return this.pagingDisplayedProperty.Value; }
            set { this.pagingDisplayedProperty.Value = value; }
        }

        // Methods -------------------------------------

        public override void Update(float elapsed)
        {
        }

        public void NextPage()
        {

            // Wraps around: moving forward from the last page returns to page 0.
            if (this.page < this.maxPage - 1)
            {
                this.page++;
            }
            else
            {
                this.page = 0;
            }
            this.pageChanged();
        }

        public void PreviousPage()
        {
            if (this.page > 0)
            {
                this.page--;
            }
            else
            {
                // Moving back from page 0 wraps to the last page.
                page = this.maxPage - 1;
            }
            this.pageChanged();
        }
        /// <summary>
        /// Fills SelectableCharacters with the current page's cards. The CharacterContext objects
        /// are reused from allCharacters, so their state carries across page changes.
        /// </summary>
        private void pageChanged()
        {
            if (this.SelectableCharacters == null)
            {
                this.SelectableCharacters = new Collection<CharacterContext>();
            }
            else
            {
                this.SelectableCharacters.Clear();
            }

            // Paging controls are shown only when there is more than one page.
            if (this.maxPage <= 1)
            {
                this.PagingDisplayed = false;
            }
            else
            {
                this.PagingDisplayed = true;
            }
            // One-based label, such as "2 / 3" on the second of three pages.
            this.PageSelect = (this.page + 1) + " / " + this.maxPage;
            foreach (var c in GetPage(this.allCharacters, this.page, PAGE_SIZE))
            {
                // Cards are compared against the occupant as it is when the page is built; later
                // assignments do not update the comparison until the page changes.
                c.CompareFlightAttributes(this.currentCharacter, model.GetStructureDefinition().StructureId);
                this.SelectableCharacters.Add(c);
                c.Update(0);
            }
        }
        public void UpdateCharacters()
        {
            foreach (var c in this.SelectableCharacters)
            {
                c.Update(0);
            }
        }

        private List<CharacterContext> GetPage(List<CharacterContext> list, int page, int pageSize)
        {
            return list.Skip(page * pageSize).Take(pageSize).ToList();
        }

        public CharacterManager.Character GetCurrentCharacter()
        {
            return this.currentCharacter;
        }

        /// <summary>
        /// Sort score over relevant attributes: it takes a larger value, adds 0.01 when a value
        /// equals the floor of the score, and subtracts 0.001 for a negative value. For example,
        /// values 5 then 5 give 5 and then 5.01, so a tie on the top value ranks higher. The result
        /// depends on the order the attributes are enumerated.
        /// </summary>
        private double getRankPos(CharacterManager.Character character)
        {
            double temp = 0;

            foreach (var attribute in character.AggregatedFlightAttributes)
            {
                if (this.parentContext.IsFlightAttributeRelevantInStructure(attribute.Key))
                {
                    if (attribute.Value == System.Math.Floor(temp))
                    {
                        temp += 0.01;
                    }
                    else if (attribute.Value > temp)
                    {
                        temp = attribute.Value;
                    }
                    else if (attribute.Value < 0)
                    {
                        temp -= 0.001;
                    }
                }
            }
            return temp;
        }

        public void UnassignCrewMember()
        {
            this.model.UnassignCrew(this.crewIndex, this.currentCharacter.Id);

            // The card is matched by localized display name, and only the first match is changed.
            this.setCrewMemberStateByName(this.currentCharacter.Id, false);
            this.currentCharacter = this.game.Characters.UnassignedCharacter;

            // Runs after the selected flag is cleared so the sort sees the new state.
            this.sortSelectableCharacters();

            this.parentContext.Map.OnUpgrade();

            foreach (var context in this.parentContext.UpgradeableComponents)
            {
                context.UpdateCrewInfluenceInfo();
            }
            UpdateCharacters();
        }

        public void AssignCrewMember(CharacterManager.Character character)
        {
            // The previous occupant is removed from the model first, but only when it has a
            // definition.
            if (this.currentCharacter != null && this.currentCharacter.Definition != null)
            {
                this.model.UnassignCrew(this.crewIndex, this.currentCharacter.Id);
            }

            this.model.AssignCrew(this.crewIndex, character.Id);

            this.currentCharacter = character;

            // The panel is hidden before the map and components are refreshed.
            this.parentContext.HideCrewSelection();

            this.parentContext.Map.OnUpgrade();

            foreach (var context in this.parentContext.UpgradeableComponents)
            {
                context.UpdateCrewInfluenceInfo();
            }
            UpdateCharacters();
        }

        //Make sure the unassigned crew members are on the bottom (for faster re-assignment)
        private void sortSelectableCharacters()
        {
            //Check if there's something to sort
			if(this.SelectableCharacters.Count > 1)
            {

                // OrderBy on a bool puts false before true, so cards with IsSelected true move to
                // the end; OrderBy is stable, so other cards keep their relative order.
                var sorted = this.SelectableCharacters.OrderBy(x => x.IsSelected);
                // Only the visible page is reordered into a new collection; allCharacters is
                // untouched, so the next page change restores the original order.
                this.SelectableCharacters = new Collection<CharacterContext>(sorted);
            }
		}
        
        /// <summary>
        /// Sets the selected state of the first shown card whose display name matches the localized
        /// name.
        /// </summary>
        private void setCrewMemberStateByName(string name, bool state)
        {
            foreach (var character in this.SelectableCharacters)
            {
                if (character.CharacterName.Equals(LeanLocalization.GetTranslationText(name, true)))
                {
                    character.IsSelected = state;
                    break;
                }
            }
        }
    }
}
