/*
 * Keeps the logged-in player's save, inventory and queue of transactions, applying each
 * transaction to the local inventory at once and sending the queue to the cloud later. LoadAll
 * starts a coroutine that reads the local save and the transaction definitions, waits for both and
 * for a login, then sets CurrentData and DataLoaded; many other members read CurrentData without
 * checking it. Update drives saving each frame: a cloud save through SaveToCloud when transactions
 * are pending or the auto-sync interval has run out, otherwise a local save about once a minute.
 * Each transaction is tagged with the next save count, so a successful cloud save can drop the
 * ones it covered from the front of the queue. The saveToCloudInProgress and
 * asyncSaveToCloudScheduled flags keep cloud saves from overlapping, and a PlayerPrefs key lets an
 * interrupted rewarded video be granted on a later run.
 */
namespace Melnovia {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnbiasedTimeManager;

    /// <summary>
    /// Handles user data, transactions and locally stored inventory.
    /// </summary>
    public class DataManager : MonoBehaviour {
        /// <summary>
        /// PlayerPrefs key for the last cloud sync time, stored as a string because PlayerPrefs has
        /// no double type.
        /// </summary>
        private const string LAST_SYNC_KEY = "LastSync";
        /// <summary>
        /// PlayerPrefs key that holds the RewardId of a video that was started and not yet
        /// resolved; its presence on a later frame means the video callback never ran.
        /// </summary>
        private const string STARTED_VIDEO_KEY = "StartedVideo";
        private const string GAME_FILENAME = "save.dat";
        /// <summary>
        /// Seconds that must pass since the last save before a pause or focus loss triggers another
        /// synchronous local save.
        /// </summary>
        private const float MIN_SAVE_DELAY = 1f;
        /// <summary>
        /// Seconds between periodic local saves in Update when no cloud save was started that
        /// frame.
        /// </summary>
        private const float LOCAL_AUTO_SAVE = 60f;
        /// <summary>
        /// 48 hours, 172800 seconds: after this long without a sync, SecondsToForcedSync reaches 0
        /// and SyncRequired becomes true.
        /// </summary>
        private const double MAX_SYNC_DELAY = 48 * 60 * 60d;
        /// <summary>
        /// 24 hours, 86400 seconds: once this has passed since the last sync, SecondsToAutoSync
        /// turns negative and Update starts a cloud save even without pending transactions.
        /// </summary>
        private const double AUTO_SYNC_DELAY = 24 * 60 * 60d;

        /// <summary>
        /// Data for currently loggedin user
        /// </summary>
        public DataModel CurrentData;
        
        /// <summary>
        /// Sibling components, fetched or added in Start; they must exist before any load, save or
        /// promo call.
        /// </summary>
        private PlatformManager platformManager;
        private LocalDataProvider localDataProvider;
        private RemoteDataProvider remoteDataProvider;
        private PromotionManager promotionManager;

        /// <summary>
        /// Seconds since the last local or cloud save, grown by Time.deltaTime in Update and reset
        /// to 0 by each local save.
        /// </summary>
        private float timeSinceLastSave;
        /// <summary>
        /// True from the moment SaveToCloud passes its guard until its local or remote callback
        /// finishes; while set, further SaveToCloud calls only mark transactions as pending.
        /// </summary>
        private bool saveToCloudInProgress;
        /// <summary>
        /// Set by saveToCloudWhenReady while it waits, so Update and other callers do not start
        /// their own cloud save in between.
        /// </summary>
        private bool asyncSaveToCloudScheduled;
        /// <summary>
        /// True when logged transactions still need a cloud save; Update uses it, together with
        /// ReadyForSave, to start SaveToCloud.
        /// </summary>
        private bool shouldSaveTransactions;
        /// <summary>
        /// True between StartRewardedVideo and its ad callback, so Update does not treat the stored
        /// video key as an interrupted video.
        /// </summary>
        private bool videoInProgress;
        /// <summary>
        /// Backing field for LastSyncTime; Start and SyncCompleteAfterFail write it directly, which
        /// skips writing to PlayerPrefs.
        /// </summary>
        private double lastSyncTime;
        /// <summary>
        /// Set while loading when the local file held no save data; lets Update read the cloud-save
        /// setting from remote config even for a guest.
        /// </summary>
        private bool isNewPlayer;
        /// <summary>
        /// Becomes true once UseCloudSave has been read from remote config, so Update does not read
        /// it again until ClearData resets it.
        /// </summary>
        private bool useCloudSaveRead;

        /// <summary>
        /// Rewards that can be granted after a video, at most one per RewardId because
        /// RegisterVideoReward replaces existing entries.
        /// </summary>
        private List<VideoReward> VideoRewards = new List<VideoReward>();

        /// <summary>
        /// Whether data has been loaded from local (and cloud if activated) 
        /// </summary>
        public bool DataLoaded { get; private set; }

        /// <summary>
        /// Whether the current user uses saving to cloud
        /// </summary>
        public bool UseCloudSave { get; private set; }

        /// <summary>
        /// Whether the game is currently in a context where saving data doesn't hurt
        /// </summary>
        public bool ReadyForSave { get; internal set; }

        /// <summary>
        /// Whether an upcoming cloud safe is planned
        /// </summary>
        public bool IsWaitingForSave { get { return shouldSaveTransactions; } }

        /// <summary>
        /// Whether a cloud save is currently in progress
        /// </summary>
        public bool SaveInProgress { get { return saveToCloudInProgress; } }

        /// <summary>
        /// Last error message response from cloud save
        /// </summary>
        public string LastCloudSaveError { get; private set; }

        /// <summary>
        /// If enough time is passed without sycing to the cloud, sync again
        /// </summary>
        public bool SyncRequired { get { return UseCloudSave && SecondsToForcedSync <= 0; } }

        /// <summary>
        /// Returns the remaining time until a forced cloud sync
        /// </summary>
        public double SecondsToForcedSync { get { return Math.Max(MAX_SYNC_DELAY - (UseCloudSave ? UnbiasedTime.Instance.timeInSeconds - LastSyncTime : 0), 0); } }

        /// <summary>
        /// Returns the remaining time until a soft cloud sync
        /// </summary>
        public double SecondsToAutoSync { get { return Math.Min(AUTO_SYNC_DELAY, MAX_SYNC_DELAY) - (UseCloudSave ? UnbiasedTime.Instance.timeInSeconds - LastSyncTime : 0); } }
        
        /// <summary>
        /// Timestamp of the last sync with the cloud
        /// </summary>
        public double LastSyncTime {

            // The setter also persists the value, so assigning LastSyncTime survives a restart and
            // Start can read it back.
            get { return lastSyncTime; }
            set {
                lastSyncTime = value;
                PlayerPrefs.SetString(LAST_SYNC_KEY, value.ToString());
            }
        }

