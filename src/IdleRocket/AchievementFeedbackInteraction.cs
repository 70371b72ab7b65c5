/*
 * Hides an achievement popup by moving it far off screen instead of deactivating it; opening
 * achievements first hides it, then hands over to GameContext.
 */
using Melnovia;
using Slash.Unity.DataBind.Foundation.Setters;
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket
{
    public class AchievementFeedbackInteraction : MonoBehaviour
    {
        public IdleRocketGameContext GameContext;

        public void Close()
        {
            transform.position = new Vector3(10000,10000,0);
        }

        public void OpenAchievements()
        {
            Close();
            GameContext.OpenAchievements();
        }
    }
}
