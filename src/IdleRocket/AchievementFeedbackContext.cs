/*
 * Wraps one AchievementContext whose level just changed, together with the game context, so a
 * feedback view can bind to it and its Old values. AchievementOverviewContext creates one for each
 * change it detects.
 */
using Melnovia;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket
{
    public class AchievementFeedbackContext : UpdatedContext
    {

        public AchievementFeedbackContext(AchievementContext achievement, IdleRocketGameContext gameContext)
        {
            this.gameContext = gameContext;
            Achievement = achievement;
        }
        IdleRocketGameContext gameContext;

        readonly Property<AchievementContext> achievementProperty = new Property<AchievementContext>();
        public AchievementContext Achievement
        {
            get { return achievementProperty.Value; }
            set { achievementProperty.Value = value; }
        }

        public IdleRocketGameContext GetParentContext()
        {
            return gameContext;
        }

        /// <summary>
        /// Nothing changes after construction, so there is nothing to refresh.
        /// </summary>
        public override void Update(float elapsed)
        {
        }
    }

}
