/*
 * Backs the options screen with bindable properties for language choice, privacy policy text,
 * sign-in providers, sound and music switches and the version string. The constructor reads the
 * parent's save data once to seed these values, and stops early when any link in that chain is
 * missing. Update is then called each frame to refresh every auth provider, derive SignedIn from
 * them, rebuild the privacy text after a language change and read the privacy opt-in. The screen
 * handlers write toggles straight back into the save data and pass popups, loading state and
 * cloud-save results to the parent context.
 */
namespace IdleRocket {
    using Melnovia;
    using Lean;
    using Slash.Unity.DataBind.Core.Data;
    using UnityEngine;

    public class OptionsContext : UpdatedContext {
        /// <summary>
        /// Owner of the save data and the popup state; the init steps and most handlers read or
        /// write through it.
        /// </summary>
        private IdleRocketGameContext parentContext;
        /// <summary>
        /// Language the privacy text was last built for; Update compares it with the saved language
        /// to know when to rebuild.
        /// </summary>
        private string oldLanguage;
        private readonly Property<string> privacyPolicyProperty = new Property<string>();
        private readonly BoolProperty showPrivacyPolicyProperty = new BoolProperty(false);
        /// <summary>
        /// Starts with an empty collection, so initAuthProviders can append to it and Update can
        /// iterate it even when nothing was added.
        /// </summary>
        private readonly Property<Collection<AuthContext>> authProvidersProperty = new Property<Collection<AuthContext>>(new Collection<AuthContext>());
        private readonly Property<Collection<string>> availableLanguagesProperty = new Property<Collection<string>>();
        private readonly Property<string> currentLanguageProperty = new Property<string>();
        private readonly IntProperty currentLanguageInAvailableProperty = new IntProperty(0);
        private readonly BoolProperty isIOSProperty = new BoolProperty(false);
        private readonly BoolProperty isAndroidProperty = new BoolProperty(false);
        private readonly BoolProperty soundEnabledProperty = new BoolProperty(false);
        private readonly BoolProperty musicEnabledProperty = new BoolProperty(false);
        private readonly Property<string> versionStringProperty = new Property<string>();
        private readonly BoolProperty signedInProperty = new BoolProperty();
        private readonly BoolProperty optedInProperty = new BoolProperty();
        /// <summary>
        /// Localization keys passed in this order to PrivacyHelper.BuildPrivacyString, both at
        /// construction and whenever the saved language changes.
        /// </summary>
        private static string[] PRIVACY_PARTS = {
            "PrivacyPreamble",
            "PrivacyGeneral", "PrivacySensitivity", "PrivacySecurity", "PrivacyRisk", "PrivacyChanges",
            "PrivacyDataTypes", "PrivacyGameDatabase", "PrivacyIAP", "PrivacyGameServerLogs", "PrivacyAdId",
            "PrivacyAuthTokens", "PrivacyIP", "PrivacyAndroidId", "PrivacyInstanceId", "PrivacyUsageData", "PrivacySupport",
            "PrivacyServices", "AmazonAWS", "Firebase", "FabricCrashlytics", "GoogleAnalytics", "UnityAnalytics", "Tenjin", "IronSource", "GoogleAdMob",
            "GoogleAdMobProviders", "FacebookAudienceNetwork", "AppLovin",
            "PrivacyRights", "PrivacyAccessRight", "PrivacyErasureRight", "PrivacyComplaintRight",
            "PrivacyControllerHeader", "PrivacyControllerText", "PrivacyLastUpdate"
        };

        public OptionsContext(IdleRocketGameContext parentContext) {
            this.parentContext = parentContext;
            // Set before the save-data check, so it holds even when construction stops early;
            // IsIOS is left at false.
            this.IsAndroid = true;
            VersionString = Constants.Instance.GetString(Constants.Type.Version);

            // With no parent, model or save data, tracking records the event and every init step
            // is skipped. Languages and policy text stay null, the auth list stays empty, the
            // language index stays 0, and sound and music stay off.
            if (parentContext == null || parentContext.Model == null || parentContext.Model.SaveData == null)
            {
                Tracking.TrackEvent("OptionsNoSaveData");
                return;
            }

            // initLanguage and initSound read the save data just checked; initPrivacy and
            // initAuthProviders do not, but they are skipped along with the others.
            initLanguage();
            initPrivacy();
            initAuthProviders();
            initSound();
            
        }