        /// <summary>
        /// Unity start
        /// </summary>
        public void Start() {
            // Saving stays blocked until other code sets ReadyForSave, so nothing is written
            // before data has loaded.
            ReadyForSave = false;
            // Reuses each sibling component if present, otherwise adds one, so the manager works
            // on a bare GameObject.
            localDataProvider = GetComponent<LocalDataProvider>() ?? gameObject.AddComponent<LocalDataProvider>();
            remoteDataProvider = GetComponent<RemoteDataProvider>() ?? gameObject.AddComponent<RemoteDataProvider>();
            platformManager = GetComponent<PlatformManager>() ?? gameObject.AddComponent<PlatformManager>();
            promotionManager = GetComponent<PromotionManager>() ?? gameObject.AddComponent<PromotionManager>();
            // Restores the last sync time written by the LastSyncTime setter; with no key the time
            // is 0, so with cloud save on both sync timers start out expired.
            lastSyncTime = PlayerPrefs.HasKey(LAST_SYNC_KEY) ? Double.Parse(PlayerPrefs.GetString(LAST_SYNC_KEY)) : 0;
            // Initial cloud-save choice comes from the remote provider; Update may later replace
            // it with a remote config value.
            UseCloudSave = remoteDataProvider.UseCloudSave;
        }

        /// <summary>
        /// Unity updated, saves data if required
        /// </summary>
        public void Update() {
            // Counts frame time even before data is loaded, so the first periodic local save can
            // come soon after loading.
            timeSinceLastSave += Time.deltaTime;
            // Every save path below reads CurrentData, so nothing runs until loadAll has filled
            // it.
            if (DataLoaded) {

                // handle video reward if app died while playing
                if (!videoInProgress && PlayerPrefs.HasKey(STARTED_VIDEO_KEY)) {
                    // A stored video key with no video playing means the app quit during the ad;
                    // the reward is granted as a success on this run.
                    executeVideoReward(true);
                }

                // Negative only when cloud save is on and more than 24 hours have passed since
                // LastSyncTime, e.g. 90000 seconds gives 86400 - 90000 = -3600.
                bool autoSync = SecondsToAutoSync < 0;
                bool cloudSaveStarted = false;
                // Skips starting a save while one is running or while saveToCloudWhenReady is
                // waiting, which would otherwise make SaveToCloud fail at once.
                if (!saveToCloudInProgress && !asyncSaveToCloudScheduled) {
                    // An auto-sync does not need ReadyForSave here, but SaveToCloud itself still
                    // refuses when ReadyForSave is false and no user switch is in progress.
                    if ((ReadyForSave && shouldSaveTransactions) || autoSync) {
                        // No cloud save is tried while the unbiased clock reports failure, since
                        // sync times and transaction times come from it.
                        if (!UnbiasedTime.Instance.failed) {
                            // The callback only logs; the queue of transactions and the pending
                            // flag are kept up to date inside SaveToCloud.
                            SaveToCloud((localSaved, remoteSaved) => {
                                if (!localSaved && ReadyForSave)
                                    Debug.LogError("Local save failed!");
                                if (UseCloudSave && platformManager.LoggedIn && !remoteSaved && ReadyForSave)
                                    Debug.LogWarning("Remote save failed. " + CurrentData.LoggedTransactions.Count + " transactions will be stored locally for a later save");
                            });
                            // Marks that SaveToCloud was called this frame, so the periodic local
                            // save below does not also run.
                            cloudSaveStarted = true;
                        }
                    }
                }

                // Periodic local save when no cloud save was started this frame, for example with
                // 61 seconds since the last save and ReadyForSave true.
                if (!cloudSaveStarted && timeSinceLastSave > LOCAL_AUTO_SAVE && ReadyForSave) {
                    // Writes the save, the transaction queue, the items and Base to the local
                    // file; errors are only logged and timeSinceLastSave is still reset.
                    localDataProvider.SaveData(GAME_FILENAME, CurrentData.Savedata, CurrentData.LoggedTransactions, CurrentData.Items, CurrentData.Base, (error, zippedData) => {
                        if (!String.IsNullOrEmpty(error))
                            Debug.Log("Local save error: " + error);
                    });
                    timeSinceLastSave = 0;
                }
            }

            // Reads the remote cloud-save setting once for a new player or a non-guest; the
            // isNewPlayer flag from loading lets a new guest through as well.
            if ((isNewPlayer || !platformManager.IsGuest) && !useCloudSaveRead) {
                // Only a false UseCloudSave is replaced, and only after the remote constants are
                // ready; while it is true the read is skipped and useCloudSaveRead stays false.
                if (!UseCloudSave && Constants.Instance.Ready) {
                    // set from remote config
                    UseCloudSave = Constants.Instance.GetRemoteBool(Constants.Type.UseCloudSave.ToString(), true, true);
                    Debug.Log("Use CloudSave for new player: " + UseCloudSave);
                    isNewPlayer = false;
                    useCloudSaveRead = true;
                }
            }
        }
        /// <summary>
        /// Synchronous local save used when the app pauses, loses focus or a cloud save fails; it
        /// does nothing before data is loaded.
        /// </summary>
        private void syncLocalSave() {
            if (DataLoaded) {
                Debug.Log("Local save started...");
                localDataProvider.SyncSaveData(GAME_FILENAME, CurrentData.Savedata, CurrentData.LoggedTransactions, CurrentData.Items, CurrentData.Base);
                Debug.Log("Local save done");
                timeSinceLastSave = 0;
            }
        }

        /// <summary>
        /// Unity pause callback
        /// </summary>
        /// <param name="pause"></param>
        private void OnApplicationPause(bool pause) {
            // Saves when the app is paused, but only if saving is allowed and at least a second
            // has passed since the last save, so a pause right after a save does not write again.
            if (pause && ReadyForSave && timeSinceLastSave > MIN_SAVE_DELAY)
                syncLocalSave();
        }

        /// <summary>
        /// Unity focus callback
        /// </summary>
        /// <param name="focus"></param>
        private void OnApplicationFocus(bool focus) {
            // Same rule as the pause callback, for losing focus; pause and focus loss often arrive
            // together, and the one-second delay keeps it to one write.
            if (!focus && ReadyForSave && timeSinceLastSave > MIN_SAVE_DELAY)
                syncLocalSave();
        }

