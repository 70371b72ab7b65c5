/*
 * Tracks one integer achievement level, turns it into an effect amount and reports it through the
 * Unity Social API. UpdateTo reads the level from the virtual GetCurrentAchievementValue, sends a
 * rise through submitAchievement and refreshes EffectAmount from GetAchievementEffectForValue. The
 * last submitted level stays in achievementValue, so ReSubmitAchievement can send it again.
 */
namespace Melnovia
{
    public class AchievementEffectDefinition : IEffectDefinition
    {
        public string Title;
        
        private int effectIndex, effectCategory;
        private string[] socialAchievementIds;
        private string socialLeaderboardId;
        /// <summary>
        /// Last level passed to submitAchievement. It starts at -1, so the first UpdateTo always
        /// sees a change, and a resubmit made before that is dropped by the negative check.
        /// </summary>
        private int achievementValue = -1;

        public AchievementEffectDefinition(string title, int effectIndex, int effectCategory, string[] socialAchievementIds = null, string socialLeaderboardId = null)
        {
            this.Title = title;
            this.effectIndex = effectIndex;
            this.effectCategory = effectCategory;
            this.socialAchievementIds = socialAchievementIds ?? NO_ACHIEVEMENTS;
            this.socialLeaderboardId = socialLeaderboardId;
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
            get; protected set;
        }

        protected void submitAchievement(int newValue)
        {
            // Stored before the sign-in check, so a level reached while signed out is kept and can
            // be sent later by ReSubmitAchievement.
            achievementValue = newValue;
            if (UnityEngine.Social.localUser == null || !UnityEngine.Social.localUser.authenticated || newValue < 0)
            {
                UnityEngine.Debug.Log("Ignoring submitAchievement " + Title);
                return;
            }

            // Index newValue-1 must have a non-empty id before anything is sent. Then ids 0 to
            // newValue-1 are reported as complete.
            if (newValue > 0 && socialAchievementIds.Length >= newValue && !string.IsNullOrEmpty(socialAchievementIds[newValue - 1]))
            {
                for (var i = 0; i < newValue; i++)
                {
                    // Each callback needs its own copy of the index, because a C# for-loop
                    // variable is shared by every closure created in the loop.
                    var ii = i;
                    UnityEngine.Debug.LogFormat("Submit achievement {0} {1} {2}", Title, socialAchievementIds[i], i);
                    UnityEngine.Social.ReportProgress(socialAchievementIds[i], 100, success => { 
                        UnityEngine.Debug.LogFormat("Reporting achievement done {0} {1}", socialAchievementIds[ii], success);
                    });
                }
            }

            // The score is sent even when the achievement check above failed, so a level of 0
            // still reaches the leaderboard.
            if (!string.IsNullOrEmpty(socialLeaderboardId))
            {
                UnityEngine.Debug.LogFormat("Submit leaderboard {0} {1} {2}", Title, socialLeaderboardId, newValue);
                UnityEngine.Social.ReportScore(newValue, socialLeaderboardId, success => {
                    UnityEngine.Debug.LogFormat("Reporting leaderboard done {0} {1}", socialLeaderboardId, success);
                });
            }
        }

        public void ReSubmitAchievement()
        {
            submitAchievement(this.achievementValue);
        }


        /// <summary>
        /// Sends only rises but recomputes the effect on any change. With the base defaults, stored
        /// -1 and current 0: submitAchievement(0) stores 0, then effect 1 differs from the initial
        /// EffectAmount 0, so it becomes 1 and the call returns true. After a drop the stored value
        /// stays higher, because only submitAchievement writes it.
        /// </summary>
        public virtual bool UpdateTo(double absTimeInGame)
        {
            var newCount = this.GetCurrentAchievementValue();
            if (achievementValue != newCount)
            {
                if (newCount > achievementValue)
                {
                    submitAchievement(newCount);
                }

                var newEffectAmount = GetAchievementEffectForValue(newCount);
                if (EffectAmount != newEffectAmount)
                {
                    this.EffectAmount = newEffectAmount;
                    return true;
                }
            }
            return false;
        }

        

        /// <summary>
        /// By default there is one level, never reached, and an effect of 1, which adds nothing in
        /// BonusManagerBase's sums.
        /// </summary>
        public virtual int GetCurrentAchievementValue()
        {
            return 0;
        }

        public virtual int GetMaxAchievementValue()
        {
            return 1;

        }

        public virtual double GetAchievementEffectForValue(int newValue)
        {
            return 1;
        }

        private static string[] NO_ACHIEVEMENTS = new string[0];
    }
}