        public string PrivacyPolicy {
            get {
                return privacyPolicyProperty.Value;
            }

            set {
                privacyPolicyProperty.Value = value;
            }
        }

        public bool ShowPrivacyPolicy {
            get {
                return showPrivacyPolicyProperty.Value;
            }

            set {
                showPrivacyPolicyProperty.Value = value;
            }
        }

        public Collection<AuthContext> AuthProviders {
            get {
                return authProvidersProperty.Value;
            }

            set {
                authProvidersProperty.Value = value;
            }
        }

        public Collection<string> AvailableLanguages {
            get {
                return availableLanguagesProperty.Value;
            }

            set {
                availableLanguagesProperty.Value = value;
            }
        }

        public string CurrentLanguage {
            get {
                return currentLanguageProperty.Value;
            }

            set {
                currentLanguageProperty.Value = value;
            }
        }
        
        public int CurrentLanguageInAvailable {
            get {
                return currentLanguageInAvailableProperty.Value;
            }

            set {
                currentLanguageInAvailableProperty.Value = value;
            }
        }

        public bool IsIOS {
            get {
                return isIOSProperty.Value;
            }

            set {
                isIOSProperty.Value = value;
            }
        }

        public bool IsAndroid {
            get {
                return isAndroidProperty.Value;
            }

            set {
                isAndroidProperty.Value = value;
            }
        }

        public bool SoundEnabled {
            get {
                return soundEnabledProperty.Value;
            }

            set {
                soundEnabledProperty.Value = value;
            }
        }

        public bool MusicEnabled {
            get {
                return musicEnabledProperty.Value;
            }

            set {
                musicEnabledProperty.Value = value;
            }
        }

        public string VersionString {
            get {
                return versionStringProperty.Value;
            }

            set {
                versionStringProperty.Value = value;
            }
        }

        public bool SignedIn {
            get {
                return signedInProperty.Value;
            }

            set {
                signedInProperty.Value = value;
            }
        }

        public bool OptedIn {
            get {
                return optedInProperty.Value;
            }

            set {
                optedInProperty.Value = value;
            }
        }

        #region Init
        private void initLanguage() {
            // Recorded before anything else so that the first Update finds no language change and
            // does not rebuild the text initPrivacy builds.
            oldLanguage = parentContext.Model.SaveData.Language;
            // The copy keeps LeanLocalization's order, so the index computed below points at the
            // same entry in AvailableLanguages.
            AvailableLanguages = new Collection<string>(LeanLocalization.Instance.Languages);
            CurrentLanguage = parentContext.Model.SaveData.Language;
            CurrentLanguageInAvailable = LeanLocalization.Instance.Languages.IndexOf(CurrentLanguage);
        }

        private void initPrivacy() {
            // The literal 35 is repeated in Update's rebuild, so the two calls have to be kept
            // alike.
            PrivacyPolicy = PrivacyHelper.BuildPrivacyString(PRIVACY_PARTS, 35);
        }

        private void initAuthProviders() {
            // Wraps each auth method known to the platform manager in its own AuthContext. With no
            // methods the list stays empty and SignedIn stays false.
            for (int i = 0; i < MelnoviaMain.Instance.PlatformManager.ExistingAuthMethods.Count; i++) {
                AuthProviders.Add(new AuthContext(MelnoviaMain.Instance.PlatformManager.ExistingAuthMethods[i]));
            }
        }

        private void initSound() {
            MusicEnabled = parentContext.Model.SaveData.MusicEnabled;
            // Sound is pushed into SoundManager as well as the bound property, while music only
            // reaches the property here.
            SoundManager.SoundEnabled = SoundEnabled = parentContext.Model.SaveData.SoundEnabled;
            // bool.ToString gives "True" or "False", so those words are what the tracking user
            // properties carry.
            Tracking.SetUserProperty("Music", MusicEnabled.ToString());
            Tracking.SetUserProperty("Sound", SoundEnabled.ToString());
        }
        #endregion