        // load all data from cloud/local
        private IEnumerator loadAll<GameData>() where GameData : new() {
            // Set only when the local file held a save of the requested CoreData type; without
            // one, a non-guest gets an immediate cloud save after loading.
            bool saveFound = false;
            DataModel model = new DataModel();

            // save
            localDataProvider.LoadData<CoreData<GameData>>(GAME_FILENAME, (error, tempDataModel, inventory) => {
                // Each field gets a default when missing, so after this callback Savedata,
                // LoggedTransactions and Items are never null, which the wait loop below relies
                // on.
                model.Savedata = tempDataModel.Savedata as CoreData<GameData> ?? new CoreData<GameData>();
                model.LoggedTransactions = tempDataModel.LoggedTransactions ?? new List<Transaction>();
                model.Items = inventory ?? new Dictionary<string, InventoryItem>();
                model.Base = tempDataModel.Base;
                saveFound = (tempDataModel.Savedata as CoreData<GameData>) != null;
                // Transactions still queued from an earlier session mark a cloud save as pending
                // right away.
                shouldSaveTransactions = model.LoggedTransactions.Count > 0;
                // Stays null only for a new player, letting Update read the cloud-save setting
                // from remote config for this player even as a guest.
                isNewPlayer = tempDataModel.Savedata == null;
            });

            // metadata
            localDataProvider.LoadTransactionDefinitions(definitions => {
                // Each definition is stored under its id, and the key is copied into TransactionId
                // so lookups by tag can return the id.
                foreach (var def in definitions) {
                    def.Value.TransactionId = def.Key;
                    // Gives every definition a cost object, so code that reads Cost.StartAmount or
                    // Cost.Type does not have to check it.
                    if (def.Value.Cost == null)
                        def.Value.Cost = new TransactionDefinition.TransactionCost();
                    // normalize random results
                    if (def.Value.RandomResults != null && def.Value.RandomResults.Count > 0) {
                        // Each random result is either a list of weighted entries or a map of tag
                        // weights; weights are scaled so they add up to 1 for the rolls in
                        // ExecuteTransactionAsync.
                        for (int i = 0; i < def.Value.RandomResults.Count; i++) {
                            var res = def.Value.RandomResults[i];
                            bool isChances = res.Chances != null && res.Chances.Count > 0;
                            bool isTags = res.Tags != null && res.Tags.Count > 0;
                            // Weighted entries: each NormalizedChance is its Chance over the sum,
                            // e.g. chances 1 and 3 give 0.25 and 0.75.
                            if (isChances) {
                                float total = 0;
                                for(int j=0; j<res.Chances.Count; j++) { 
                                    total += res.Chances[j].Chance;
                                }
                                for (int j = 0; j < res.Chances.Count; j++) {
                                    res.Chances[j].NormalizedChance = res.Chances[j].Chance / total;
                                }
                            } else {
                                // Tag weights are replaced by a new dictionary of normalized
                                // values, e.g. weights 2 and 6 become 0.25 and 0.75.
                                float total = 0;
                                var normTags = new Dictionary<string, float>();
                                foreach (var tag in res.Tags) {
                                    total += tag.Value;
                                    normTags.Add(tag.Key, 0);
                                }
                                foreach (var tag in res.Tags) {
                                    normTags[tag.Key] = tag.Value / total;
                                }
                                res.Tags = normTags;
                            }
                        }
                    }
                }
                // Set last, so the wait loop below only goes on once every definition has been
                // normalized.
                model.AvailableTransactions = definitions;
            });

            // wait for save and metadata
            while (model.Savedata == null || 
                model.AvailableTransactions == null || model.LoggedTransactions == null || model.Items == null ||
                !platformManager.LoggedIn) {

                // Waits a frame at a time until both load callbacks have filled the model and the
                // platform reports a login.
                yield return 1;
            }

            // CurrentData is published before DataLoaded is set, so Update does not save while the
            // random transactions below are still being rolled back.
            CurrentData = model;
            // Walks the queue from the end; queued transactions whose definition has random
            // results never got their outcome, so each is undone before play continues.
            for (int i = CurrentData.LoggedTransactions.Count - 1; i >= 0; i--) {
                var transaction = CurrentData.LoggedTransactions[i];

                if (CurrentData.AvailableTransactions.ContainsKey(transaction.TransactionId)) {
                    var definition = GetTransactionDefinition(transaction.TransactionId);
                    if (definition.RandomResults != null && definition.RandomResults.Count > 0) {
                        // Rolls back the last queued entry with this id and empty Info, adding one
                        // unit of the item back.
                        rollbackAsyncTransaction(transaction.TransactionId);
                    }
                }
            }
            // From here on Update saves and grants interrupted video rewards.
            DataLoaded = true;

            // A non-guest without a local save gets a cloud save at once, so the fresh save is
            // written locally and, where possible, remotely.
            if (!saveFound && !MelnoviaMain.Instance.PlatformManager.IsGuest) {
                SaveToCloud((local, remote) => {
                    Debug.Log("sync after missing local save "+local+", "+remote);
                });
            }
        }

        /// <summary>
        /// Loads data from cloud (& local)
        /// </summary>
        /// <typeparam name="GameData"></typeparam>
        public void LoadAll<GameData>() where GameData : new() {
            // Loading runs as a coroutine because it waits across frames for the data callbacks
            // and for a login.
            StartCoroutine(loadAll<GameData>());
        }

