/*
 * Runs the game's startup as a state machine. Each GameLoadingState maps to one StateImpl built in
 * Awake. TransitionTo calls LeaveState on the old state, records the new one and calls its
 * EnterState, and Unity's Update forwards each frame's delta to the current state. Startup goes in
 * order: check Firebase dependencies, create the managers, load save data, wait for identity sync,
 * set up the game, build the view context, wait for privacy consent, then run. Running turns
 * unbiased clock time into game time steps. New games, server backups and privacy reconfirmation
 * re-enter the chain partway. The component also handles pause/resume, sync-required popups and
 * periodic revenue tracking.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Slash.Unity.DataBind.Core.Data;
using Slash.Unity.DataBind.Core.Presentation;
using UnityEngine;
using Application = UnityEngine.Application;



namespace Melnovia
{
    public abstract class MelnoviaMain<GameData> : MelnoviaMain, LoadingModel where GameData : new()
    {
        public ContextHolder GameContextHolder;
        public ContextHolder LoadingContextHolder;

        public GameInterface<GameData> Game;

        public bool IsSuspended = false;

        private RootContext gameContext;
        private LoadingContext loadingContext;

        /// <summary>
        /// Set for the first time in Start, which Unity runs before the first Update, so Update
        /// never sees it null.
        /// </summary>
        private StateImpl CurrentState;

        public GameLoadingState LoadingState { get; private set; }

        /// <summary>
        /// Saving is allowed only in RUNNING. Update copies this to DataManager each frame.
        /// </summary>
        public override bool IsReadyForSave { get { return this.LoadingState == GameLoadingState.RUNNING; } }

        public RootContext GameContext
        {
            get { return this.gameContext; }
            // Pushes the context into its holder so bound views pick it up. A null holder just
            // keeps the value locally.
            set
            {
                this.gameContext = value;
                if (this.GameContextHolder != null)
                {
                    this.GameContextHolder.Context = value;
                }
            }
        }

        public LoadingContext LoadingContext
        {
            get { return this.loadingContext; }
            set
            {
                this.loadingContext = value;
                if (this.LoadingContextHolder != null)
                {
                    this.LoadingContextHolder.Context = value;
                }
            }
        }

        private Dictionary<GameLoadingState, StateImpl> states =
            new Dictionary<GameLoadingState, StateImpl>();

        private abstract class StateImpl
        {
            protected MelnoviaMain<GameData> parent;
            public StateImpl(MelnoviaMain<GameData> parent)
            {
                this.parent = parent;
            }

            public virtual void EnterState()
            {

            }

            public virtual void LeaveState()
            {

            }

            public virtual void Update(float elapsed)
            {

            }
        }

        /// <summary>
        /// Waits for Firebase's dependency check to finish. Leaving this state creates the
        /// managers, so every later state can rely on DataManager and PlatformManager.
        /// </summary>
        private class CheckDependenciesState : StateImpl
        {
            private bool firebaseReady;

            public CheckDependenciesState(MelnoviaMain<GameData> parent) : base(parent)
            {
            }

            public override void EnterState()
            {
                // The callback only sets a flag. The transition happens on the next Update, which
                // runs in the normal frame loop.
                Firebase.CheckDependencies(() => firebaseReady = true);
            }

            public override void LeaveState()
            {
                this.parent.AfterDependenciesReady();
            }

            public override void Update(float elapsed)
            {
                this.parent.LoadingContext.Update(elapsed);
                if (this.firebaseReady)
                {
                    this.parent.TransitionTo(GameLoadingState.INIT_SCENE);
                }
            }
        }
        /// <summary>
        /// Goes straight on to loading after one frame, while the loading context keeps updating.
        /// </summary>
        private class InitSceneState : StateImpl
        {
            public InitSceneState(MelnoviaMain<GameData> parent) : base(parent)
            {
            }

            public override void Update(float elapsed)
            {
                this.parent.LoadingContext.Update(elapsed);

                this.parent.TransitionTo(GameLoadingState.WAIT_FOR_LOAD);
            }
        }
        private class WaitForLoadGameState : StateImpl
        {
            public WaitForLoadGameState(MelnoviaMain<GameData> parent) : base(parent)
            {
            }

            /// <summary>
            /// OnInitGameModel runs before the save is loaded. CreateNewGame re-enters here, so
            /// both steps repeat after the data is cleared.
            /// </summary>
            public override void EnterState()
            {
                this.parent.OnInitGameModel();
                this.parent.DataManager.LoadAll<GameData>();
            }

            public override void Update(float elapsed)
            {
                this.parent.LoadingContext.Update(elapsed);
                // Constants becomes Ready even when the fetch fails, so this waits only for the
                // fetch attempt to end, not for it to succeed.
                if (this.parent.DataManager.DataLoaded && Constants.Instance.Ready)
                {
                    this.parent.TransitionTo(GameLoadingState.SYNC_IDENTITY);
                }
            }
        }
        private class SyncIdentityGameState : StateImpl
        {
            public SyncIdentityGameState(MelnoviaMain<GameData> parent) : base(parent)
            {
            }

            public override void Update(float elapsed)
            {
                this.parent.LoadingContext.Update(elapsed);
                // SwitchUser raises the user switch flag, which keeps the game from being set up
                // until the flag is cleared.
                if (!this.parent.UserSwitchInProgress && !this.parent.PlatformManager.SyncInProgress)
                {
                    this.parent.TransitionTo(GameLoadingState.SETUP_GAME);
                }
            }
        }
        private class SetupGameState : StateImpl
        {
            /// <summary>
            /// The state object lives for the component's whole lifetime, so the outdated event is
            /// sent once per lifetime, not once per visit.
            /// </summary>
            private bool outdatedEventSent = false;

            public SetupGameState(MelnoviaMain<GameData> parent) : base(parent)
            {
            }

            public override void EnterState()
            {
                // Builds the game from the save before the first UpdateInit in Update.
                this.parent.LoadGameFromStorage();

                this.parent.tenjinSetup = parent.GetComponent<TenjinSetup>() ?? parent.gameObject.AddComponent<TenjinSetup>();
            }

            public override void Update(float elapsed)
            {
                this.parent.Game.UpdateInit();
                this.parent.LoadingContext.Update(elapsed);


                if (this.parent.Game.Initialized)
                {
                    // An outdated build stays here while UpdateInit keeps running. IsOutdated is
                    // checked again every frame, so a later remote change can still let it
                    // through.
                    if (!Constants.Instance.IsOutdated)
                    {
                        this.parent.TransitionTo(GameLoadingState.INIT_VIEW);
                    }
                    else if (!outdatedEventSent)
                    {
                        var properties = new Dictionary<string,object>();
                        properties["LocalVersion"] = Constants.Instance.GetFullVersion();
                        Tracking.TrackEvent("OutdatedVersion", properties);
                        outdatedEventSent = true;
                    }
                }
            }

        }

        private class InitViewState : StateImpl
        {
            public InitViewState(MelnoviaMain<GameData> parent) : base(parent)
            {
            }

            public override void EnterState()
            {
                this.parent.OnInitGameContext();
            }

            public override void Update(float elapsed)
            {
                // OnInitGameContext in EnterState must have set GameContext. Otherwise loading is
                // reported as failed, with user id "0" when none is known, and the app quits.
                if (this.parent.GameContext == null)
                {
                    var properties = new Dictionary<string, object>();
                    properties["UserId"] = this.parent.PlatformManager.UserId ?? "0";
                    Tracking.TrackEvent("LoadingFailed", properties);
                    PrivacyHelper.SendEmailToSupport("Game crash", "Unhandled loading error", null);
                    Application.Quit();
                } else
                {
                    this.parent.Game.UpdateInit();
                    this.parent.LoadingContext.Update(elapsed);


                    // Both the view context and the unbiased clock must be ready before privacy is
                    // checked, because the running state reads that clock.
                    if (this.parent.GameContext.Initialized && UnbiasedTimeManager.UnbiasedTime.Instance.initialized)
                    {
                        this.parent.TransitionTo(GameLoadingState.PRIVACY);
                    }
                }
            }
        }


        /// <summary>
        /// Holds the game until any item flagged "Privacy" is owned. With no such items it passes
        /// straight through.
        /// </summary>
        private class PrivacyState : StateImpl
        {
            TransactionDefinition[] privacyDefinitions;
            public PrivacyState(MelnoviaMain<GameData> parent) : base(parent)
            {
            }

            public override void EnterState()
            {
                privacyDefinitions = this.parent.DataManager.GetTransactionDefinitionsWithProperty("Privacy");
                // Can move on to RUNNING inside its own EnterState. The nested TransitionTo then
                // leaves this state at once.
                checkConsent();
            }

            void checkConsent()
            {
                for (var i = 0; i < privacyDefinitions.Length; i++)
                {
                    // Read with time 0, so this is the stored amount and not one taken at the
                    // current game time.
                    if (this.parent.DataManager.GetItemAmount(privacyDefinitions[i].TransactionId, 0d, 0d) > 0)
                    {
                        this.parent.TransitionTo(GameLoadingState.RUNNING);
                        break;
                    }
                }

                if (privacyDefinitions.Length == 0)
                {
                    this.parent.TransitionTo(GameLoadingState.RUNNING);
                }
            }

            public override void Update(float elapsed)
            {
                this.parent.Game.UpdateInit();
                this.parent.LoadingContext.Update(elapsed);


                checkConsent();
            }
        }

        private class RunningState : StateImpl
        {
            private double lastUpdateTime;
            private bool triggerCloudSave;

            public RunningState(MelnoviaMain<GameData> parent) : base(parent)
            {
            }

            public override void EnterState()
            {
                // Called once when play begins, after loading has allocated everything.
                GC.Collect();

                var saveData = this.parent.DataManager.CurrentData.Savedata as SerializedSaveType;

                this.lastUpdateTime = saveData.LastUpdateTime;
                Debug.Log("lastUpdateTime " + lastUpdateTime);
                this.parent.LoadingContext.Update(0);
                this.parent.GameContext.Update(0);
                // Runs one update at once so time passed since the last save is applied before the
                // first frame.
                this.Update(0);
            }

            public override void Update(float elapsed)
            {
                var data = this.parent.DataManager.CurrentData;
                var saveData = (data.Savedata as SerializedSaveType);

                Tracking.UpdateFirstAndUniqueDayTracking(saveData.LastUpdateTime);

                var currentTameInSeconds = UnbiasedTimeManager.UnbiasedTime.Instance.timeInSeconds;

                float timestep = 0;
                if (lastUpdateTime > 0)
                {
                    // Example: saved time 1000 and clock 1060 give a 60-second step. That covers
                    // the time away from the game in one step. With no saved time (0), the first
                    // step is 0.
                    timestep = (float)(currentTameInSeconds - lastUpdateTime);
                }

                if (timestep < 0)
                {
                    // A drop of more than 15 minutes, with cloud save in use, resets the clock to
                    // the saved time and asks for a cloud save. lastUpdateTime stays put, so later
                    // steps are measured from before the jump.
                    if (timestep < -15 * 60 && parent.DataManager.UseCloudSave)
                    {
                        if (!this.parent.DataManager.IsWaitingForSave)
                        {
                            Debug.LogWarning("Negative time step: " + timestep);
                            var properties = new Dictionary<string, object>();
                            properties["Timediff"] = timestep;
                            Tracking.TrackEvent("negative_time", properties);

                            UnbiasedTimeManager.UnbiasedTime.Instance.SetTime(saveData.LastUpdateTime);
                            triggerCloudSave = true;
                        }
                    }
                    else
                    {
                        // A small drop, or any drop without cloud save, is accepted: the reference
                        // time moves back. Example: 5000 to 4980 makes 4980 the new base.
                        lastUpdateTime = currentTameInSeconds;
                    }

                    timestep = 0; // Prevents overflow from going back in time.
                }
                else
                {
                    lastUpdateTime = currentTameInSeconds;
                }

                this.parent.Game.Update(timestep);
                this.parent.GameContext.Update(timestep);

                // The saved time never moves backwards, even when the clock was rewound.
                saveData.LastUpdateTime = Math.Max(lastUpdateTime, saveData.LastUpdateTime);

                // The cloud save waits until no other save is in progress. The popup appears only
                // when the callback's second flag is false and popups are allowed.
                if (triggerCloudSave && !this.parent.DataManager.SaveInProgress)
                {
                    this.parent.DataManager.SaveToCloud((local, remote) =>
                    {
                        if (!remote && this.parent.IsReadyForInfoPopups) 
                        {
                            this.parent.ShowInfoPopup(InfoTypes.CLOUD_SYNC_REQUIRED, "NegativeTimeStep");
                        }
                    });
                    
                    this.triggerCloudSave = false;
                }
            }
        }

        /// <summary>
        /// Every state object is created once here and reused on each re-entry, so per-state fields
        /// such as outdatedEventSent persist across visits.
        /// </summary>
        public void Awake()
        {
            base.Awake();

            this.states.Add(GameLoadingState.CHECK_DEPENDENCIES, new CheckDependenciesState(this));
            this.states.Add(GameLoadingState.INIT_SCENE, new InitSceneState(this));
            this.states.Add(GameLoadingState.WAIT_FOR_LOAD, new WaitForLoadGameState(this));
            this.states.Add(GameLoadingState.SYNC_IDENTITY, new SyncIdentityGameState(this));
            this.states.Add(GameLoadingState.SETUP_GAME, new SetupGameState(this));
            this.states.Add(GameLoadingState.INIT_VIEW, new InitViewState(this));
            this.states.Add(GameLoadingState.PRIVACY, new PrivacyState(this));
            this.states.Add(GameLoadingState.RUNNING, new RunningState(this));

            this.LoadingContext = new LoadingContext(this);


            Tracking.AddTrackingProvider(new Firebase());
            Tracking.AddTrackingProvider(new Answers());
        }

        public void AfterDependenciesReady()
        {
            Constants.Instance.RefreshRemoteConfig();

            UnbiasedTimeManager.UnbiasedTime.Instance.Initialize();

            this.PlatformManager = this.GetComponent<PlatformManager>() ?? this.gameObject.AddComponent<PlatformManager>();
            this.DataManager = this.GetComponent<DataManager>() ?? this.gameObject.AddComponent<DataManager>();
        }

        public void Start()
        {
            this.TransitionTo(GameLoadingState.CHECK_DEPENDENCIES);
        }


        /// <summary>
        /// Each frame: advance the current state, manage the sync-required popup, mirror save
        /// readiness to DataManager, and send revenue tracking on a timer.
        /// </summary>
        public void Update()
        {
            var timestep = Time.deltaTime;
            this.CurrentState.Update(timestep);

            // showSyncRequired keeps the popup from being shown again every frame. The popup is
            // hidden once DataManager no longer needs a sync.
            if (this.showSyncRequired)
            {
                if (!this.DataManager.SyncRequired)
                {
                    this.showSyncRequired = false;
                    this.ShowInfoPopup(InfoTypes.HIDE_INFO);
                }
            } else if (this.DataManager != null && this.DataManager.SyncRequired && this.IsReadyForInfoPopups && this.IsReadyForSave)
            {
                if (UnbiasedTimeManager.UnbiasedTime.Instance.failed)
                {
                    this.ShowInfoPopup(InfoTypes.CLOUD_SYNC_REQUIRED);
                    this.showSyncRequired = true;
                }
            }

            if (this.DataManager != null)
            {
                this.DataManager.ReadyForSave = IsReadyForSave;
            }

            this.timeToNextTenCentTracking -= timestep;
            if (this.timeToNextTenCentTracking < 0)
            {
                Tracking.SendNextTenCentRevenue();
                // After the first send, which comes about one second after start, sends repeat
                // about every half second.
                this.timeToNextTenCentTracking = 0.5f;
            }
        }

        
        /// <summary>
        /// An unregistered state throws on lookup. LoadingState is set before EnterState, so code
        /// that runs from EnterState already sees the new state, for example IsReadyForSave in
        /// RUNNING.
        /// </summary>
        public void TransitionTo(GameLoadingState state)
        {
            var newState = this.states[state];
            if (this.CurrentState != null)
            {
                this.CurrentState.LeaveState();
            }
            this.CurrentState = newState;
            this.LoadingState = state;
            newState.EnterState();
        }

        /// <summary>
        /// A save without a version passes the current version to InitFromSave. Example: a save
        /// stamped "1.4.2" loaded by "1.5.0" gets "1.4.2" and is then stamped "1.5.0".
        /// </summary>
        public void LoadGameFromStorage()
        {
            var data = this.DataManager.CurrentData.Savedata;
            var serializedData = data as CoreData<GameData>;
            var wrapper = serializedData.Wrapper;
            var gameData = wrapper.Game;
            var fullVersion = Constants.Instance.GetFullVersion();

            this.Game.InitFromSave(gameData, serializedData.Version ?? fullVersion);

            serializedData.Version = fullVersion;
        }

        public override SerializedSaveType DeserializeJson(string saveAsJsonString)
        {
            return JsonConvert.DeserializeObject<CoreData<GameData>.GameWrapper>(saveAsJsonString);
        }

        public override void OnGameReplacedWithServerBackup(MetaData meta, SerializedSaveType gameFromServer)
        {
            // The server copy is installed as the current save, the model is rebuilt, and setup
            // runs again, reloading from storage. This also clears the user switch flag that
            // SwitchUser set.
            var gameWrapper = (object)gameFromServer as CoreData<GameData>.GameWrapper;
            var currentData = this.DataManager.CurrentData.Savedata as CoreData<GameData>;
            currentData.Wrapper = gameWrapper;
            currentData.Meta = meta;
            Debug.LogWarning("Game replaced with server backup, reloading! " + LocaHelper.AsTimeString((float)gameWrapper.LastUpdateTime, true, false) + ", " + LocaHelper.AsTimeString((float)UnbiasedTimeManager.UnbiasedTime.Instance.timeInSeconds, true, false));
            this.OnInitGameModel();
            this.TransitionTo(GameLoadingState.SETUP_GAME);
            this.DataManager.SyncCompleteAfterFail();
            this.userSwitchInProgress = false;
        }

        /// <summary>
        /// Clears the data and re-enters loading, which rebuilds the model and loads data again.
        /// </summary>
        public override void CreateNewGame()
        {
            this.DataManager.ClearData();
            this.TransitionTo(GameLoadingState.WAIT_FOR_LOAD);
        }

        public override void SwitchUser()
        {
            this.userSwitchInProgress = true;
            this.CreateNewGame();
        }

        public abstract void OnInitGameModel();
        public abstract void OnInitGameContext();

        /// <summary>
        /// Re-enters PRIVACY, which checks consent again and blocks until an item flagged "Privacy"
        /// is owned.
        /// </summary>
        public override void ReConfirmPrivacy()
        {
            PrivacyHelper.SelectPrivacyOption(null);
            this.TransitionTo(GameLoadingState.PRIVACY);
        }

        public override void OnAfterSocialSignIn()
        {

        }

        public override bool IsReadyForInfoPopups
        {
            get
            {
                // Compares the enum by its declared order, so only states declared after INIT_VIEW
                // count as ready.
                return this.LoadingState > GameLoadingState.INIT_VIEW;
            }
        }

        public override bool UserSwitchInProgress
        {
            get
            {
                return this.userSwitchInProgress;
            }
        }

        /// <summary>
        /// Acts only on a real change. Focus and pause events can both arrive for one switch, and
        /// this check keeps them from being handled twice. Remote config is refreshed only when
        /// resuming while the game is running.
        /// </summary>
        void OnApplicationPause(bool pause)
        {
            if (IsSuspended != pause)
            {
                IsSuspended = pause;
                Debug.Log("OnSuspend: " + IsSuspended);
                if (GameContext != null)
                {
                    GameContext.OnSuspend(IsSuspended);
                }

                if (IsReadyForSave && !pause)
                {
                    Constants.Instance.RefreshRemoteConfig();
                }
            }
        }

        public void OnApplicationFocus(bool focus)
        {
            // Losing focus counts as a pause, so both Unity callbacks share one path.
            OnApplicationPause(!focus);
        }

        public override bool IsReadyToRegister
        {
            get
            {
                // Compares the state object, so registration is allowed only while the running
                // state is active.
                return base.IsReadyToRegister && CurrentState == states[GameLoadingState.RUNNING];
            }
        }

        bool showSyncRequired;
        bool userSwitchInProgress;

        /// <summary>
        /// Seconds until the next revenue tracking send. It starts at 1 and is reset to 0.5 after
        /// each send.
        /// </summary>
        float timeToNextTenCentTracking = 1;

        TenjinSetup tenjinSetup;
    }
}
