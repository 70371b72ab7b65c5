/*
 * Drives a full game through TestGame and checks the achievement overview's contexts. Each test
 * starts a game, changes state by raising the save's resources or tapping bound commands by their
 * path, runs frames, and then reads the contexts' levels, icons and texts. Money achievements are
 * tied to the root's and the bonus manager's money multiplier, and crew achievements are tied to
 * premium rewards. One test builds a tier achievement and its context directly, with no structure
 * behind it.
 */
using Xunit;

namespace IdleRocket.Tests
{
    public class AchievementTests
    {
        /// <summary>
        /// Writes straight into the save's Money and then runs 0.2 s of frames. The achievement
        /// contexts only see the new maximum after that run, so every assertion that follows a call
        /// to this helper depends on the frames.
        /// </summary>
        private static void AddMoney(double amount)
        {
            TestGame.Game.SaveData.Resources["Money"] += amount;
            TestGame.Run(0.2f);
        }

        [Fact]
        public void NewLevelShowsFeedbackAndRaisesMultiplier()
        {
            TestGame.Start();
            TestGame.Tap("OpenAchievements");
            Assert.True(TestGame.Root.AchievementOverviewDisplayed);
            // The reference is kept, and later assertions read the same object, so the context is
            // updated in place rather than replaced.
            var maxMoney = TestGame.Root.AchievementOverview.ResourceAchievements[0];
            Assert.Equal("MaxMoney", maxMoney.Name);
            Assert.Equal(0, maxMoney.AchievementLevel);
            Assert.Equal(1.0, TestGame.Root.MoneyIncomeAchievementsMultiplier);

            // 1000 money is enough for MaxMoney level 1, which raises the multiplier from 1.0 to
            // 1.1.
            AddMoney(1000);

            Assert.Equal(1, maxMoney.AchievementLevel);
            Assert.Equal("Achievement-MaxMoney1", maxMoney.Icon);
            // The feedback entry wraps the very context that changed, not a copy.
            Assert.Same(maxMoney, TestGame.Root.AchievementOverview.ChangedAchievement.Achievement);
            Assert.Equal(1.1, TestGame.Root.MoneyIncomeAchievementsMultiplier, 6);
            // The root's multiplier and the bonus manager's GlobalMoney multiplier must agree, so
            // the achievement reward reaches income.
            Assert.Equal(1.1, TestGame.Game.BonusManager.GetMultiplier((int)BonusEffect.GlobalMoney), 6);
        }

        [Fact]
        public void FinalLevelFeedbackShowsTheStepJustReached()
        {
            TestGame.Start();
            var maxMoney = TestGame.Root.AchievementOverview.ResourceAchievements[0];
            // 100000 money passes two goals, giving level 2, and the goal and result texts are
            // saved before the final step.
            AddMoney(100000);
            Assert.Equal(2, maxMoney.AchievementLevel);
            string lastGoal = maxMoney.NextLevel;
            string lastResult = maxMoney.Result;

            // 10,000,000 money reaches level 3, the last level, so NextLevel becomes empty. The
            // Old texts keep the step just reached so the feedback can still show it.
            AddMoney(10000000);

            Assert.Equal(3, maxMoney.AchievementLevel);
            Assert.Equal(string.Empty, maxMoney.NextLevel);
            Assert.Equal(lastGoal, maxMoney.OldNextLevel);
            Assert.Equal(lastResult, maxMoney.OldResult);
        }

        [Fact]
        public void TierAchievementWithoutItsStructureShowsAsFinished()
        {
            TestGame.Start();
            // No structure matches, and the first goal (average tier 0) is reached at once.
            var tiers = new ComponentTierEffectDefinition(null, "StationTiers", 0, new[] { 0, 3 }, new[] { 1.1, 1.2 }, null, "");
            // The value is updated before the context is built, because the context reads the
            // level already reached. Goal 0 is met at once, and the result is shown as finished
            // even though a second goal of 3 is defined.
            tiers.UpdateAchievementValue();

            var entry = new AchievementContext(TestGame.Root, tiers, BonusEffectCategory.Achievement);

            Assert.Equal(1, entry.AchievementLevel);
            Assert.Equal(string.Empty, entry.NextLevel);
            Assert.Equal("Achievement-StationTiers1", entry.Icon);
        }

        [Fact]
        public void CrewAchievementsPayTheirRewardOnce()
        {
            TestGame.Start();
            CrewTests.OpenTutorialPod();

            // One character owned: CrewAmount level 1 pays CrewAmountReward1 (10 premium).
            Assert.Equal(1, TestGame.Root.AchievementOverview.CrewAmountAchievements[0].AchievementLevel);
            Assert.Equal(210, TestGame.Data.GetItemAmount("Premium"));

            TestGame.Tap("ToggleCharacterOverview");
            TestGame.Run(0.1f);
            TestGame.Tap("CharacterOverview.UnlockedCharacters.0.OnLevelUp");
            TestGame.Run(0.2f);

            // A level 2 character: CharacterLevel level 1 pays CharacterLevelReward1 (10 premium).
            Assert.Equal(1, TestGame.Root.AchievementOverview.MaxLevelCharacterAchievements[0].AchievementLevel);
            // Levelling up does not add a character, so CrewAmount stays at 1 and pays nothing
            // again. Premium rises only by the CharacterLevel reward, from 210 to 220.
            Assert.Equal(1, TestGame.Root.AchievementOverview.CrewAmountAchievements[0].AchievementLevel);
            Assert.Equal(220, TestGame.Data.GetItemAmount("Premium"));
        }

        [Fact]
        public void OverviewFollowsAchievementsAfterNewStructure()
        {
            TestGame.Start();
            AddMoney(1e9);
            // Picks the first empty slot, that is a SlotContext that is not a StructureContext, so
            // a third structure can be bought there.
            var slot = (SlotContext)System.Linq.Enumerable.First(TestGame.Root.AllSlots, s => s is SlotContext && !(s is StructureContext));
            slot.BuyStructure();
            TestGame.Run(0.2f);
            Assert.Equal(3, TestGame.Game.Structures.Count);

            CrewTests.OpenTutorialPod();

            Assert.Equal(1, TestGame.Root.AchievementOverview.CrewAmountAchievements[0].AchievementLevel);
            // The 1e9 money added earlier passes all three MaxMoney goals, and the crew
            // achievement still works after the new structure.
            Assert.Equal(3, TestGame.Root.AchievementOverview.ResourceAchievements[0].AchievementLevel);
        }

        [Fact]
        public void SocialAchievementsAndLeaderboardsFindNobodySignedIn()
        {
            TestGame.Start();
            var provider = TestGame.Root.AchievementOverview.AuthProviderAchievements[0];
            // Both social buttons are tapped with nobody signed in, and money achievements must
            // still advance afterwards.
            TestGame.Tap("AchievementOverview.AuthProviderAchievements.0.OpenSocialAchievements");
            TestGame.Tap("AchievementOverview.AuthProviderAchievements.0.OpenSocialLeaderboards");
            AddMoney(1000);

            Assert.False(provider.SignedIn);
            Assert.False(UnityEngine.Social.localUser.authenticated);
            Assert.Equal(1, TestGame.Root.AchievementOverview.ResourceAchievements[0].AchievementLevel);
        }
    }
}