        /// <summary>
        /// Forcefully syncs to cloud
        /// </summary>
        /// <param name="doneCallback"></param>
        public void SaveToCloud(Action<bool, bool> doneCallback) {
            // A save already running or scheduled, or saving not allowed outside a user switch,
            // only marks transactions as pending and reports failure for both local and remote.
            if (saveToCloudInProgress || asyncSaveToCloudScheduled || !ReadyForSave && !MelnoviaMain.Instance.UserSwitchInProgress) {
                shouldSaveTransactions = true;
                doneCallback(false, false);
                return;
            }

            // Set before any callback, so a second call made from inside the callbacks takes the
            // early exit above.
            saveToCloudInProgress = true;

            var saveData = (CurrentData.Savedata as SerializedSaveType);
            // The save count is raised before writing, e.g. from 5 to 6; transactions logged
            // before this call carry a count of at most 6, later ones carry 7.
            long newSaveCount = saveData.SaveCount + 1;
            // Kept so a failed cloud save can compare it with the save's LastUpdateTime afterwards
            // and show the difference in a popup.
            double lastUpdateTimeBeforeSave = saveData.LastUpdateTime;
            saveData.SaveCount = newSaveCount;

            Debug.Log("Saving savegame and " + CurrentData.LoggedTransactions.Count + " transactions to cloud. SaveCount: " + newSaveCount
             + ", Time: " + lastUpdateTimeBeforeSave);

            // The local file is always written first; its zipped output is what goes to the cloud.
            localDataProvider.SaveData(GAME_FILENAME, CurrentData.Savedata, CurrentData.LoggedTransactions, CurrentData.Items, CurrentData.Base, (error, zippedData) => {
                // A local failure ends the save with both results false and does not try the
                // cloud.
                if (!String.IsNullOrEmpty(error)) {
                    Debug.Log("Local save error: " + error);
                    doneCallback(false, false);
                    saveToCloudInProgress = false;
                } else if (UseCloudSave && platformManager.LoggedIn && !platformManager.IsGuest && !UnbiasedTime.Instance.failed) {
                    remoteDataProvider.SaveToCloud(zippedData, errorMessage => {
                        LastCloudSaveError = errorMessage;

                        // Any non-empty error message counts as a failed remote save.
                        bool transactionsSaved = String.IsNullOrEmpty(errorMessage);
                        doneCallback(true, transactionsSaved);

                        // remove saved from queue
                        int removed = 0;
                        // Drops queued transactions from the front while their save count is at
                        // most the one just written; with newSaveCount 6, entries tagged 6 go and
                        // one tagged 7 stays for the next save.
                        while (transactionsSaved && CurrentData.LoggedTransactions.Count > 0 && CurrentData.LoggedTransactions[0].SaveCount <= newSaveCount) {
                            CurrentData.LoggedTransactions.RemoveAt(0);
                            ++removed;
                        }
                        // Read again from CurrentData so the comparison below uses the save as it
                        // is after the remote callback.
                        saveData = (CurrentData.Savedata as SerializedSaveType);

                        if (transactionsSaved) {
                            Debug.Log("Cloud save done. Validated " + removed + " transactions...");
                            // Only a successful cloud save moves LastSyncTime, which restarts both
                            // the auto-sync and forced-sync countdowns.
                            LastSyncTime = UnbiasedTime.Instance.timeInSeconds;
                        } else {
                            // On a remote failure the data is written locally right away, so the
                            // queue is kept on disk for the next try.
                            syncLocalSave();
                            double newSavesLastUpdate = saveData.LastUpdateTime;
                            // Positive when the save's LastUpdateTime is now earlier than before
                            // the save, e.g. 5000 before and 4400 after gives 600, shown as a time
                            // string in the popup.
                            double diff = lastUpdateTimeBeforeSave - newSavesLastUpdate;
                            Debug.Log("Time from server: " + newSavesLastUpdate + ", Diff: " + diff);
                            // The popup needs popups to be allowed, an error text without "Code 0"
                            // and a non-zero difference.
                            if (MelnoviaMain.Instance.IsReadyForInfoPopups && saveData != null && !errorMessage.Contains("Code 0") && diff != 0)
                                MelnoviaMain.Instance.ShowInfoPopup(InfoTypes.CLOUD_SYNC_FAILED, errorMessage, LocaHelper.AsTimeString((float)diff, true, false));
                        }
                        saveToCloudInProgress = false;
                        // Transactions that stay queued, because the save failed or they were
                        // logged during it, keep the next cloud save pending.
                        shouldSaveTransactions = CurrentData.LoggedTransactions.Count > 0;
                    });
                } else {
                    // Local save worked but no cloud save was possible, so the local result is
                    // true and the remote result false.
                    doneCallback(true, false);
                    saveToCloudInProgress = false;
                    // Transactions stay pending only when there are some and a cloud save could
                    // happen later, so a guest or a player without cloud save does not keep
                    // triggering Update.
                    shouldSaveTransactions = CurrentData.LoggedTransactions.Count > 0 && UseCloudSave && platformManager.LoggedIn;
                }
            });
            // Runs as soon as SaveData returns, whether or not its callback has already run.
            Tracking.SetUserProperty("SecondsSinceStart", saveData.LastUpdateTime.ToString());
        }

        /// <summary>
        /// Register new user, or update identifiers
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="identId"></param>
        /// <param name="updateOnly"></param>
        /// <param name="doneCallback"></param>
        public void Register(string deviceId, string identId, bool updateOnly, Action<string, string> doneCallback) {
            // Registration needs saving to be allowed and the remote constants to be ready;
            // otherwise the callback, if one is given, gets two nulls.
            if (ReadyForSave && Constants.Instance.Ready) {
                string userBucket = Constants.Instance.GetRemoteString("UserBucket", true, true);
                remoteDataProvider.Register(deviceId, identId, userBucket, updateOnly, doneCallback);
            } else if (doneCallback != null) {
                doneCallback(null, null);
            }
        }

        /// <summary>
        /// Gets metadata of a transaction by id
        /// </summary>
        /// <param name="transactionId"></param>
        /// <returns></returns>
        public TransactionDefinition GetTransactionDefinition(string transactionId) {
            // The dictionary indexer throws KeyNotFoundException for an unknown id, so callers
            // must use ids present in the loaded definitions.
            return CurrentData.AvailableTransactions[transactionId];
        }

        /// <summary>
        /// Gets metadata for all transactions with a specific property
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        public TransactionDefinition[] GetTransactionDefinitionsWithProperty(string property) {
            // Definitions without a Properties dictionary are skipped instead of failing.
            return CurrentData.AvailableTransactions.Values.Where(e => e.Properties != null && e.Properties.ContainsKey(property)).ToArray();
        }

        /// <summary>
        /// Gets metadata for all transactions with a specific tag
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        public TransactionDefinition[] GetTransactionDefinitionsWithTag(string tag) {
            // Definitions without tags are skipped; ResultTag handling and tag rolls in
            // ExecuteTransactionAsync use this to find their targets.
            return CurrentData.AvailableTransactions.Values.Where(e => e.Tags != null && e.Tags.Contains(tag)).ToArray();
        }

        /// <summary>
        /// Gets metadata for all transactions containing ANY of the tags
        /// </summary>
        /// <param name="tags"></param>
        /// <returns></returns>
        public TransactionDefinition[] GetTransactionDefinitionsWithTags(List<string> tags) {
            // Collects the matches for each tag in turn; a definition carrying several of the tags
            // is added more than once before Distinct.
            var list = new List<TransactionDefinition>();
            for (int i = 0; i < tags.Count; i++) {
                var res = CurrentData.AvailableTransactions.Values.Where(e => e.Tags != null && e.Tags.Contains(tags[i]));
                list.AddRange(res);
            }
            // Distinct uses the type's default equality to drop the repeats, keeping the order in
            // which matches were first found.
            return list.Distinct().ToArray();
        }

        /// <summary>
        /// Gets number of seconds before next automated change on an inventory value
        /// </summary>
        /// <param name="itemName"></param>
        /// <returns></returns>
        public double GetTimeToNextChange(string itemName) {
            // The item name doubles as a transaction id, so every inventory item needs a
            // definition.
            var def = GetTransactionDefinition(itemName);
            double lastUpdate = 0;
            if (CurrentData.Items.ContainsKey(itemName)) {
                lastUpdate = CurrentData.Items[itemName].LastUpdate;
            }
            // The current amount, with time-based changes included, decides whether the item is
            // capped and whether the timer is still running.
            int amount = GetItemAmount(itemName);
            // Returns -1 when the item has no timed change or has reached its Min or Max in the
            // direction it moves.
            if (def.ChangeOverTime != null && !isCapped(amount, def)) {
                double transactionTime = (CurrentData.Savedata as SerializedSaveType).LastUpdateTime;
                double timePassedInTotal = transactionTime - lastUpdate;
                // With Timer 300, LastUpdate 1000 and save time 1720, 720 seconds have passed and
                // 720 % 300 = 120 of the current interval are gone, so 180 is returned.
                double timePassedForChange = timePassedInTotal % def.ChangeOverTime.Timer;
                return def.ChangeOverTime.Timer - timePassedForChange;
            }

            return -1;
        }

