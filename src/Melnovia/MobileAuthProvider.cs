/*
 * Keeps the player's game account (a user id and an auth token) and mirrors it across a local
 * file, PlayerPrefs and a Cognito Sync dataset. Start builds the Cognito credentials, sync manager
 * and dataset, registers the social sign-in providers, hooks Firebase messaging, and then starts
 * loadAuthData to restore the account from disk or PlayerPrefs. While the player is a guest,
 * Update first fetches a Cognito identity id and then asks the DataManager to register, retrying
 * five seconds after a failure. A successful sync compares the user id stored in the cloud with
 * the local one and either switches user or registers the new identity; a failed sync clears the
 * credentials and retries. syncInProgress is set when a sync starts and cleared by success
 * handling, by conflict resolution, or by the non-retry failure path.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;


using Amazon;
using Amazon.Runtime;
using Amazon.CognitoSync;
using Amazon.CognitoIdentity;
using Amazon.CognitoSync.SyncManager;

namespace Melnovia
{
    //MobileAuth Provider is used to handle all members concerning registration of users, and the security credentials for the user.
    //Securoty is concered with username and Token
    public class MobileAuthProvider : MonoBehaviour, IAuthProvider
    {
        //==================================================

        string authPath
        {
            get
            {
                // The file holds "userId;token", written by saveAuthData and split by
                // loadAuthData.
                return string.Format("{0}/authdata.dat", Application.persistentDataPath);
            }
        }

        //==================================================

        public string UserId { get; private set; }
        public string GameAuthToken { get; private set; }
        public bool LoggedIn { get; private set; }
        public bool IsGuest { get; private set; }

        /// <summary>
        /// Reads "None" until an identity id is known. Update calls register with this value only
        /// after identityId is non-empty and is not NO_IDENTITY.
        /// </summary>
        public string SocialId { get { return identityId ?? "None"; } }

        public List<string> ExistingAuthMethods { get; private set; }

        /// <summary>
        /// Becomes true once Start has added a provider. It stays false if Start threw before the
        /// GooglePlay entry was added.
        /// </summary>
        public bool HasWorkingAuthMethod { get { return authProviders.Count > 0; } }

        public CognitoSyncManager SyncManager { get; private set; }
        public CognitoAWSCredentials Credentials { get; private set; }
        public Dataset Dataset { get; private set; }

        public string ActiveAuthMethod { get; private set; }
        Dictionary<string, SocialAuthProvider> authProviders = new Dictionary<string, SocialAuthProvider>();

        /// <summary>
        /// Indexes the dictionary directly, so ActiveAuthMethod must be a key of authProviders.
        /// OnSignedInDone sets it to whatever non-empty string it receives.
        /// </summary>
        public string Username => ActiveAuthMethod != null ? authProviders[ActiveAuthMethod].Username : null;

        public bool IsSignedInSocial => ActiveAuthMethod != null ? authProviders[ActiveAuthMethod].IsSignedIn : false;

        /// <summary>
        /// True while this class's own sync flag is set or while any provider reports a sync of its
        /// own.
        /// </summary>
        public bool SyncInProgress => syncInProgress || authProviders.Any((e) => { return e.Value.SyncInProgress; });

        /// <summary>
        /// An unknown method returns false instead of throwing.
        /// </summary>
        public bool IsSignedInWithAuthMethod(string method)
        {
            if(authProviders.ContainsKey(method))
            {
                return authProviders[method].IsSignedIn;
            }
            return false;
        }

        //==================================================

        const string IDENTITY_POOL_ID = "us-west-2:00000000-0000-0000-0000-000000000000";
        const string USER_ID = "USER_ID";
        const string AUTH_TOKEN = "AUTH_TOKEN";

        /// <summary>
        /// Sentinel held in identityId while GetIdentityIdAsync is pending. It stops Update from
        /// sending a second request or registering with no identity.
        /// </summary>
        const string NO_IDENTITY = "NoId";
        //==================================================

        RegionEndpoint ENDPOINT = RegionEndpoint.USWest2;

        /// <summary>
        /// Countdown in seconds before the next registration attempt. It starts at 0, so the first
        /// attempt happens at once; onRegisterDone sets it to 5 after a failure.
        /// </summary>
        float timeToRetryRegister;
        /// <summary>
        /// Stops Update from issuing a second register call while one is outstanding.
        /// onRegisterDone clears it.
        /// </summary>
        bool registrationInProgress;
        bool syncInProgress;

        string deviceId;
        string identityId;

        /// <summary>
        /// Set by ForceNewUser when starting a blank account. Once set, OnSyncConflict keeps every
        /// local record.
        /// </summary>
        bool forceNewUser;



        //==================================================

        public void Awake()
        {
            // Awake runs before Start, so the component begins as an empty guest. LoggedIn stays
            // false until loadAuthData finishes.
            UserId = string.Empty;
            GameAuthToken = string.Empty;

            LoggedIn = false;
            IsGuest = true;
        }

        //==================================================

        public void Start()
        {
            ExistingAuthMethods = new List<string>();

            try
            {
                // The handlers are hooked only when Firebase reports ready. A failure here is
                // logged and tracked but does not stop the Cognito setup below.
                if (Firebase.FirebaseReady)
                {
                    global::Firebase.Messaging.FirebaseMessaging.TokenReceived += OnTokenReceived;
                    global::Firebase.Messaging.FirebaseMessaging.MessageReceived += OnMessageReceived;
                }
            }
            catch (System.Exception e)
            {
                string msg = "MobileAuthProvider.Start FirebaseMessaging";

                Debug.Log(msg);
                Tracking.TrackException(msg, e);
            }

            try
            {
                // The AWS Unity SDK needs this attachment and the UnityWebRequest client option in
                // place before the credentials and sync manager below are created.
                UnityInitializer.AttachToGameObject(this.gameObject);
                AWSConfigs.HttpClient = AWSConfigs.HttpClientOption.UnityWebRequest;

                Credentials = new GameCenterAuthProvider.DeveloperAuthenticatedCredentials(IDENTITY_POOL_ID, ENDPOINT);
                // Subscribing before any identity request means OnIdentityChanged also sees the
                // first identity that gets assigned.
                Credentials.IdentityChangedEvent += OnIdentityChanged;

                SyncManager = new CognitoSyncManager(Credentials, new AmazonCognitoSyncConfig { RegionEndpoint = ENDPOINT });
                // createGameDataset opens the dataset through SyncManager, so this call must
                // follow the SyncManager's construction.
                createGameDataset();

                // An identity cached by an earlier run lets Update skip the async fetch and go
                // straight to registration.
                string ident = Credentials.GetCachedIdentityId();

                if (!string.IsNullOrEmpty(ident))
                {
                    identityId = ident;
                }

                // Reuses a PlayGamesAuthProvider component already on this GameObject, or adds
                // one.
                authProviders.Add("GooglePlay", GetComponent<PlayGamesAuthProvider>() ?? gameObject.AddComponent<PlayGamesAuthProvider>());


                foreach (var method in authProviders)
                {
                    ExistingAuthMethods.Add(method.Key);
                    // Each provider receives this instance as its identity provider, and its key
                    // is exposed through ExistingAuthMethods.
                    method.Value.SetIdentityProvider(this);
                }
            }
            catch (System.Exception e)
            {
                // The log records which of the three objects were built before the exception,
                // since most members below depend on them being non-null.
                Debug.Log("MobileAuthProvider.Start Cognito " + e.Message + ": " + (Credentials != null) + (SyncManager != null) + (Dataset != null));
                Tracking.TrackException("MobileAuthProvider.Start Cognito: " + e.Message, e);
            }


            Debug.Log("AuthProvider started!");
            // loadAuthData runs even if the Cognito setup failed; it checks SyncManager itself
            // before touching the dataset.
            StartCoroutine(loadAuthData());

        }

        //==================================================    
        public void SynchronizeDataset()
        {
            // Requires Dataset to have been created in Start. The flag is cleared by
            // onSyncSuccess, by OnSyncConflict, or by OnSyncFailure when not ready to register.
            syncInProgress = true;
            Dataset.SynchronizeAsync();
        }

        //==================================================
        #region PublicInterfaces

        public void OnSignedInDone(string authMethod)
        {
            // A null or empty method clears the active method, so Username reads null and
            // IsSignedInSocial reads false.
            ActiveAuthMethod = string.IsNullOrEmpty(authMethod) ? null : authMethod;

            Debug.Log("OnSignedInDone " + authMethod + " " + identityId);

            if (!string.IsNullOrEmpty(authMethod))
            {
                SynchronizeDataset();
                trackAuthMethod(authMethod);
                MelnoviaMain.Instance.OnAfterSocialSignIn();
            }
            else
            {
                trackAuthMethod("None");
            }

        }

        public void SocialSignIn(string authService)
        {
            Debug.Log("SocialSignIn");
            // The SyncManager check ties these calls to a successful Cognito setup in Start.
            // Unknown services are ignored.
            if (SyncManager != null && authProviders.ContainsKey(authService))
            {
                authProviders[authService].SignIn();
            }
        }

        public void SocialSignOut(string authService)
        {
            Debug.Log("SocialSignOut");
            if (SyncManager != null && authProviders.ContainsKey(authService))
            {
                authProviders[authService].SignOut();
                trackAuthMethod("None");
            }
            // Cleared even when the service was unknown or the Cognito setup had failed.
            ActiveAuthMethod = null;
        }

        public void OnAchievements(string authService)
        {
            Debug.Log("OnAchievements");

            if (SyncManager != null && authProviders.ContainsKey(authService))
            {
                authProviders[authService].OnAchievement();
            }
        }

        public void OnLeaderboards(string authService)
        {
            Debug.Log("OnLeaderboards");

            if (SyncManager != null && authProviders.ContainsKey(authService))
            {
                authProviders[authService].OnLeaderboards();
            }
        }

        /// <summary>
        /// Returns null when the Cognito setup failed or the service is unknown; the two icon
        /// methods below follow the same rule.
        /// </summary>
        public string SignInIcon(string authService)
        {

            if (SyncManager != null && authProviders.ContainsKey(authService))
            {
                return authProviders[authService].SignInIcon;
            }
            return null;
        }

        public string AchievementIcon(string authService)
        {
            if (SyncManager != null && authProviders.ContainsKey(authService))
            {
                return authProviders[authService].AchievementIcon;
            }
            return null;
        }

        public string LeaderboardIcon(string authService)
        {
            if (SyncManager != null && authProviders.ContainsKey(authService))
            {
                return authProviders[authService].LeaderboardIcon;
            }
            return null;
        }

        #endregion
        //===========================================================================================
        void OnTokenReceived(object sender, global::Firebase.Messaging.TokenReceivedEventArgs token)
        {
            Debug.Log("Received Registration Token: " + token.Token);
            // This token becomes the deviceId passed to every register call. Until it arrives,
            // deviceId is null.
            deviceId = token.Token;
        }
        //==================================================
        void OnMessageReceived(object sender, global::Firebase.Messaging.MessageReceivedEventArgs e)
        {
            Debug.Log("Received a new message from: " + e.Message.From);
        }

        //==================================================
        void subscribe(string language)
        {
            global::Firebase.Messaging.FirebaseMessaging.Subscribe(language);
        }
        //==================================================
        void unsubscribe(string language)
        {
            global::Firebase.Messaging.FirebaseMessaging.Unsubscribe(language);
        }
        //==================================================
        public void SetLanguage(string newLanguage)
        {
            // Subscribes to the topic of each listed language equal to newLanguage and
            // unsubscribes from every other listed one. If newLanguage is not in the list, every
            // listed topic is unsubscribed.
            for (int i = 0; i < Lean.LeanLocalization.Instance.Languages.Count; ++i)
            {
                string lang = Lean.LeanLocalization.Instance.Languages[i];
                if (lang.Equals(newLanguage))
                {
                    subscribe(lang);
                }
                else
                {
                    unsubscribe(lang);
                }
            }
        }
        //==================================================

        //==================================================

        void OnIdentityChanged(object sender, CognitoAWSCredentials.IdentityChangedArgs e)
        {
            Debug.Log("OnIdentityChanged: " + e.OldIdentityId + " / " + identityId + " -> " + e.NewIdentityId);
            identityId = e.NewIdentityId;
            // Caching the id lets the next Start pick it up through GetCachedIdentityId. The sync
            // that follows makes OnSyncSuccess compare the cloud user id with this new identity.
            Credentials.CacheIdentityId(identityId);
            Dataset.SynchronizeAsync();
        }


        //==================================================
        void createGameDataset()
        {
            Debug.Log("createGameDataset");

            // Unhooks the previous dataset's handlers so that a replaced dataset no longer calls
            // into this class.
            if (Dataset != null)
            {
                Dataset.OnSyncSuccess -= OnSyncSuccess;
                Dataset.OnSyncFailure -= OnSyncFailure;
                Dataset = null;
            }

            string gamePrefix = Constants.Instance.GetString(Constants.Type.GamePrefix);
            // The dataset name comes from the game-prefix constant, so each game prefix gets its
            // own dataset.
            Dataset = SyncManager.OpenOrCreateDataset(gamePrefix);

            Dataset.OnSyncSuccess += OnSyncSuccess;
            Dataset.OnSyncFailure += OnSyncFailure;
            // Assigned rather than added, so this replaces any earlier conflict handler.
            Dataset.OnSyncConflict = OnSyncConflict;

            Debug.Log("Dataset " + gamePrefix + " opened/created: " + Dataset.Get(USER_ID));
        }

        //==================================================
        IEnumerator onSyncSuccess(string syncedId, string newIdentity)
        {
            // Waits frame by frame until the game data has loaded, because getCurrentIdentity
            // reads the identity from that data.
            while (!MelnoviaMain.Instance.DataManager.DataLoaded)
            {
                yield return 1;
            }
            string currentIdentity = getCurrentIdentity();

            Debug.Log("currentUser " + UserId + " syncedUser: " + syncedId + " currentIdentity: " + currentIdentity + " newIdentity: " + newIdentity);

            // A "0" is treated like an empty id. Example: cloud "42" with local "7" switches to
            // user 42 using the cloud token; cloud "42" with local "42" only checks whether the
            // identity changed.
            if (!string.IsNullOrEmpty(syncedId) && !syncedId.Equals("0"))
            {
                if (!syncedId.Equals(UserId))
                {
                    Debug.Log("Dataset contains new user! Replacing " + UserId + " with " + syncedId);
                    ForceNewUser(syncedId, Dataset.Get(AUTH_TOKEN));
                }
                else if (!newIdentity.Equals(currentIdentity))
                {
                    // Same user, but the identity stored in the game data differs from Cognito's.
                    // A registered player re-registers with updateOnly set so the account gets the
                    // new identity.
                    if (currentIdentity != null)
                        Debug.Log("UserId is used by multiple identities! Replacing " + currentIdentity + " with " + newIdentity);
                    else if (!IsGuest)
                        Debug.Log("Adding identity to current user1 " + newIdentity);

                   
                    if(!IsGuest)
                    {
                        // Passes no callback, so UserId, the token and registrationInProgress are
                        // left as they are.
                        register(deviceId, newIdentity, null, true);
                    }
                }
            }
            else if (!IsGuest)
            {
                //New identity with no cloud - add it asap
                if (string.IsNullOrEmpty(currentIdentity) || forceNewUser)
                {

                    // The cloud has no user id and the player is registered locally. The identity
                    // is registered, and storeAuthData pushes the local id and token into the
                    // dataset. Both branches make the same calls and differ only in their log.
                    Debug.Log("Adding identity to current user2 " + newIdentity);
                    register(deviceId, newIdentity, null, true);
                    storeAuthData();
                }
                else
                {
                    Debug.Log("Current game is already identified! Starting new game!");
                    register(deviceId, newIdentity, null, true);
                    storeAuthData();
                }
            }

            // A guest whose cloud dataset has no user id reaches this line with nothing else done.
            syncInProgress = false;
        }

        //==================================================
        void OnSyncSuccess(object sender, SyncSuccessEventArgs e)
        {
            Debug.Log("OnSyncSuccess: " + e.UpdatedRecords.Count);

            // Read after the sync, so these values reflect the merged dataset. They are handed to
            // a coroutine because handling them must wait for the game data.
            string syncedId = Dataset.Get(USER_ID);
            string identity = Credentials.GetIdentityId();

            StartCoroutine(onSyncSuccess(syncedId, identity));
        }
        //==================================================
        void OnSyncFailure(object sender, SyncFailureEventArgs e)
        {
            Debug.Log("OnSyncFailure: " + e.Exception.Message + ", " + e.Exception.HelpLink + ", " + e.Exception.TargetSite + ", " + e.Exception);

            // When registration is possible, the credentials are cleared, providers re-add their
            // logins and the sync is retried. syncInProgress stays true through each retry, and
            // every further failure retries again while IsReadyToRegister holds.
            if (MelnoviaMain.Instance.IsReadyToRegister)
            {
                ((RefreshingAWSCredentials)Credentials).ClearCredentials();

                foreach (var method in authProviders)
                {
                    method.Value.ReAddLogin();
                }

                Dataset.SynchronizeAsync();
            }
            else
            {
                syncInProgress = false;
            }

            Tracking.TrackException("OnSyncFailure", e.Exception);
        }
        //==================================================
        bool OnSyncConflict(Dataset dataset, List<SyncConflict> conflicts)
        {
            Debug.LogWarning("Sync conflict forceNewUser " + forceNewUser);

            List<Record> resolved = new List<Record>();

            foreach (SyncConflict conflict in conflicts)
            {
                // When forceNewUser is set, every conflict keeps the local record; otherwise the
                // local record is kept only if it is newer than the remote one, and ties go to the
                // remote record.
                if (forceNewUser || (conflict.LocalRecord.LastModifiedDate > conflict.RemoteRecord.LastModifiedDate))
                {
                    resolved.Add(conflict.ResolveWithLocalRecord());

                }
                else
                {
                    resolved.Add(conflict.ResolveWithRemoteRecord());
                }
            }
            // Applies the chosen records; returning true tells the sync manager that the conflicts
            // are handled.
            dataset.Resolve(resolved);
            syncInProgress = false;
            return true;
        }


        //==================================================

        //==================================================
        void onRegisterDone(string userId, string authToken)
        {
            registrationInProgress = false;

            // Either value empty counts as a failure. IsGuest stays true, so Update tries again
            // after the five-second countdown.
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(authToken))
            {
                Debug.Log("Failed to register");
                timeToRetryRegister = 5;

                return;
            }
            else
            {
                UserId = userId;
                GameAuthToken = authToken;
                IsGuest = false;
                setTrackingUserId(UserId);

                Debug.Log("Registered with " + UserId);

                // Writes PlayerPrefs and the file, and through storeAuthData the cloud dataset.
                saveAuthData();
            }
        }
        //==================================================

        public void Update()
        {
            // Registration is tried only for guests, one call at a time, once the main object is
            // ready. The identity fetch and the registration happen on different frames: an empty
            // identityId triggers the fetch and becomes NO_IDENTITY until the callback replaces
            // it.
            if (IsGuest && !registrationInProgress && MelnoviaMain.Instance.IsReadyToRegister)
            {
                if (identityId != NO_IDENTITY)
                {
                    if (string.IsNullOrEmpty(identityId))
                    {
                        identityId = NO_IDENTITY;
                        Credentials.GetIdentityIdAsync((identResult) =>
                        {
                            identityId = identResult.Response;
                        });
                    }
                    else
                    {
                        // Example: after a failure the timer is 5, so at 60 frames per second
                        // about 300 frames pass before the next attempt.
                        if (timeToRetryRegister <= 0)
                        {
                            registrationInProgress = true;
                            register(deviceId, SocialId, onRegisterDone);
                        }
                        else
                        {
                            timeToRetryRegister -= Time.deltaTime;
                        }
                    }
                }
            }
        }

        //==================================================

        IEnumerator loadAuthData()
        {
            // The file wins over PlayerPrefs, which are read only outside the editor and then
            // copied to the file through saveAuthData. A file with no ';' throws after UserId is
            // set but before found is set, so the player stays a guest.
            try
            {
                string path = authPath;
                bool found = false;
                if (System.IO.File.Exists(path))
                {
                    string text = System.IO.File.ReadAllText(path);
                    string[] toks = text.Split(';');

                    UserId = toks[0];
                    GameAuthToken = toks[1];
                    found = true;

                }
                else if (!Application.isEditor && (PlayerPrefs.HasKey(USER_ID) && PlayerPrefs.HasKey(AUTH_TOKEN)))
                {
                    UserId = PlayerPrefs.GetString(USER_ID);
                    GameAuthToken = PlayerPrefs.GetString(AUTH_TOKEN);
                    saveAuthData();
                    found = true;
                }

                if (found)
                {
                    IsGuest = false;
                    setTrackingUserId(UserId);

                    if (SyncManager != null)
                    {
                        // Pushes the local account into the dataset only when the dataset holds no
                        // user id, so an existing cloud user id is not overwritten here.
                        if (string.IsNullOrEmpty(Dataset.Get(USER_ID)))
                        {
                            storeAuthData();
                        }
                    }

                    // Brings PlayerPrefs in line with values loaded from the file, writing only
                    // the keys that differ.
                    if (!PlayerPrefs.HasKey(USER_ID) || !PlayerPrefs.GetString(USER_ID).Equals(UserId))
                    {
                        PlayerPrefs.SetString(USER_ID, UserId);
                    }
                    if (!PlayerPrefs.HasKey(AUTH_TOKEN) || !PlayerPrefs.GetString(AUTH_TOKEN).Equals(GameAuthToken))
                    {
                        PlayerPrefs.SetString(AUTH_TOKEN, GameAuthToken);
                    }

                    Debug.Log("AuthData loaded!");
                }
            }
            catch (System.Exception e)
            {
                string msg = "LoadAuthData: " + e.Message;
                Debug.Log(msg);
                Tracking.TrackException(msg, e);
            }

            // Waits until the next frame. LoggedIn is then set even if nothing was found or
            // loading threw, so it marks a finished load attempt rather than an account.
            yield return new WaitForSeconds(0);
            LoggedIn = true;
        }

        //==================================================

        void saveAuthData()
        {
            try
            {
                if (!PlayerPrefs.HasKey(USER_ID) || !PlayerPrefs.GetString(USER_ID).Equals(UserId))
                {
                    PlayerPrefs.SetString(USER_ID, UserId);
                }
                if (!PlayerPrefs.HasKey(AUTH_TOKEN) || !PlayerPrefs.GetString(AUTH_TOKEN).Equals(GameAuthToken))
                {
                    PlayerPrefs.SetString(AUTH_TOKEN, GameAuthToken);
                }

                // Same "userId;token" layout that loadAuthData splits.
                System.IO.File.WriteAllText(authPath, UserId + ";" + GameAuthToken);
            }
            catch (System.Exception e)
            {
                Debug.Log("Failed to Save authdata: " + e.Message);
            }

            // Runs even when the local save failed, so the cloud dataset still gets the values.
            storeAuthData();
        }

        //==================================================

        void deleteAuthData()
        {
            PlayerPrefs.DeleteKey(USER_ID);
            PlayerPrefs.DeleteKey(AUTH_TOKEN);

            try
            {
                System.IO.File.Delete(authPath);
            }
            catch (System.Exception e)
            {
                Debug.Log("Failed to Delete authdata: " + e.Message);
            }

            // Removing the cloud keys and syncing makes the next OnSyncSuccess see an empty user
            // id.
            if (SyncManager != null)
            {
                Dataset.Remove(USER_ID);
                Dataset.Remove(AUTH_TOKEN);

                Dataset.SynchronizeAsync();
            }
            else
            {
                // No sync can start without a SyncManager, so this clears the flag that
                // ForceNewUser set.
                syncInProgress = false;
            }
        }

        //==================================================
        void storeAuthData()
        {
            // When the Cognito setup failed, the dataset writes and the sync are skipped.
            if (SyncManager != null)
            {
                Debug.Log("StoreAuthData!");
                Dataset.Put(USER_ID, UserId);
                Dataset.Put(AUTH_TOKEN, GameAuthToken);

                Dataset.SynchronizeAsync();
            }
        }

        //==================================================

        public void ForceNewUser(string userId, string password)
        {
            // LoggedIn stays false until the loadAuthData run at the end completes.
            LoggedIn = false;
            IsGuest = true;

            //dirty hack to keep all playerpref keys
            Dictionary<string, string> dirty = new Dictionary<string, string>();
            foreach (var method in authProviders)
            {
                // Each provider's PlayerPrefs value is captured here and written back after the
                // switch below, so it survives whatever the new-game or switch-user path does to
                // PlayerPrefs.
                string key = method.Value.PlayerPrefsKey;
                if (PlayerPrefs.HasKey(key))
                {
                    dirty[key] = PlayerPrefs.GetString(key);
                }
            }

            // An empty userId starts a fresh account: fields are cleared, a new game is created
            // and the stored auth is removed locally and in the cloud, while IsGuest makes Update
            // register a new user. Otherwise the given id and token are adopted, the game data is
            // switched and everything is saved.
            if (string.IsNullOrEmpty(userId))
            {
                // Set here because deleteAuthData starts a sync, or clears the flag again when
                // there is no SyncManager.
                forceNewUser = syncInProgress = true;
                Debug.Log("ForceNewUser!");
                UserId = string.Empty;
                GameAuthToken = null;
                MelnoviaMain.Instance.CreateNewGame();

                deleteAuthData();
            }
            else
            {
                Debug.Log("ForceChangeUser " + userId);

                UserId = userId;
                GameAuthToken = password;

                MelnoviaMain.Instance.SwitchUser();
                saveAuthData();
            }

            //dirty hack to restore all playerpref keys
            foreach (var pair in dirty)
            {
                PlayerPrefs.SetString(pair.Key, pair.Value);
            }

            // After a switch this reloads the values just saved. After a delete, the file and keys
            // are gone, so the player stays a guest and LoggedIn still becomes true.
            StartCoroutine(loadAuthData());
        }

        //===========================================================================================
        void setTrackingUserId(string userId)
        {
            Tracking.SetUserId(userId);
        }
        //===========================================================================================
        void trackAuthMethod(string authMethod)
        {
            Tracking.SetUserProperty("AuthMethod", authMethod);
        }

        //==================================================
        string getCurrentIdentity()
        {
            // Returns null before the game data is loaded or when it has no Base, which
            // onSyncSuccess treats as having no identity.
            if (MelnoviaMain.Instance.DataManager.DataLoaded && MelnoviaMain.Instance.DataManager.CurrentData.Base != null)
            {
                return MelnoviaMain.Instance.DataManager.CurrentData.Base.IdentId;
            }

            Debug.Log("getCurrentIdentity null");
            return null;
        }

        //==================================================
        void register(string deviceId, string socialId, System.Action<string, string> onRegisterDone, bool updateOnly = false)
        {
            Debug.Log("Try to register");
            // The callback may be null, and updateOnly is passed through to the DataManager
            // unchanged.
            MelnoviaMain.Instance.DataManager.Register(deviceId, socialId, updateOnly, onRegisterDone);
        }
    }
}
