/*
 * Crew tests drive the game through TestGame. They grant items with Data.ExecuteTransaction, press
 * UI commands by their dotted paths with Tap, and advance time with Run. Then they check both the
 * inventory amounts and the view models under TestGame.Root. Most tests begin with
 * OpenTutorialPod, so they share one known starting point: Human02, shown as Maya, is unlocked and
 * the XP pool holds 30. Each test calls TestGame.Start first, so no state carries over from one
 * test to the next.
 */
using Xunit;

namespace IdleRocket.Tests
{
    public class CrewTests
    {
        /// <summary>
        /// Current inventory amount of an item id, read straight from the game data rather than
        /// from any view.
        /// </summary>
        private static int Item(string id)
        {
            return TestGame.Data.GetItemAmount(id);
        }

        /// <summary>
        /// Grants one tutorial pod (its roll is fixed: Human02 with 10 XP, and 30 XP) and opens it
        /// from the inventory as the player does.
        /// </summary>
        internal static void OpenTutorialPod()
        {
            TestGame.Data.ExecuteTransaction("LootTokenTutorial", true, false);
            TestGame.Tap("ToggleInventory");
            TestGame.Run(0.1f);
            // Path 0 is the first pod in the list, which after the grant above is the tutorial
            // pod.
            TestGame.Tap("ItemShop.AllPodsOpen.0.OpenContainer");
            // The short run gives the opening a frame to roll and fill Root.Unlocks before any
            // assertion.
            TestGame.Run(0.1f);
        }

        [Fact]
        public void OpenPodRollsRewardsIntoInventoryAndShowsThem()
        {
            TestGame.Start();
            OpenTutorialPod();

            // Opening uses up the pod itself.
            Assert.Equal(0, Item("LootTokenTutorial"));
            Assert.Equal(30, Item("XP"));
            // The inventory keeps 9 of the 10 Human02 that the unlock card (unlocks[0].Amount)
            // reports as rolled.
            Assert.Equal(9, Item("Human02"));
            Assert.True(TestGame.Root.CharacterUnlocked);
            var unlocks = TestGame.Root.Unlocks.Unlocks;
            // One card per roll result in roll order: the character first, then the 30 XP.
            Assert.Equal(2, unlocks.Count);
            Assert.True(unlocks[0].NewUnlock);
            Assert.Equal("Maya", unlocks[0].Name);
            Assert.Equal("Rare", unlocks[0].Rarity);
            Assert.Equal(10, unlocks[0].Amount);
            Assert.Equal(30, unlocks[1].Amount);
            Assert.Contains(TestGame.Root.CharacterOverview.UnlockedCharacters, c => c.CharacterName == "Maya");
        }

        [Fact]
        public void OpenPodWithoutPodGrantsNothing()
        {
            TestGame.Start();
            TestGame.Tap("ItemShop.AllPodsOpen.0.OpenContainer");
            TestGame.Run(0.1f);

            // With nothing to open no roll happens, so the unlock view is never created and stays
            // null.
            Assert.Null(TestGame.Root.Unlocks);
            Assert.False(TestGame.Root.CharacterUnlocked);
            Assert.Equal(0, Item("XP"));
            Assert.DoesNotContain(TestGame.Game.Characters.AllCharacters, c => c.Unlocked);
        }

        [Fact]
        public void AssignCrewChangesAttributesAndRemovesAgain()
        {
            TestGame.Start();
            OpenTutorialPod();
            // Slider of the first upgradeable component; its Max is the attribute the crew member
            // changes.
            var fuel = TestGame.Root.RocketHUD.UpgradeableComponents[0].SliderContext;
            double before = fuel.Max;

            TestGame.Tap("RocketHUD.AssignedCrew.0.OnCrewSelection");
            Assert.True(TestGame.Root.RocketHUD.CrewSelectionDisplayed);
            TestGame.Tap("RocketHUD.CrewSelection.SelectableCharacters.0.OnClick");
            TestGame.Run(0.2f);

            Assert.False(TestGame.Root.RocketHUD.CrewSelectionDisplayed);
            Assert.Equal("Human02", TestGame.Game.SaveData.Slots[0].AssignedCrew[0]);
            Assert.Equal(10, TestGame.Root.RocketHUD.UpgradeableComponents[0].CrewEffect);
            // A CrewEffect of 10 scales Max by 1.1, so a Max of 200 becomes 220; the comparison
            // allows 6 decimal places of floating error.
            Assert.Equal(before * 1.1, fuel.Max, 6);

            // Picking the character already in slot 0 again unassigns it, and the slot stores the
            // string "None".
            TestGame.Tap("RocketHUD.AssignedCrew.0.OnCrewSelection");
            TestGame.Tap("RocketHUD.CrewSelection.SelectableCharacters.0.OnClick");
            TestGame.Run(0.2f);

            Assert.Equal("None", TestGame.Game.SaveData.Slots[0].AssignedCrew[0]);
            Assert.Equal(0, TestGame.Root.RocketHUD.UpgradeableComponents[0].CrewEffect);
            Assert.Equal(before, fuel.Max, 6);
        }

