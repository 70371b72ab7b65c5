/*
 * Single entry point for sign-in, ads and purchases. Awake adds a MobileAuthProvider to the same
 * GameObject, and every auth member passes straight through to it, so none of them work before
 * Awake has run. Ads report that no placement is available and call their callback with false.
 * Purchases report an initialized provider but always complete with both paid flags false and an
 * error text. Price strings are "-", and restoring purchases only writes to the log.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Melnovia
{
    /// <summary>
    /// Facade over sign-in, purchases and ads. Sign-in goes to the MobileAuthProvider it adds.
    /// The ads and billing parts are plain stand-ins: no ad is ever available, and every purchase
    /// answers unpaid (client false, server false).
    /// </summary>
    public class PlatformManager : MonoBehaviour
    {
        /// <summary>
        /// Null until Awake, and assigned only there.
        /// </summary>
        MobileAuthProvider authProvider;

        public void Awake()
        {
            // The provider is attached to the same GameObject as this manager.
            this.authProvider = this.gameObject.AddComponent<MobileAuthProvider>();
        }

        //==================================================
        #region Auth

        public bool LoggedIn => this.authProvider.LoggedIn;
        public bool IsGuest => this.authProvider.IsGuest;
        public bool SyncInProgress => this.authProvider.SyncInProgress;
        public string UserId => this.authProvider.UserId;
        public List<string> ExistingAuthMethods => this.authProvider.ExistingAuthMethods;

        public void SetLanguage(string language) { this.authProvider.SetLanguage(language); }
        public void ForceNewUser(string userId, string token) { this.authProvider.ForceNewUser(userId, token); }
        public void OnAchievements(string authMethod) { this.authProvider.OnAchievements(authMethod); }
        public void OnLeaderboards(string authMethod) { this.authProvider.OnLeaderboards(authMethod); }
        public string AchievementIcon(string authMethod) { return this.authProvider.AchievementIcon(authMethod); }
        public string LeaderboardIcon(string authMethod) { return this.authProvider.LeaderboardIcon(authMethod); }
        public bool IsSignedInWithAuthMethod(string authMethod) { return this.authProvider.IsSignedInWithAuthMethod(authMethod); }
        public void SocialSignIn(string authMethod) { this.authProvider.SocialSignIn(authMethod); }
        public void SocialSignOut(string authMethod) { this.authProvider.SocialSignOut(authMethod); }
        public string SignInIcon(string authMethod) { return this.authProvider.SignInIcon(authMethod); }

        #endregion
        //==================================================
        #region Ads (stand-in)

        public bool IsAdAvailableForPlacement(string placement)
        {
            // False for every placement, so VideoAvailable in VideoBoostContext is always false.
            return false;
        }

        public void ShowAd(string placement, Action<bool> done)
        {
            Debug.Log("ShowAd " + placement + ": no ad available");
            // The callback runs synchronously, before ShowAd returns.
            done(false);
        }

        #endregion
        //==================================================
        #region Billing (stand-in)

        /// <summary>
        /// True, so the shops go on to Purchase, which answers unpaid.
        /// </summary>
        public bool GetPurchaseProviderInitialized()
        {
            return true;
        }

        public void Purchase(string productId, Action<bool, bool, string> done)
        {
            Debug.Log("Purchase " + productId + ": no billing, unpaid");
            // The callback runs synchronously with both flags false and a reason text, whatever
            // the product id.
            done(false, false, "Billing not available");
        }

        public string GetAsRealMoneyString(string productId)
        {
            // The same "-" is returned for every product id.
            return "-";
        }

        public void RestorePurchases()
        {
            Debug.Log("RestorePurchases: nothing to restore");
        }

        #endregion
    }
}
