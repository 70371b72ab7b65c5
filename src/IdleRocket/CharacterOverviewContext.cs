/*
 * Backs the character overview screen. It keeps one context list for every model character and one
 * for unlocked characters. FillCharacters refreshes them in place, and it is called from the
 * constructor and after a container opens. The Toggle methods switch among the crew, collection
 * and box opening views. Update copies the XP amount, the list counts and the cloud save flag.
 */
namespace IdleRocket {
	using Melnovia;
	using Slash.Unity.DataBind.Core.Data;
	using System.Linq;
	using UnityEngine;
	using UnityEngine.UI;
	using Lean;
	using System;

	public class CharacterOverviewContext : UpdatedContext {

		private readonly DoubleProperty experienceProperty = new DoubleProperty();
		public double Experience { get { return experienceProperty.Value; } set { experienceProperty.Value = value; } }
		private readonly Property<ResourceContext> experienceContextProperty = new Property<ResourceContext>();
		public ResourceContext ExperienceContext { get { return this.experienceContextProperty.Value; } set { this.experienceContextProperty.Value = value; } }
		private readonly Property<Collection<CharacterContext>> unlockedCharactersProperty = new Property<Collection<CharacterContext>>();
		public Collection<CharacterContext> UnlockedCharacters { get { return this.unlockedCharactersProperty.Value; } set { this.unlockedCharactersProperty.Value = value; } }
		private readonly Property<Collection<CharacterContext>> allCharactersProperty = new Property<Collection<CharacterContext>>();
		public Collection<CharacterContext> AllCharacters { get { return this.allCharactersProperty.Value; } set { this.allCharactersProperty.Value = value; } }
		private readonly Property<int> characterCountProperty = new Property<int>();
		public int CharacterCount { get { return characterCountProperty.Value; } set { characterCountProperty.Value = value; } }
		private readonly Property<int> unlockedCharacterCountProperty = new Property<int>();
		public int UnlockedCharacterCount { get { return unlockedCharacterCountProperty.Value; } set { unlockedCharacterCountProperty.Value = value; } }
		private readonly BoolProperty showCrewProperty = new BoolProperty();
		public bool ShowCrew { get { return showCrewProperty.Value; } set { showCrewProperty.Value = value; } }
		private readonly BoolProperty showCollectionProperty = new BoolProperty();
		public bool ShowCollection { get { return showCollectionProperty.Value; } set { showCollectionProperty.Value = value; } }
		private readonly BoolProperty showBoxOpeningProperty = new BoolProperty();
		public bool ShowBoxOpening { get { return showBoxOpeningProperty.Value; } set { showBoxOpeningProperty.Value = value; } }
		private readonly BoolProperty iapDisplayedProperty = new BoolProperty();
		public bool IapDisplayed { get { return iapDisplayedProperty.Value; } set { iapDisplayedProperty.Value = value; } }

		private IdleRocketGameContext parentContext;

		public CharacterOverviewContext(IdleRocketGameContext parentContext) {
			this.parentContext = parentContext;
			this.ExperienceContext = new ResourceContext("UI-ResourceExperience", "Experience", MelnoviaMain.Instance.DataManager.GetItemAmount("XP", 0, 0));
			this.FillCharacters();
		}

		public void FillCharacters() {
			// Both lists are created together on the first call, so checking one of them is
			// enough.
			if (this.UnlockedCharacters == null) {
				this.UnlockedCharacters = new Collection<CharacterContext>();
				this.AllCharacters = new Collection<CharacterContext>();
			}
			int count = 0;
			// AllCharacters is indexed like the model array. Missing slots are appended and
			// existing ones updated, and no entry is ever removed.
			for (int j = 0; j < this.parentContext.Model.Characters.AllCharacters.Length; ++j) {
				if (this.AllCharacters.ElementAtOrDefault(j) == null)
					this.AllCharacters.Add(new CharacterContext(this.parentContext.Model.Characters.AllCharacters[j], this.parentContext.Model, false,
															this.parentContext.RocketHUD.CrewSelection, this.parentContext.RocketHUD));
				else
					this.AllCharacters[j].Update(0);

				if (this.parentContext.Model.Characters.AllCharacters[j].Unlocked) {
					// count walks the unlocked list. Existing slots are reassigned in order and
					// new ones appended. For example, 2 slots and 3 unlocked characters give two
					// reassignments and one add. Extra slots beyond count are kept.
					if (count >= this.UnlockedCharacters.Count)
						this.UnlockedCharacters.Add(new CharacterContext(this.parentContext.Model.Characters.AllCharacters[j], this.parentContext.Model, false,
																			this.parentContext.RocketHUD.CrewSelection, this.parentContext.RocketHUD));
					else
						this.UnlockedCharacters[count].ReassignCharacter(this.parentContext.Model.Characters.AllCharacters[j]);
					count++;
				}
			}
            // Replaces the collection with a copy sorted by descending Rarity. On the next call,
            // the positional reassignment overwrites slots in this sorted order.
            UnlockedCharacters = new Collection<CharacterContext>(UnlockedCharacters.OrderByDescending(x => x.Rarity));
		}

		/// <summary>
		/// Assumes both lists exist, which the constructor's FillCharacters call guarantees.
		/// </summary>
		public override void Update(float elapsed) {
			this.Experience = MelnoviaMain.Instance.DataManager.GetItemAmount("XP", 0, 0);
			this.ExperienceContext.Amount = Experience;
			this.UnlockedCharacterCount = this.UnlockedCharacters.Count;
			this.CharacterCount = this.AllCharacters.Count;
			this.IapDisplayed = MelnoviaMain.Instance.DataManager.UseCloudSave;
		}

		public void ToggleCrew() {
			this.ShowCrew = true;
			// The three view flags are exclusive. Each Toggle method sets one flag and clears the
			// other two.
			this.ShowBoxOpening = this.ShowCollection = false;
		}

		public void UpdateCharacters() {
			for (int i = 0; i < this.UnlockedCharacters.Count; ++i) {
				this.UnlockedCharacters[i].Update(0);
			}
			for(int i = 0; i < this.AllCharacters.Count; ++i) {
				this.AllCharacters[i].Update(0);
			}
		}
		
		public void ToggleCollection() {
			this.ShowCollection = true;
			this.ShowBoxOpening = this.ShowCrew = false;
		}

		/// <summary>
		/// Closes the overview, then goes to the inventory if LootToken1 or LootTokenTutorial pods
		/// are held, or to the pod shop if not.
		/// </summary>
		public void ToggleBoxOpening() {
			// Closes the overview first, then opens the inventory if any LootToken1 or
			// LootTokenTutorial is held, or the Pods shop if not.
			this.parentContext.ToggleCharacterOverview();
			if(MelnoviaMain.Instance.DataManager.GetItemAmount("LootToken1", 0, 0) + MelnoviaMain.Instance.DataManager.GetItemAmount("LootTokenTutorial", 0, 0) > 0) {
				this.parentContext.ToggleInventory();
			} else {
				this.parentContext.ToggleItemShop("Pods");
			}
		}
		
		public void ToggleCharacterOverview() {
			// Hides the parent overview, refreshes every character context, and resets the view to
			// the crew tab.
			this.parentContext.ShowOverview = false;
			this.UpdateCharacters();
			this.ToggleCrew();
		}

		public void OpenXPIapShop() {
			// Opens the XP purchase shop with a price of 0.
			this.parentContext.ToggleIapShopContext("XP", 0);
		}
	}
}
