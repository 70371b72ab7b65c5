/*
 * Turns a prestige score into a multiplier of 1 + score / 25000, so 50000 gives 3. EffectAmount
 * follows the saved maximum prestige score and only changes in UpdateTo, while
 * currentPrestigeScore follows the game's current score and feeds GetAchievementEffectForValue, so
 * the two can differ.
 */
using Melnovia;

namespace IdleRocket
{
    public class PrestigeEffectDefinition : AchievementEffectDefinition
    {
        private IdleRocketGame game;

        public PrestigeEffectDefinition(string title, int effectIndex, int effectCategory,
            IdleRocketGame game) : base(title, effectIndex, effectCategory, null, null)
        {
            // Uses the game argument directly because the field is set only after this.
            lastPrestigeScore = game.SaveData.MaxPrestigeScore;
            EffectAmount = GetValueForScore(lastPrestigeScore);
            this.game = game;
        }

        private double currentPrestigeScore { get; set; }
        private double lastPrestigeScore { get; set; }

        public double GetCurrentAchievementValue1()
        {
            return currentPrestigeScore;
        }

        /// <summary>
        /// Ignores the value passed in and uses the current, not the saved maximum, score.
        /// </summary>
        public override double GetAchievementEffectForValue(int newValue)
        {
            return GetValueForScore(currentPrestigeScore);
        }

        public double GetValueForScore(double prestigeScore)
        {
            return 1 + (prestigeScore / 25000);
        }

        public void UpdateAchievementValue()
        {
            currentPrestigeScore = game.PrestigeScore;
        }

        /// <summary>
        /// Returns true only when the saved maximum has changed since the last check, after
        /// recomputing EffectAmount from it.
        /// </summary>
        public override bool UpdateTo(double absTimeInGame)
        {
            if (lastPrestigeScore != game.SaveData.MaxPrestigeScore)
            {
                lastPrestigeScore = game.SaveData.MaxPrestigeScore;
                EffectAmount = GetValueForScore(lastPrestigeScore);
                return true;
            }
            return false;
        }
    }
}