        /// <summary>
        /// Gets current amount of inventory item
        /// </summary>
        /// <param name="itemName"></param>
        /// <param name="secondsAgo"></param>
        /// <param name="transactionTime"></param>
        /// <returns></returns>
        public int GetItemAmount(string itemName, double secondsAgo = 0, double transactionTime = 0) {
            // A transaction time of 0 means the save's current LastUpdateTime, which is the clock
            // that all transactions use.
            if (transactionTime == 0) {
                transactionTime = (CurrentData.Savedata as SerializedSaveType).LastUpdateTime;
            }
            var def = GetTransactionDefinition(itemName);
            double lastUpdate = 0;
            
            int itemAmount;
            if (CurrentData.Items.ContainsKey(itemName)) {
                var item = CurrentData.Items[itemName];
                lastUpdate = item.LastUpdate;
                itemAmount = item.Amount;
            } else {
                // An item with no entry yet is worth its definition's starting amount, and its
                // LastUpdate counts as 0.
                itemAmount = def.Cost.StartAmount;
            }

            if (def.ChangeOverTime != null) {
                double changeTime = transactionTime - secondsAgo;
                double timePassedInTotal = changeTime - lastUpdate;
                // The cast applies to the elapsed seconds before the integer division, so only
                // whole intervals count, e.g. 720 / 300 = 2.
                int timePassedForChanges = (int)timePassedInTotal / def.ChangeOverTime.Timer;
                // Adds one Amount per full interval, e.g. 3 stored plus 2 intervals of +1 gives 5;
                // a negative Amount makes the item drain.
                itemAmount += timePassedForChanges * def.ChangeOverTime.Amount;

                // The result stays within Min and Max, so a long absence cannot push an item past
                // its limits.
                itemAmount = Mathf.Clamp(itemAmount, def.ChangeOverTime.Min, def.ChangeOverTime.Max);
            }

            return itemAmount;
        }
        /// <summary>
        /// True when the timed change cannot go on: a positive Amount at or above Max, a negative
        /// Amount at or below Min, or an Amount of 0.
        /// </summary>
        private bool isCapped(int amount, TransactionDefinition transaction) {
            return !(transaction.ChangeOverTime.Amount > 0 && amount < transaction.ChangeOverTime.Max ||
                transaction.ChangeOverTime.Amount < 0 && amount > transaction.ChangeOverTime.Min);
        }
        /// <summary>
        /// Adds amount, which may be negative, to an item at the given time, applying bonus items
        /// and auto-conversion; returns false only when the result would drop below zero.
        /// </summary>
        private bool changeItemAmount(string itemName, int amount, double transactionTime) {
            var def = GetTransactionDefinition(itemName);

            // Creates a missing item with its starting amount, so the lookup below and later reads
            // find an entry.
            if (!CurrentData.Items.ContainsKey(itemName)) {
                CurrentData.Items[itemName] = new InventoryItem() {
                    Type = itemName,
                    Amount = def.Cost.StartAmount
                };
            }
            var item = CurrentData.Items[itemName];

            // Works from the amount including time-based changes, which are folded into the stored
            // Amount below.
            int itemAmount = GetItemAmount(itemName, 0, transactionTime);
            // Refuses to go below zero, e.g. 2 held and -3 asked leaves the item unchanged and
            // returns false.
            if (itemAmount + amount < 0) {
                return false; // cannot remove more than is there
            }

            int calculatedAmount = 0;
            // Properties must be non-null here; AdditionalPercent names another item whose amount
            // is a percent bonus, with integer division, e.g. 7 at 50 percent adds 3.
            if (def.Properties.ContainsKey("AdditionalPercent")) {
                int percent = GetItemAmount(def.Properties["AdditionalPercent"], 0, transactionTime);
                calculatedAmount = amount * percent / 100;
            }
            if (def.Properties.ContainsKey("AdditionalAmount")) {
                // AdditionalAmount names another item whose whole amount is added on each change,
                // including removals.
                calculatedAmount += GetItemAmount(def.Properties["AdditionalAmount"], 0, transactionTime);
            }
            item.Amount = itemAmount + amount + calculatedAmount;

            // AutoApply turns the whole new amount into the Result item at once, e.g. 4 units with
            // Result Amount 10 adds 40 of Result.Type and sets this item to 0.
            if (def.Properties.ContainsKey("AutoApply") && def.Result != null) {
                string transId = def.Result.Type;
                var transDef = GetTransactionDefinition(transId);

                // The nested change's success is not checked.
                changeItemAmount(transId, item.Amount * def.Result.Amount, transactionTime);
                item.Amount = 0;
            }

            if (def.ChangeOverTime != null) {
                // While the item was not capped, LastUpdate moves back by the unfinished part of
                // an interval, e.g. time 1720, LastUpdate 1000, Timer 300 gives 1600, keeping the
                // 120 seconds already counted.
                if (!isCapped(itemAmount, def)) {
                    double lastUpdate = item.LastUpdate;
                    double timePassedInTotal = transactionTime - lastUpdate;
                    double timePassedForChange = timePassedInTotal % def.ChangeOverTime.Timer;
                    item.LastUpdate = transactionTime - timePassedForChange;
                } else {
                    // A capped item restarts its timer from this transaction, so time spent at the
                    // limit does not count toward the next change.
                    item.LastUpdate = transactionTime;
                }
            }

            return true;
        }
        /// <summary>
        /// Applies a buy, a consume, or both to the local inventory and logs the transaction; on
        /// any failed step the earlier steps are undone and null is returned.
        /// </summary>
        private Transaction executeTransactionLocally(string transactionId, TransactionDefinition transactionDefinition, bool buy, bool consume, double transactionTime, int amount) {
            bool boughtSuccessfully = false;
            bool usedSuccessfully = false;

            if (buy) {
                // Paying comes first: Cost.Amount times amount is taken from the cost item, and
                // not having enough stops the transaction before anything has changed.
                var success = changeItemAmount(transactionDefinition.Cost.Type, -transactionDefinition.Cost.Amount * amount, transactionTime);
                if (!success) {
                    Debug.LogError("Amount to small to buy item: " + transactionDefinition.Cost.Type);
                    return null;
                }
                // The bought amount is added to the item named by the transaction id.
                boughtSuccessfully = changeItemAmount(transactionId, amount, transactionTime);
            }

            // Consume takes one unit per amount, or with ConsumeAll every unit held at the save's
            // current time.
            int consumedAmount = 1;
            if (consume) {
                if (transactionDefinition.Properties.ContainsKey("ConsumeAll")) {
                    consumedAmount = GetItemAmount(transactionId);
                }
                usedSuccessfully = changeItemAmount(transactionId, -consumedAmount * amount, transactionTime);
                if (!usedSuccessfully) {
                    Debug.LogError("No item to consume: " + transactionId);
                    // Compensating changes undo the buy and the consume, in reverse order, and
                    // refund the cost, so a failed transaction leaves the inventory as it was.
                    if (boughtSuccessfully)
                        changeItemAmount(transactionId, -amount, transactionTime);
                    if (buy)
                        changeItemAmount(transactionDefinition.Cost.Type, transactionDefinition.Cost.Amount * amount, transactionTime);
                    return null;
                }

                // With ResultTag and ResultValue set, consuming sets every item carrying that tag
                // to the given value instead of granting results.
                bool resultTag = transactionDefinition.Properties.ContainsKey("ResultTag") && transactionDefinition.Properties.ContainsKey("ResultValue");
                if (resultTag) {
                    var tag = transactionDefinition.Properties["ResultTag"];
                    // int.Parse throws if ResultValue is not an integer.
                    int setValue = int.Parse(transactionDefinition.Properties["ResultValue"]);

                    var subTransactions = GetTransactionDefinitionsWithTag(tag);
                    bool succeeded = true;
                    for (int i = 0; i < subTransactions.Length; i++) {
                        var transId = subTransactions[i].TransactionId;
                        // The change needed to reach the target, e.g. target 0 with 3 held gives
                        // -3; items already at the target are skipped.
                        int removeOrAdd = setValue - GetItemAmount(transId, 0, transactionTime);
                        if (removeOrAdd != 0) {
                            succeeded &= changeItemAmount(transId, removeOrAdd, transactionTime);
                        }
                    }

                    // A failed tagged change undoes the consume, the buy and the payment, but
                    // tagged items that already changed keep their new amounts.
                    if (!succeeded) {
                        Debug.LogError("Applying ResultTag failed: " + transactionId);
                        if (usedSuccessfully)
                            changeItemAmount(transactionId, consumedAmount * amount, transactionTime);
                        if (boughtSuccessfully)
                            changeItemAmount(transactionId, -amount, transactionTime);
                        if (buy)
                            changeItemAmount(transactionDefinition.Cost.Type, transactionDefinition.Cost.Amount * amount, transactionTime);
                        return null;
                    }
                } else {
                    // result of the consume
                    var result = transactionDefinition.Result;
                    // Results start with Result, or with Results[0] when Result is null, and then
                    // go on through Results from index 1.
                    int index = 0;
                    if(result == null && transactionDefinition.Results != null) {
                        result = transactionDefinition.Results[index];
                    }
                    while (result != null) {
                        index++;
                        // Each result is multiplied by the transaction amount, e.g. Result Amount
                        // 5 with amount 3 adds 15.
                        bool rewardSuccess = changeItemAmount(result.Type, result.Amount * amount, transactionTime);
                        // A failed reward undoes the consume, the buy and the payment; rewards
                        // already granted in earlier rounds are kept.
                        if (!rewardSuccess) {
                            Debug.LogError("Item reward failed: " + transactionId);
                            if (usedSuccessfully)
                                changeItemAmount(transactionId, consumedAmount * amount, transactionTime);
                            if (boughtSuccessfully)
                                changeItemAmount(transactionId, -amount, transactionTime);
                            if (buy)
                                changeItemAmount(transactionDefinition.Cost.Type, transactionDefinition.Cost.Amount * amount, transactionTime);
                            return null;
                        }
                        if (transactionDefinition.Results != null && transactionDefinition.Results.Count > index) {
                            result = transactionDefinition.Results[index];
                        } else {
                            result = null;
                        }
                    }
                }
            }

            // Only a fully applied transaction is logged and queued for the cloud.
            return addTransactionAndSave(transactionId, buy, consume, transactionTime, amount);
        }
        /// <summary>
        /// Queues the transaction for the next cloud save without writing it; Update or SaveToCloud
        /// sends it later.
        /// </summary>
        private Transaction addTransactionAndSave(string transactionId, bool buy, bool consume, double transactionTime, int amount) {
            var saveData = (CurrentData.Savedata as SerializedSaveType);
            string userBucket = Constants.Instance.GetRemoteString("UserBucket", false, true);
            // The version string is the transactions version and the user bucket joined by "|".
            string version = Constants.Instance.GetInt(Constants.Type.TransactionsVersion) + "|" + userBucket;
            
            // Tagged with SaveCount + 1, the count the next cloud save will use, so that save
            // removes it from the queue when it succeeds.
            var transaction = new Transaction(transactionId, transactionTime, saveData.SaveCount + 1, version, buy, consume, amount);
            CurrentData.LoggedTransactions.Add(transaction);
            // Makes Update start a cloud save once ReadyForSave is true.
            shouldSaveTransactions = true;

            Tracking.TrackTransaction(transactionId, buy, consume);

            return transaction;
        }
        /// <summary>
        /// Undoes a random transaction whose outcome never arrived: it finds the last queued entry
        /// with this id and empty Info, adds one unit of the item back, and removes the entry from
        /// the queue.
        /// </summary>
        private void rollbackAsyncTransaction(string transactionId) {
            var transDef = GetTransactionDefinition(transactionId);
            // Only entries with null or empty Info are picked; the offline roll in
            // ExecuteTransactionAsync writes results into Info.
            var transaction = CurrentData.LoggedTransactions.LastOrDefault(e => e.TransactionId.Equals(transactionId) && String.IsNullOrEmpty(e.Info));

            if (transaction != null) {
                // Uses the stored timestamp so time-based changes are counted from when the
                // transaction ran.
                changeItemAmount(transactionId, 1, transaction.Timestamp);
                CurrentData.LoggedTransactions.Remove(transaction);
                Debug.Log("Rolback of transaction " + transactionId);
            }
        }

