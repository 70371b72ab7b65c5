/*
 * Supplies an income multiplier equal to the owned amount of the "PremiumMultiplier" item, plus
 * one while an income promo is active, and reports through UpdateTo when that value changes.
 * Example: 2 owned with a promo running gives 3.
 */
using Melnovia;

namespace IdleRocket
{
    public class PremiumMultiplierDefinition : AchievementEffectDefinition
    {
        private IdleRocketGame game;

        public PremiumMultiplierDefinition(string title, int effectIndex, int effectCategory,
            IdleRocketGame game) : base(title, effectIndex, effectCategory, null, null)
        {
            // Sets the starting amount so the first UpdateTo reports a change only if the amount
            // changed afterwards.
            UpdateAchievementValue();
            lastEffectAmount = EffectAmount;
            this.game = game;
        }

        /// <summary>
        /// Ignores the value passed in and returns the current amount.
        /// </summary>
        public override double GetAchievementEffectForValue(int newValue)
        {
            return EffectAmount;
        }

        private double lastEffectAmount;

        public void UpdateAchievementValue()
        {
            EffectAmount = MelnoviaMain.Instance.DataManager.GetItemAmount("PremiumMultiplier", 0, 0);
            // Any non-empty promo string counts as an active income promo.
            if (!string.IsNullOrEmpty(MelnoviaMain.Instance.DataManager.GetCurrentPromo("IsIncomePromo")))
            {
                EffectAmount++;
            }
        }

        /// <summary>
        /// Polled with the game time, which it does not use; returns true only when the amount
        /// differs from the last one reported.
        /// </summary>
        public override bool UpdateTo(double absTimeInGame)
        {
            UpdateAchievementValue();
            if (EffectAmount != lastEffectAmount)
            {
                lastEffectAmount = EffectAmount;
                return true;
            }
            return false;
        }
    }
}