        [Fact]
        public void LockedCrewSlotShowsPopupInsteadOfSelection()
        {
            TestGame.Start();
            OpenTutorialPod();
            // Slot 1 is still locked for a new player, so a generic popup opens in place of the
            // crew list.
            TestGame.Tap("RocketHUD.AssignedCrew.1.OnCrewSelection");

            Assert.False(TestGame.Root.RocketHUD.CrewSelectionDisplayed);
            Assert.True(TestGame.Root.GenericPopupDisplayed);
        }

        [Fact]
        public void SwappingToCharacterOfSameLevelShowsItsSkills()
        {
            TestGame.Start();
            OpenTutorialPod();
            // Buys Human03 to level 1 with 10 of the pod's XP (Human03 has two skills, Human02 one).
            TestGame.Data.ExecuteTransaction("Human03", true, false, 10);
            // Refreshes Human03 after the purchase, so the crew list below offers Leo at level 1
            // beside Maya.
            TestGame.Game.Characters.UpdateCharacter("Human03");

            TestGame.Tap("RocketHUD.AssignedCrew.0.OnCrewSelection");
            var list = TestGame.Root.RocketHUD.CrewSelection.SelectableCharacters;
            // Chooses by character name rather than by a tapped index path.
            System.Linq.Enumerable.First(list, c => c.CharacterName == "Leo").OnClick();
            TestGame.Run(0.2f);
            Assert.Equal(2, TestGame.Root.RocketHUD.AssignedCrew[0].Skills.Count);

            TestGame.Tap("RocketHUD.AssignedCrew.0.OnCrewSelection");
            list = TestGame.Root.RocketHUD.CrewSelection.SelectableCharacters;
            System.Linq.Enumerable.First(list, c => c.CharacterName == "Maya").OnClick();
            TestGame.Run(0.2f);

            Assert.Equal("Maya", TestGame.Root.RocketHUD.AssignedCrew[0].CharacterName);
            // The skill list is rebuilt for the new character: Maya's one skill replaces Leo's
            // two, although both are level 1.
            Assert.Single(TestGame.Root.RocketHUD.AssignedCrew[0].Skills);
        }

        [Fact]
        public void LevelUpSpendsXpAndRaisesLevelUntilXpRunsShort()
        {
            TestGame.Start();
            OpenTutorialPod();
            // Opens the character overview, whose list is then used for the level-up taps.
            TestGame.Tap("ToggleCharacterOverview");
            TestGame.Run(0.1f);

            // Level 1 with 9 of 30 XP: the missing 21 come from the 30 in the pool.
            TestGame.Tap("CharacterOverview.UnlockedCharacters.0.OnLevelUp");
            // Trace: Human02 goes from 9 to 30 and the XP pool from 30 to 9.
            Assert.Contains(TestGame.Game.Characters.AllCharacters, c => c.Id == "Human02" && c.Level == 2);
            Assert.Equal(2, TestGame.Root.CharacterOverview.UnlockedCharacters[0].Level);
            Assert.Equal(9, Item("XP"));

            // Level 3 needs 70 more, the pool holds 9: refused, nothing spent.
            TestGame.Tap("CharacterOverview.UnlockedCharacters.0.OnLevelUp");
            Assert.Equal(2, TestGame.Root.CharacterOverview.UnlockedCharacters[0].Level);
            Assert.Equal(9, Item("XP"));
            // The refused level-up leaves Human02 at the 30 it reached on level 2.
            Assert.Equal(30, Item("Human02"));
        }
    }
}