        /// <summary>
        /// Executes transaction locally and queues it for a cloud save
        /// </summary>
        /// <param name="transactionId"></param>
        /// <param name="buy"></param>
        /// <param name="consume"></param>
        /// <param name="amount"></param>
        /// <returns></returns>
        public Transaction ExecuteTransaction(string transactionId, bool buy, bool consume, int amount = 1) {
            // Transactions are timed with the save's LastUpdateTime, not the device clock.
            double transactionTime = (CurrentData.Savedata as SerializedSaveType).LastUpdateTime;
            var transDef = GetTransactionDefinition(transactionId);
            var transaction = executeTransactionLocally(transactionId, transDef, buy, consume, transactionTime, amount);
            return transaction;
        }

        /// <summary>
        /// Asynchronously syncs to cloud, executing transaction on server, with the possibility of random results
        /// </summary>
        /// <param name="transactionId"></param>
        /// <param name="buy"></param>
        /// <param name="consume"></param>
        /// <param name="randomRewardCallback"></param>
        public void ExecuteTransactionAsync(string transactionId, bool buy, bool consume, Action<TransactionDefinition.TransactionResult[]> randomRewardCallback) {
            // Always works on a single unit; random rewards are rolled locally without cloud save,
            // or read from the server's copy of the transaction with it.
            double transactionTime = (CurrentData.Savedata as SerializedSaveType).LastUpdateTime;
            var transDef = GetTransactionDefinition(transactionId);
            var transaction = executeTransactionLocally(transactionId, transDef, buy, consume, transactionTime, 1);
            // A transaction that could not be applied locally reports null and starts no save.
            if (transaction == null) {
                randomRewardCallback(null);
                return;
            }

            if (!UseCloudSave) {
                // Info starts empty so the rolled results can be appended; if nothing is rolled it
                // stays empty.
                transaction.Info = String.Empty;

                var randomResults = new TransactionDefinition.TransactionResult[transDef.RandomResults.Count];
                for (int i = 0; i < transDef.RandomResults.Count; i++) {
                    var randomRes = transDef.RandomResults[i];
                    bool isChances = randomRes.Chances != null && randomRes.Chances.Count > 0;

                    if (isChances) {
                        // Picks a weighted entry: with normalized chances 0.25 and 0.75 and a roll
                        // of 0.4, 0.4 - 0.25 = 0.15 is not below 0, and 0.15 - 0.75 is, so the
                        // second entry wins.
                        var rnd = UnityEngine.Random.Range(0, 1f);
                        TransactionDefinition.TransactionRandomResultEntry result = null;
                        // If the roll never drops below 0, the loop ends on the last entry, which
                        // is then used.
                        for (int j = 0; j < randomRes.Chances.Count; j++) {
                            result = randomRes.Chances[j];
                            rnd -= result.NormalizedChance;
                            if (rnd < 0)
                                break;
                        }
                        if (result != null) {
                            randomResults[i] = result;
                            Debug.Log("Rolled random chance reward: " + result.Amount + " " + result.Type);

                            changeItemAmount(result.Type, result.Amount, transactionTime);
                            // Builds Info as Type:Amount pairs joined by "|", the same format read
                            // back from the server's transaction below.
                            transaction.Info += result.Type + ":" + result.Amount + (i == transDef.RandomResults.Count - 1 ? String.Empty : "|");
                        }
                    } else {
                        // Picks a tag the same way, by subtracting normalized tag weights in the
                        // dictionary's order.
                        var rnd = UnityEngine.Random.Range(0, 1f);
                        string tag = null;
                        foreach (var chanceTag in randomRes.Tags) {
                            tag = chanceTag.Key;
                            rnd -= chanceTag.Value;
                            if (rnd < 0)
                                break;
                        }

                        if (!String.IsNullOrEmpty(tag)) {
                            var choices = GetTransactionDefinitionsWithTag(tag);
                            // The integer Random.Range excludes its upper bound, so any definition
                            // with the tag can be picked with equal odds.
                            var subIndex = UnityEngine.Random.Range(0, choices.Length);

                            var subTransDef = choices[subIndex];
                            var subRes = new TransactionDefinition.TransactionResult();
                            subRes.Type = subTransDef.TransactionId;
                            // A random result with Amount 0 grants one unit.
                            subRes.Amount = randomRes.Amount != 0 ? randomRes.Amount : 1;
                            randomResults[i] = subRes;
                            Debug.Log("Rolled random tag reward: " + subRes.Amount + " " + subRes.Type);

                            changeItemAmount(subRes.Type, subRes.Amount, transactionTime);
                            transaction.Info += subRes.Type + ":" + subRes.Amount + (i == transDef.RandomResults.Count - 1 ? String.Empty : "|");
                        }
                    }
                }
                randomRewardCallback(randomResults);
            } else {
                // With cloud save, the server decides the random outcome; the local transaction
                // keeps null Info until then, so rollbackAsyncTransaction can find it.
                StartCoroutine(saveToCloudWhenReady((local, remote) => {
                    if (!local || !remote) {
                        // A failed local or remote save undoes the consume and reports null.
                        rollbackAsyncTransaction(transaction.TransactionId);
                        randomRewardCallback(null);
                        return;
                    }
                    // The server's copy is matched by id, non-empty Info and a timestamp within
                    // one second of the local one.
                    var randomRes = CurrentData.TransactionsFromServer.FirstOrDefault(e => e.TransactionId.Equals(transaction.TransactionId) && !String.IsNullOrEmpty(e.Info) &&
                        Math.Abs(e.Timestamp - transaction.Timestamp) < 1);
                    if (randomRes == null) {
                        Debug.LogError("Random transaction from server not found!");
                        randomRewardCallback(null);
                        return;
                    }
                    // Parses Info such as "Gold:5|Gem:1" into Type and Amount pairs; int.Parse
                    // throws on a malformed amount.
                    var results = randomRes.Info.Split('|');
                    var networkResults = new TransactionDefinition.TransactionResult[results.Length];
                    for (int i = 0; i < results.Length; i++) {
                        var resSplit = results[i].Split(':');
                        var networkResult = new TransactionDefinition.TransactionResult();
                        networkResult.Type = resSplit[0];
                        networkResult.Amount = int.Parse(resSplit[1]);
                        networkResults[i] = networkResult;
                    }
                    randomRewardCallback(networkResults);
                }));

            }
        }
        /// <summary>
        /// Starts one cloud save after any running save has finished and reports its result; a
        /// second caller while one is waiting fails right away.
        /// </summary>
        private IEnumerator saveToCloudWhenReady(Action<bool, bool> callback) {
            if (asyncSaveToCloudScheduled) {
                callback(false, false);
            } else {
                asyncSaveToCloudScheduled = true;
                // Holds the flag while waiting, so Update does not start a save of its own in
                // between.
                yield return new WaitWhile(() => saveToCloudInProgress);
                // Cleared just before calling SaveToCloud, which refuses to run while the flag is
                // set.
                asyncSaveToCloudScheduled = false;

                bool saveToCloudDone = false;
                bool resLocal = false;
                bool resRemote = false;
                SaveToCloud((local, remote) => {
                    resLocal = local;
                    resRemote = remote;
                    saveToCloudDone = true;
                });
                // Set again while this save runs, so no other save starts until its callback has
                // been handled.
                asyncSaveToCloudScheduled = true;
                yield return new WaitWhile(() => !saveToCloudDone);
                asyncSaveToCloudScheduled = false;
                
                // retry if network error
                if (resLocal && !resRemote) {
                    Debug.LogWarning("Received error, try again");
                    // A save that worked locally but failed remotely is tried once more, and that
                    // attempt's result goes straight to the caller.
                    SaveToCloud(callback);
                } else {
                    callback(resLocal, resRemote);
                }
            }
        }

