/*
 * Base component for each social sign-in. Subclasses supply the icon names, a PlayerPrefs key and
 * the sign-in state. They report their results through the MobileAuthProvider given to
 * SetIdentityProvider, so that call has to come before any sign-in can report back.
 */
using UnityEngine;

namespace Melnovia
{
    /// <summary>
    /// One social sign-in. It reports a finished sign-in to MobileAuthProvider.OnSignedInDone, with
    /// null when it failed.
    /// </summary>
    public abstract class SocialAuthProvider : MonoBehaviour
    {
        /// <summary>
        /// Null until SetIdentityProvider runs. PlayGamesAuthProvider dereferences it in SignIn.
        /// </summary>
        protected MobileAuthProvider identityProvider;

        public abstract string Username { get; }
        public abstract bool IsSignedIn { get; }
        public abstract bool SyncInProgress { get; }
        public abstract string PlayerPrefsKey { get; }
        public abstract string SignInIcon { get; }
        public abstract string AchievementIcon { get; }
        public abstract string LeaderboardIcon { get; }

        public void SetIdentityProvider(MobileAuthProvider provider)
        {
            this.identityProvider = provider;
        }

        public abstract void SignIn();
        public abstract void SignOut();
        public abstract void OnAchievement();
        public abstract void OnLeaderboards();
        public abstract void ReAddLogin();
    }
}