        /// <summary>
        /// Each provider is refreshed before SignedIn is derived, because SignedIn reads each
        /// provider's current flag.
        /// </summary>
        public override void Update(float elapsed) {
            for (int i = 0; i < AuthProviders.Count; i++) {
                AuthProviders[i].Update();
            }

            // Cleared, then raised if any provider reports a sign-in. With provider A signed out
            // and B signed in the result is true; with no providers it stays false.
            SignedIn = false;

            for (int i = 0; i < AuthProviders.Count; i++) {
                if (AuthProviders[i].SignedIn) {
                    SignedIn = true;
                }
            }

            // A language change in the save data triggers one rebuild of the policy text.
            // oldLanguage is then advanced so the next frame does not rebuild again.
            if (!oldLanguage.Equals(parentContext.Model.SaveData.Language)) {
                PrivacyPolicy = PrivacyHelper.BuildPrivacyString(PRIVACY_PARTS, 35);
                oldLanguage = parentContext.Model.SaveData.Language;
            }

            // Re-read every frame, so a change to the stored privacy option shows on the next
            // Update. The player counts as opted in whenever the option contains "Tailored".
            OptedIn = PrivacyHelper.GetPrivacyOption().Contains("Tailored");
        }

        #region ScreenMethods

        public void OnPrivacyPolicy() {
            // The flag and the parent's popup state change together, and OnClosePrivacyPolicy
            // undoes both.
            ShowPrivacyPolicy = true;
            parentContext.OpenPopup();
        }

        public void OnClosePrivacyPolicy() {
            ShowPrivacyPolicy = false;
            parentContext.ClosePopup();
        }

        public void OnPrivacyWeb() {
            // Opens the web version of the privacy policy outside the game through Unity's
            // Application.OpenURL.
            Application.OpenURL("http://game-site.example/privacy.html");
        }

        public void OnContactSupport()
        {
            // Sends a support mail with an empty first argument and the text looked up under
            // SupportMailBody.
            PrivacyHelper.SendEmailToSupport(string.Empty, LeanLocalization.GetTranslationText("SupportMailBody", true), null);
        }

        public void RestorePurchases()
        {
            MelnoviaMain.Instance.PlatformManager.RestorePurchases();
        }

        public void OpenAdvertisementSettings() {
            // Hands the advertisement choice back to the platform's privacy confirmation; the
            // OptedIn check in Update picks up the stored option.
            MelnoviaMain.Instance.ReConfirmPrivacy();
        }

        public void ToggleLoadingscreen() {
            // This flips the flag rather than setting it, so callers must pair their calls, as
            // CloudSave does.
            parentContext.IsLoading = !parentContext.IsLoading;
        }

        public void CloudSave() {
            // The first toggle shows the loading screen, and only the matching toggle inside the
            // callback hides it again.
            ToggleLoadingscreen();
            // The callback gets the local and cloud outcomes separately; note that
            // CloudSaveResultContext takes the cloud flag first.
            MelnoviaMain.Instance.DataManager.SaveToCloud((localSaved, remoteSaved) => {
                Debug.Log("Local Saved: " + localSaved + " - Cloud Saved: " + remoteSaved);
                // Marks the result as displayed and opens a popup before the result context is
                // assigned.
                parentContext.CloudSaveResultDisplayed = true;
                parentContext.OpenPopup();
                parentContext.CloudSaveResult = new CloudSaveResultContext(remoteSaved, localSaved, parentContext);
                ToggleLoadingscreen();
            });
        }

        public void ToggleSound() {
            SoundEnabled = !SoundEnabled;
            // One chained assignment keeps SoundManager, the save data and the bound property in
            // step.
            SoundManager.SoundEnabled = parentContext.Model.SaveData.SoundEnabled = SoundEnabled;
            Tracking.SetUserProperty("Sound", SoundEnabled.ToString());
        }

        public void ToggleMusic() {
            MusicEnabled = !MusicEnabled;
            // Music is stored only in the save data; no sound manager call is made for it here.
            parentContext.Model.SaveData.MusicEnabled = MusicEnabled;
            Tracking.SetUserProperty("Music", MusicEnabled.ToString());
        }
        #endregion

        public void TestSignInOut() {
            // Only outside the editor, and with at least one provider, does this flip the first
            // provider's sign-in state. In the editor only the screen reset below runs.
            if (!Application.isEditor && AuthProviders.Count > 0) {
                if (AuthProviders[0].SignedIn) {
                    AuthProviders[0].OnSignOut();
                } else {
                    AuthProviders[0].OnSignIn();
                }
            }

            // Reset Screen
            parentContext.ShowOptions = false;
            // Switching ShowOptions off and straight back on gives the parent two changes in a
            // row, hiding and then showing the options screen.
            parentContext.ShowOptions = true;
        }
    }
}