        /// <summary>
        /// Finds the registered reward for the stored video id, reports the result to it, grants
        /// its transaction on success, and clears the stored key.
        /// </summary>
        private void executeVideoReward(bool success) {

            string vid = PlayerPrefs.GetString(STARTED_VIDEO_KEY);
            for (int i = 0; i < VideoRewards.Count; i++) {
                var reward = VideoRewards[i];
                if (reward.RewardId.Equals(vid)) {
                    reward.OnAfterVideo(success);
                    if (success) {
                        // A reward without a transaction id only counts the view.
                        if (!String.IsNullOrEmpty(reward.TransactionId))
                            ExecuteTransaction(reward.TransactionId, false, true);
                        // Each successful video buys one AdsViewed item.
                        ExecuteTransaction("AdsViewed", true, false); // non critical, no return value needed
                    }

                    // Clearing the key stops Update from granting this video again.
                    PlayerPrefs.DeleteKey(STARTED_VIDEO_KEY);

                    if(!success && MelnoviaMain.Instance.IsReadyForInfoPopups)
                        MelnoviaMain.Instance.ShowInfoPopup(InfoTypes.VIDEO_FAILED, vid, reward.TransactionId);
                }
            }
        }
        /// <summary>
        /// Ad callback: clears the in-progress flag first, so Update treats the video as finished.
        /// </summary>
        private void onAfterVideo(bool success) {
            videoInProgress = false;
            executeVideoReward(success);
        }

