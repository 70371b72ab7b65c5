/*
 * Implements the SocialAuthProvider contract with a provider that cannot complete a sign-in.
 * SignIn logs and at once hands null to the identity provider. The achievement and leaderboard
 * actions only log, and SignOut and ReAddLogin do nothing.
 */
using UnityEngine;

namespace Melnovia
{
    /// <summary>
    /// Google Play Games sign-in. No games service is present, so nobody is ever signed in and
    /// SignIn reports failure.
    /// </summary>
    public class PlayGamesAuthProvider : SocialAuthProvider
    {
        public override string Username => null;
        /// <summary>
        /// Reads Unity's Social.localUser rather than any state kept here, so it reports whatever
        /// the active Social platform says.
        /// </summary>
        public override bool IsSignedIn => Social.localUser.authenticated;
        public override bool SyncInProgress => false;
        public override string PlayerPrefsKey => "PlayGamesSignIn";
        public override string SignInIcon => "GooglePlaySignIn";
        public override string AchievementIcon => "GooglePlayAchievements";
        public override string LeaderboardIcon => "GooglePlayLeaderboards";

        public override void SignIn()
        {
            Debug.Log("PlayGames SignIn failed: no games service");
            // identityProvider must already be set through SetIdentityProvider; if it is still
            // null, this line throws a NullReferenceException.
            this.identityProvider.OnSignedInDone(null);
        }

        public override void SignOut()
        {
        }

        public override void OnAchievement()
        {
            Debug.Log("PlayGames achievements: not signed in");
        }

        public override void OnLeaderboards()
        {
            Debug.Log("PlayGames leaderboards: not signed in");
        }

        public override void ReAddLogin()
        {
        }
    }
}
