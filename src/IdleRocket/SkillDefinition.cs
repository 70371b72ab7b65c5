/*
 * Plain data for one skill: display text plus attribute-keyed flight and boost effect values.
 */
using System.Collections.Generic;

namespace IdleRocket
{
    public class SkillDefinition
    {
        public string Icon;
        public string Title;
        public string Text;

        /// <summary>
        /// Summed per character by CharacterManager; negative values are not scaled by level.
        /// </summary>
        public Dictionary<string, double> FlightAttributeEffects;

        public Dictionary<string, double> SkillBoostEffect;

    }
}