        /// <summary>
        /// Starts a video and grants a video reward (if added via RegisterVideoReward)
        /// </summary>
        /// <param name="reward"></param>
        /// <returns></returns>
        public bool StartRewardedVideo(VideoReward reward) {
            // Returns false without changing anything when the placement has no ad ready.
            bool adAvailable = platformManager.IsAdAvailableForPlacement(reward.Placement);
            if (!adAvailable)
                return false;

            videoInProgress = true;
            platformManager.ShowAd(reward.Placement, onAfterVideo);
            // Stored so the reward can still be granted after a restart if the ad callback never
            // runs.
            PlayerPrefs.SetString(STARTED_VIDEO_KEY, reward.RewardId);

            return true;
        }

        /// <summary>
        /// Registers new or updates existing video reward
        /// </summary>
        /// <param name="reward"></param>
        public void RegisterVideoReward(VideoReward reward) {

            // RewardId is the key that the stored video id is matched against in
            // executeVideoReward.
            var alreadyExisting = VideoRewards.FirstOrDefault(e => e.RewardId.Equals(reward.RewardId));

            if (alreadyExisting != null) {        
                Debug.Log("Replacing existing video reward " + reward.RewardId);        
                VideoRewards.Remove(alreadyExisting);
            }

            VideoRewards.Add(reward);
        }

        /// <summary>
        /// Gamecenter authentication for identity switch 
        /// </summary>
        /// <param name="gameCenterPlayerId"></param>
        /// <param name="identityId"></param>
        /// <param name="gameCenterToken"></param>
        /// <param name="callback"></param>
        public void GameCenterAuth(string gameCenterPlayerId, string identityId, string gameCenterToken, Action<string, bool> callback) {
            // Runs the provider's authentication coroutine on this component, so it stops if this
            // component's coroutines are stopped.
            StartCoroutine(remoteDataProvider.DoGameCenterAuth(gameCenterPlayerId, identityId, gameCenterToken, callback));
        }

        /// <summary>
        /// Fakes successfull cloud sync
        /// </summary>
        public void SyncCompleteAfterFail() {
            // Writes the backing field, so the new sync time is not written to PlayerPrefs and
            // Start reads the older value on the next launch.
            lastSyncTime = UnbiasedTime.Instance.timeInSeconds;
        }

        /// <summary>
        /// Clears current user data (used when switching users)
        /// </summary>
        public void ClearData() {
            // Resets everything tied to the current user, so a new LoadAll starts from an empty
            // state.
            CurrentData = null;
            LastCloudSaveError = null;
            LastSyncTime = 0;
            // Clearing ReadyForSave and DataLoaded stops Update from saving until the next load
            // finishes.
            saveToCloudInProgress = shouldSaveTransactions = DataLoaded = ReadyForSave = false;
            localDataProvider.DeleteLocalSave(GAME_FILENAME);
            UnbiasedTime.Instance.SetTime(0);
            // Removes every PlayerPrefs key, including the sync time just written and any stored
            // video key.
            PlayerPrefs.DeleteAll();

            UseCloudSave = remoteDataProvider.UseCloudSave;
            // Lets Update read the cloud-save setting from remote config again for the next user.
            useCloudSaveRead = false;
        }

        /// <summary>
        /// Returns current promo and consumes it if applicable
        /// </summary>
        /// <returns></returns>
        public string GetCurrentPromo(string promoProperty = null) {
            // Returns null when there is no save, saving is not allowed, or the promo is not a
            // known transaction id.
            var saveData = CurrentData != null ? CurrentData.Savedata as SerializedSaveType : null;
            if (saveData == null || !ReadyForSave)
                return null;

            var promo = promotionManager.GetCurrentPromo(saveData, promoProperty);
            // Only promos that match a loaded transaction definition are returned, so callers can
            // run them as transactions.
            if (promo == null || !CurrentData.AvailableTransactions.ContainsKey(promo))
                return null;

            return promo;
        }

        /// <summary>
        /// Returns remaining time in active promotion
        /// </summary>
        /// <param name="promoName"></param>
        /// <returns></returns>
        public float GetRemainingPromoTime(string promoName = null) {
            // Returns 0 when no save is loaded; otherwise the promotion manager's value is cast to
            // float.
            var saveData = CurrentData != null ? CurrentData.Savedata as SerializedSaveType : null;
            if (saveData == null)
                return 0;

            return (float)promotionManager.GetRemainingPromoTime(saveData, promoName);
        }

        /// <summary>
        /// Returns remaining time until promotion start (i.e. negative for running promotions)
        /// </summary>
        /// <param name="promoName"></param>
        /// <returns></returns>
        public float GetTimeToPromoStart(string promoName) {
            // With no save, 0 is returned, which looks the same as a promo that is just starting.
            var saveData = CurrentData != null ? CurrentData.Savedata as SerializedSaveType : null;
            if (saveData == null)
                return 0;

            return (float)promotionManager.GetTimeToPromoStart(saveData, promoName);
        }

        /// <summary>
        /// Manually consumes a promo
        /// </summary>
        /// <param name="promoName"></param>
        /// <param name="inactiveToo"></param>
        public void ConsumePromo(string promoName, bool inactiveToo=false) {
            // Does nothing when no save is loaded.
            var saveData = CurrentData != null ? CurrentData.Savedata as SerializedSaveType : null;
            if (saveData == null)
                return;

            promotionManager.ConsumePromo(saveData, promoName, inactiveToo);
        }

        /// <summary>
        /// Checks whether a promo had been seen
        /// </summary>
        /// <param name="promoName"></param>
        /// <returns></returns>
        public bool HadPromo(string promoName) {
            // Reports false when no save is loaded.
            var saveData = CurrentData != null ? CurrentData.Savedata as SerializedSaveType : null;
            if (saveData == null)
                return false;

            return promotionManager.HadPromo(saveData, promoName);
        }
    }
}
