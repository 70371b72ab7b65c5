/*
 * Shows one skill in the structure HUD: its icon, title, text, level, a rich-text stats line and
 * whether its tooltip is open. SetLevel rebuilds the stats line from the skill definition for the
 * given level. The constructor calls it once, and callers can call it again when the level
 * changes. OnClick flips the tooltip flag and asks the HUD's game context to toggle the tooltip
 * for this skill.
 */
using Slash.Unity.DataBind.Core.Data;
using UnityEngine;

namespace IdleRocket
{
    public class SkillContext : Melnovia.UpdatedContext
    {
        Property<string> iconProperty = new Property<string>();
        Property<string> titleProperty = new Property<string>();
        Property<string> textProperty = new Property<string>();
        Property<string> skillStatsProperty = new Property<string>();
        Property<Vector3> positionProperty = new Property<Vector3>();
        Property<int> levelProperty = new Property<int>();
        private BoolProperty tooltipDisplayedProperty = new BoolProperty();

        private StructureHUDContext hudContext;
        private SkillDefinition skill;

        private bool updateSkill = true;

        public SkillContext(SkillDefinition skill, StructureHUDContext hudContext, int level)
        {
            Icon = skill.Icon;
            Title = skill.Title;
            Text = skill.Text;
            this.skill = skill;
            this.hudContext = hudContext;

            // Starts empty, so a skill with neither effect table shows no stats.
            SkillStats = string.Empty;

            SetLevel(level);

            TooltipDisplayed = false;
        }

        public string Icon
        {
            get => this.iconProperty.Value;
            set => this.iconProperty.Value = value;
        }

        public string Title
        {
            get => this.titleProperty.Value;
            set => this.titleProperty.Value = value;
        }

        public string Text
        {
            get => this.textProperty.Value;
            set => this.textProperty.Value = value;
        }

        public string SkillStats
        {
            get => this.skillStatsProperty.Value;
            set => this.skillStatsProperty.Value = value;
        }

        public Vector3 Position
        {
            get => this.positionProperty.Value;
            set => this.positionProperty.Value = value;
        }

        public int Level
        {
            get => this.levelProperty.Value;
            set => this.levelProperty.Value = value;
        }

        public bool TooltipDisplayed
        {
            get => this.tooltipDisplayedProperty.Value;
            set => this.tooltipDisplayedProperty.Value = value;
        }

        public void OnClick()
        {
            TooltipDisplayed = !TooltipDisplayed;
            hudContext.GetGameContext().ToggleSkillTooltip(this);
        }

        public void SetLevel(int level)
        {
            Level = level;

            // Each boost entry names another skill, and one stat is written for each flight
            // attribute of that skill, all inside one colored span. Each stat ends with the sprite
            // of the affected resource.
            if (skill.SkillBoostEffect != null)
            {
                SkillStats = "<color=#F5F57D>";
                foreach (var b in skill.SkillBoostEffect)
                {
                    foreach (var effect in Definitions.GetSkillDefinition(b.Key).FlightAttributeEffects)
                        if (b.Value > 0d)
                        {
                            SkillStats += "+" + b.Value * Level + "%" + "<sprite name=\"" + Definitions.GetResourceDefinition(effect.Key).Icon + "\"> ";
                        }
                        else
                        {
                            SkillStats += b.Value + "%" + "<sprite name=\"" + Definitions.GetResourceDefinition(effect.Key).Icon + "\"> ";
                        }
                }

                SkillStats += "</color>";
            }

            // When the skill has its own flight attribute effects, the stats line is reset and
            // rebuilt from them, replacing any text built above.
            if (skill.FlightAttributeEffects != null)
            {
                SkillStats = string.Empty;
                foreach (var b in skill.FlightAttributeEffects)
                {
                    // Positive values scale with Level and get a leading plus: 2 at level 3 gives
                    // "+6%". Other values are shown unscaled.
                    if (b.Value > 0d)
                    {
                        SkillStats += "+" + b.Value * Level + "%" + "<sprite name=\"" + Definitions.GetResourceDefinition(b.Key).Icon + "\"> ";
                    }
                    else
                    {
                        SkillStats += b.Value + "%" + "<sprite name=\"" + Definitions.GetResourceDefinition(b.Key).Icon + "\"> ";
                    }
                }
            }
        }

        /// <summary>
        /// Nothing is refreshed per frame; values change only through SetLevel and OnClick.
        /// </summary>
        public override void Update(float elapsed)
        {
        }
    }
}
