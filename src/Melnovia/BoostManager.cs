/*
 * Combines effect definitions into one cached multiplier per effect index. Definitions are filed
 * by effect index and category. Inside a category their bonuses (amount minus 1) are added, and
 * the category totals are multiplied. UpdateTo asks every registered definition to refresh. Only
 * an index whose definition reports a change is recomputed into multiplierValues, which
 * GetMultiplier(int) returns. BoostEffectDefinition turns a timed item amount into a fixed
 * strength while that amount is above zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Melnovia
{
    public class BonusManagerBase
    {
        /// <summary>
        /// Effect index, then category, then definitions. Every pair from 0 up to maxEffects-1 and
        /// maxCategories-1 is created up front, so lookups inside that range never miss.
        /// </summary>
        Dictionary<int, Dictionary<int, List<IEffectDefinition>>> multipliers =
            new Dictionary<int, Dictionary<int, List<IEffectDefinition>>>();

        int maxEffects, maxCategories;

        /// <summary>
        /// Cached product for each effect index, written only by recalculateModifier.
        /// </summary>
        double[] multiplierValues;

        List<IEffectDefinition> allEffects = new List<IEffectDefinition>();

        List<BoostEffectDefinition> allBoostEffects = new List<BoostEffectDefinition>();

        public BonusManagerBase(int maxEffects, int maxCategories)
        {
            this.maxEffects = maxEffects;
            this.maxCategories = maxCategories;
            this.multiplierValues = new double[maxEffects];
            this.initEffects();
        }

        private void initEffects()
        {
            for(int i = 0; i < this.maxEffects; i++)
            {
                var categoryDictionary = new Dictionary<int, List<IEffectDefinition>>();
                this.multipliers.Add(i, categoryDictionary);
                for(int j = 0; j < this.maxCategories; j++)
                {
                    var categoryMultiplierList = new List<IEffectDefinition>();
                    categoryDictionary.Add(j, categoryMultiplierList);
                }
                // populateModifierValues runs from the base constructor, so a derived override
                // sees its own field initializers but not the body of its own constructor.
                this.populateModifierValues(i);
                this.recalculateModifier(i);
            }
        }
        
        /// <summary>
        /// Adds within a category and multiplies across categories. Example: category 0 holds 2.0
        /// and 1.5, giving 1 + 1 + 0.5 = 2.5. Category 1 holds 3.0, giving 3. The result is 2.5 × 3
        /// = 7.5. An empty category contributes 1.
        /// </summary>
        private void recalculateModifier(int effectIndex)
        {
            // A negative index leaves every cached value untouched. This lets a definition added
            // only through AddScoreWithoutEffect carry such an index through UpdateTo.
            if (effectIndex < 0)
            {
                return;
            }

            double newMultiplierValue = 1.0;
            var multipliers = this.GetMultipliersForEffect(effectIndex);
            foreach (var cat in multipliers)
            {
                double xAmount = 1.0;
                var modifiersInCategory = cat.Value;

                for (var i = 0; i < modifiersInCategory.Count; i++)
                {
                    xAmount += modifiersInCategory[i].EffectAmount - 1.0;
                }

                newMultiplierValue *= xAmount;
            }

            this.multiplierValues[effectIndex] = newMultiplierValue;
        }

        public double GetMultiplier(int effectIndex)
        {
            return this.multiplierValues[effectIndex];
        }

        /// <summary>
        /// Computed on each call, not cached. It gives 1 plus the summed bonuses of a single
        /// category. Example: 2.0 and 1.5 give 2.5.
        /// </summary>
        public double GetMultiplier(int effectIndex, int effectCategory)
        {
            double newMultiplierValue = 1.0;
            var multipliers = this.GetMultipliersForEffect(effectIndex);
            var xAmount = 0.0;
            
            var modifiersInCategory = multipliers[effectCategory];

            for (var i = 0; i < modifiersInCategory.Count; i++)
            {
                xAmount += modifiersInCategory[i].EffectAmount - 1.0;
            }

            newMultiplierValue = 1.0 + xAmount;

            return newMultiplierValue;
        }

        public Dictionary<int, List<IEffectDefinition>> GetMultipliersForEffect(int effectIndex)
        {
            return this.multipliers[effectIndex];
        }

        /// <summary>
        /// Recomputes only the index named by a changed definition's EffectIndex. AddEffect does no
        /// recalculation, so a new definition's amount is counted once its UpdateTo first reports a
        /// change.
        /// </summary>
        public void UpdateTo(double absTimeInGame)
        {
            for (int i = 0; i < allEffects.Count; i++)
            {
                var changed = allEffects[i].UpdateTo(absTimeInGame);
                if (changed)
                {
                    this.recalculateModifier(allEffects[i].EffectIndex);
                }
            }
        }

        protected virtual void populateModifierValues(int effectIndex)
        {
            
        }

        public void AddScoreWithoutEffect(IEffectDefinition def)
        {
            // Definitions added here are updated each tick but sit in no category, so they never
            // change a multiplier.
            this.allEffects.Add(def);
        }

        public void AddEffect(int effectIndex, IEffectDefinition def)
        {
            AddScoreWithoutEffect(def);
            // The list is chosen by the effectIndex argument and the definition's own
            // EffectCategory.
            var effectDef = this.multipliers[effectIndex];
            effectDef[def.EffectCategory].Add(def);
        }

        public void AddBoostEffect(int effectIndex, BoostEffectDefinition def)
        {
            AddEffect(effectIndex, def);
            this.allBoostEffects.Add(def);
        }

        /// <summary>
        /// Each inactive boost reports float.MaxValue, so the result is the soonest active end,
        /// capped at maxTime. LINQ Min throws on an empty sequence, so at least one boost must have
        /// been added.
        /// </summary>
        public float TimeToNextBoostEnd(double absTimeInGame, float maxTime)
        {
            return Math.Min(this.allBoostEffects.Min(e => e.GetTimeRemaining(absTimeInGame)), maxTime);
        }

        public void ReSubmitAchievement()
        {
            for (int i = 0; i < allEffects.Count; i++)
            {
                var achievementEffect = allEffects[i] as AchievementEffectDefinition;
                if (achievementEffect != null)
                {
                    achievementEffect.ReSubmitAchievement();
                }
            }
        }
    }

    /// <summary>
    /// Makes a purchasable timed item act as a bonus. While the item's remaining amount is above
    /// zero the effect is boostStrength, otherwise 1, which adds nothing in its category. Example:
    /// strength 3 adds +2.
    /// </summary>
    public class BoostEffectDefinition : IEffectDefinition
    {
        private string transactionId;
        
        private int effectIndex, effectCategory, boostStrength;

        public BoostEffectDefinition(int effectIndex, int effectCategory, string transactionId, int boostStrength)
        {
            this.effectIndex = effectIndex;
            this.effectCategory = effectCategory;
            this.transactionId = transactionId;
            this.boostStrength = boostStrength;
        }

        public int EffectIndex
        {
            get
            {
                return effectIndex;
            }
        }

        public int EffectCategory
        {
            get
            {
                return effectCategory;
            }
        }

        public double EffectAmount
        {
            // Starts at 0, so the first UpdateTo always changes it to 1 or boostStrength and
            // returns true.
            get; private set;
        }

        public float GetTimeRemaining(double absTimeInGame)
        {
            var focusLeft = MelnoviaMain.Instance.DataManager.GetItemAmount(transactionId, 0d, absTimeInGame);
            return focusLeft > 0 ? focusLeft : float.MaxValue;
        }

        public bool UpdateTo(double absTimeInGame)
        {
            var focusLeft = MelnoviaMain.Instance.DataManager.GetItemAmount(transactionId, 0d, absTimeInGame);
            var newEffectAmount = focusLeft > 0 ? boostStrength : 1;
            if (EffectAmount != newEffectAmount)
            {
                EffectAmount = newEffectAmount;
                return true;
            }
            return false;
        }
    }
}
