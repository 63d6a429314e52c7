/*
 * Acts as the persistent game singleton. It sets up logging, disk, network, frame-rate and screen
 * settings on Awake, then drives scene changes through a coroutine that shows a loading dialog,
 * slows time, saves player data and checks that the scene loaded. Pause, quit and delayed exit all
 * funnel into a shared flush of player data to the server and, where configured, an automatic
 * player logout. Update handles the session countdown, a one-off resolution drop, load-time
 * reporting and deferred disk-space warnings. A test robot mode swaps app settings, time scale and
 * audio pitch, and keeps the previous values so it can restore them later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using QuateVia;
using QuateVia.adventuremap;
using QuateVia.avatar;
using QuateVia.connection;
using QuateVia.files;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.player;
using QuateVia.playerselector;
using QuateVia.sound;
using QuateVia.ui;
using QuateVia.user;
using Prime31.GoKitLite;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace QuateVia
{
    /// <summary>
    /// Created only through CreateInstance, which attaches it to the persistent object and stores
    /// it in the inherited _instance.
    /// </summary>
    public class Ekapeli : Game
    {
        public bool testRobotActive { get; private set; }
        /// <summary>
        /// Applied to both TimeScale and Time.timeScale while the robot runs; values above 1 also
        /// raise the master pitch to match.
        /// </summary>
        public float robotTimeScale = 4.0f;

        /// <summary>
        /// Set by DiskSpaceWarning and consumed once by Update, which shows the dialog.
        /// </summary>
        private bool shouldWarnAboutDiskSpace = false;

        private FullScreenLoadAnim loadingDialogAnim;
        private GameObject _loadingDialogObj;

        /// <summary>
        /// Creates the loading canvas lazily, once, and keeps it across scene loads;
        /// loadingDialogAnim is only assigned here, so code must call this before touching that
        /// field.
        /// </summary>
        private GameObject GetLoadingDialog()
        {
            if (_loadingDialogObj == null)
            {
                _loadingDialogObj = Instantiate(Resources.Load("GUI/uGUI/WaitAnimationCanvas")) as GameObject;
                DontDestroyOnLoad(_loadingDialogObj);
                loadingDialogAnim = _loadingDialogObj.GetComponentInChildren<FullScreenLoadAnim>();
            }

            return _loadingDialogObj;
        }

        public static BoolDelegate cheatsToggledListener;
        private static bool _cheatsEnabled = false;

        /// <summary>
        /// The setter logs and notifies the listener on every assignment, even when the value does
        /// not change.
        /// </summary>
        public static bool CheatsEnabled
        {
            get {
                return _cheatsEnabled;
            }
            set {
                _cheatsEnabled = value;

                if (_cheatsEnabled)
                    Debug.Log("Cheats <color=green>enabled</color>");
                else
                    Debug.Log("Cheats <color=red>disabled</color>");

                if (cheatsToggledListener != null)
                {
                    cheatsToggledListener(_cheatsEnabled);
                }
            }
        }

        public static bool Elsano => true;

        /// <summary>
        /// Null until CreateInstance has run.
        /// </summary>
        public new static Ekapeli EkapeliInstance => (Ekapeli) _instance;
        
        static Ekapeli(){
        	gameState = GameState.Nothing;
        }

        public static string deviceName {get; set;}

        public static void CreateInstance()
        {
            // Repeated calls are ignored once an instance exists.
            if (_instance == null) {
                Initialize();
            }
         }
            
        private static void Initialize(){
            if (_instance != null) {
                if (IsDebugBuild) {
                    Debug.Log("<color=red>Trying to reinit Ekapeli</color>");
                }
                return;
            }
                   
            // AddComponent runs this component's Awake during the call when the persistent object
            // is active, so set-up happens before gameState becomes Initialized.
            _instance = PersistentObject.AddComponent<global::QuateVia.Ekapeli>();
            gameState = GameState.Initialized;
         }
        
        private void Start(){
            Debug.Log($"Build date: {VersionInfo.Instance.BuildDateString()}\n" +
                $"Platform: {VersionInfo.Instance.platform}\n" +
                $"Device type: {SystemInfo.deviceType}\n" +
                $"OS: {SystemInfo.operatingSystem}\n" +
                $"Device model: {SystemInfo.deviceModel}\n" +
                $"Version code: {VersionInfo.Instance.versionCode}\n");
        }
        private void Awake()
        {
            // Cache deviceName so it can be accessed in threads
            deviceName = SystemInfo.deviceName;

            // The error logger is attached and registered first, so log output from the rest of
            // Awake is captured.
            errorLogger = gameObject.AddComponent<ErrorLog>();
            LogCallbackHandler.RegisterLogCallback(errorLogger.LogHandler);

            ingame.GameHandler.CreateInstance();

            FileOperations.DiskFullListener += DiskSpaceWarning;
            DiskSpaceChecker.PerformDiskSpaceCheck();
            
            CheckConnection.Init();

            gameObject.AddComponent<QualityMonitor>();
            // Quality is never lowered automatically; only the screen-resolution check below can
            // reduce load on a weak device.
            QualityMonitor.Instance.AutomaticallyReduceQualityLevel = false;

            // -- Get the device's refresh rate and set the target frame rate

            int refreshRate = Screen.currentResolution.refreshRate;
        
            // Typical refresh rates are 30, 45, 60, 75, 90 and 120 FPS.
            // 59 frames or below counts as 60fps
            if (refreshRate <= 30 || refreshRate == 59)
            {
                // Examples: 24 or 30 become 60, 59 becomes 60, and 45, 75 or 120 are kept.
                refreshRate = 60; 
            }
        
            Application.targetFrameRate = refreshRate;
            Input.multiTouchEnabled = false;
            
            Screen.autorotateToLandscapeLeft = true;
            Screen.autorotateToLandscapeRight = true;
            Screen.autorotateToPortrait = false;
            Screen.autorotateToPortraitUpsideDown = false;

            if (IsMobile) {
                Debug.Log("Screen res: " + Screen.width + " x " + Screen.height);

                // For low-end devices, lower the resolution to make the game more performant.
                if (QualitySettings.GetQualityLevel() <= 1 && Mathf.Max(Screen.width, Screen.height) > 1920 && Mathf.Min(Screen.width, Screen.height) > 1080)
                {
                    // Only flagged here; the resolution change itself happens in the first Update.
                    // For example, 2560x1440 at quality 0 or 1 qualifies, while 1920x1080 does
                    // not, because both bounds must be exceeded.
                    lowerScreenResolution = true;
                }
            }

            // Used only to log whether the common data path could be resolved, and only in debug
            // builds.
            FileInfo commonDataFile = DataStorage.Instance.GetCommonFile(string.Empty);
            if (IsDebugBuild)
            {
                if (commonDataFile == null)
                {
                    Debug.LogError("Could not initialize common data path");
                }
                else
                {
                    Debug.Log("Common data path is " + commonDataFile.FullName);
                }
            }
            
            gameObject.AddComponent<Quatevia.debug.DebugCommands>();
        }

        private bool alreadyInitialized = false;
        private bool notifyDevelopersOfErrorsWas;
        private void OnEnable()
        {
            // A second OnEnable on the same object is only reported; the method performs no other
            // initialisation.
            if (alreadyInitialized)
            {
                Debug.LogError("You're probably seeing this because the code has been recompiled and Unity re-enabled all scripts. If you're seeing errors in the logs, this is the likely cause. Normally Ekapeli OnEnable should only ever be called once during the gameplay.");
            }
            alreadyInitialized = true;

        }

        private bool IsSceneChanging()
        {
            return gameState == GameState.ModuleChanging;
        }

        /// <summary>
        /// Rejects a repeat of the current scene within 5 seconds of its load unless force is set.
        /// A change requested during another change is logged as an error but still goes ahead.
        /// </summary>
        public override void ActivateModule(SceneName moduleType, bool force = false)
        {
            if (!force && _currentSceneName == moduleType && Time.timeSinceLevelLoad < 5)
            {
                Debug.LogWarning("Trying to activate the same scene twice in a short time");
                return;
            }
            
            if (IsSceneChanging())
            {
                Debug.Log("Current scene is: " + _currentSceneName + ", changing to: " + moduleType);
                Debug.LogError("Changing scene while changing scene!");
            }

            _currentSceneName = moduleType;
            CurrentSceneName = moduleType;
            
            string moduleStringName = moduleType.ToString();
            
            Debug.Log("Starting module " + moduleStringName);
            
            StartCoroutine(ActivateModuleAsync(moduleStringName));
        }
        
        /// <summary>
        /// Blocks input and GUI, announces the end of the current scene, shows the loading dialog
        /// and nearly freezes time. It then yields one frame with the dialog active before
        /// resetting GUI stacks and escape handlers, saving player data and loading the scene.
        /// Afterwards it restores time, input and state, whether or not the load succeeded.
        /// </summary>
        private IEnumerator ActivateModuleAsync(string sceneName)
        {
            sceneLoadStartTime = Time.realtimeSinceStartup;
            MenuManager.Instance.CloseAllMenus();
            GInput.inputEnabled = false;

            GUIHandler.SetGUIButtonsDisabled(true);

            InvokeSceneEnded();

            GetLoadingDialog().SetActive(true);
            loadingDialogAnim.InitializeShowTimer(0);

            Time.timeScale = 0.001f;
            
            gameState = GameState.ModuleChanging;
            
            yield return null;
            
            GUIHandler.ResetStacks(true);
            GInput.ClearEscapeHandlers(true);
            
            // Player data is written before the old scene unloads.
            PlayerDataSaver.Instance.SaveToDisk();
                
            AsyncOperation ao = SceneManager.LoadSceneAsync(sceneName);
            yield return ao;

            // Picks the first build-settings scene whose path contains the name; -1 means there
            // was no match.
            int requestedSceneIndex = -1;
            for (int i = 0; i < SceneManager.sceneCountInBuildSettings; i++) {
                if (SceneUtility.GetScenePathByBuildIndex(i).Contains(sceneName)) {
                    requestedSceneIndex = i;
                    break;
                }
            }
            
            // On failure the earlier GUI stacks and escape handlers are brought back and an error
            // dialog is shown. On success their backups are discarded.
            if (requestedSceneIndex == -1 || !VerifySceneIsLoaded(sceneName) )
            {
                GUIHandler.RestorePreviousStacks();
                GInput.RestorePreviousEscapeHandlers();

                Debug.LogError("Cannot start module " + sceneName + ", scene index: " + requestedSceneIndex);
                if (Application.isEditor)
                {
                    Debug.LogError("NOTE: Even though scenes may appear correct in the Editor Build Settings, you can run <b>QuateVia\\Build\\Include Scenes</b> and try again. Sometimes scenes are moved and the build settings list is not properly updated, even though it looks correct.");
                }

                MenuManager.Instance.ShowErrorDialog("Cannot start module", "Unable to start module <b>" + sceneName + "</b>! Seems it isn't included in this version of the game..", null);
            }
            else
            {
                GUIHandler.ClearPreviousStacksBackup();
                GInput.ClearPreviousEscapeHandlersBackup();
            }

            loadingDialogAnim.ShutDown();

            // Restores TimeScale rather than 1, so a running robot keeps its speed.
            Time.timeScale = TimeScale;

            
            InvokeSceneStarted(sceneName);
                                        
            GInput.inputEnabled = true;
            gameState = GameState.Started;
            
            if (testRobotActive)
            {
                HandleRobotSceneChange();
            }

            // Update logs the elapsed load time on the next frame, measured from
            // sceneLoadStartTime.
            ReportLoadTimeOnNextUpdate = true;

            Game.SetPaused(false);
        }

        /// <summary>
        /// Matches by name without regard to case and returns the loaded flag of the first match.
        /// Returns false when no open scene has that name.
        /// </summary>
        static bool VerifySceneIsLoaded(string sceneName)
        {
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                var scene = SceneManager.GetSceneAt(i);
                if (scene.name.EqualsIgnoreCase(sceneName))
                {
                    return scene.isLoaded;
                }
            }

            return false;
        }

        /// <summary>
        /// Reapplies robot settings after each scene change. If no level is running, it restarts
        /// robotLoopLevel; Generic levels are deep-copied first, so choosing the module changes
        /// only the copy and the stored loop level stays the same for the next round.
        /// </summary>
        private void HandleRobotSceneChange()
        {
            SetTestRobotActive(true);
            
            if (GameHandler.Instance.CurrentLevel == null && robotLoopLevel != null)
            {
                Debug.Log("Robot is looping level " + robotLoopLevel.FullName);
                if (robotLoopLevel.moduleSettings.gameModule == GameModuleType.Generic)
                {
                    GameLevel generatedCopy = robotLoopLevel.DeepCopy();
                    new DefaultGenericModuleChooser().ChooseGenericModule(generatedCopy);
                    GameHandler.Instance.StartLevel(generatedCopy);
                }
                else
                {
                    GameHandler.Instance.StartLevel(robotLoopLevel);
                }
            }
        }

        public bool InternetReachable()
        {
            return Application.internetReachability != NetworkReachability.NotReachable;
        }
        
        public static void ExitGame()
        {
            // Exited is set before anything else, so Update stops showing disk warnings during
            // shutdown.
            Exited = true;
            
            ApplicationExit.Exit();
            
            HandleQuit();
        }

        #region Event handlers
        
        private void OnApplicationQuit()
        {
            Exited = true;
            HandleQuit();
        }

        bool runInBackground;
        int sleepTimeout;
        private GameLevel robotLoopLevel;
        /// <summary>
        /// Every pause or resume stops any pending load-time report and records game time for
        /// analytics. A pause also pushes player data when servers are used, and a resume may log
        /// the player out.
        /// </summary>
        protected override void OnApplicationPause(bool pauseStatus)
        {
            base.OnApplicationPause(pauseStatus);
            
            ReportLoadTimeOnNextUpdate = false;
            PlayerHandler.ReportAnalyticsGameTime();
            
            if (pauseStatus && GameSettings.onlineSettings.useServers)
            {
                SendPlayerDataToServerInMainThread();
            }

            // ALWAYS CHECK PAUSE!
            // Since Unity is bad at this, and will always set pause to false when maximizing or restoring focus, regardless anything..
            HandleAutoPlayerExit(pauseStatus, PauseCause.Other);
        }

        #endregion   

        /// <summary>
        /// Acts only on resume (pauseValue false), once the finished pause is long enough.
        /// </summary>
        void HandleAutoPlayerExit(bool pauseValue, PauseCause cause)
        {
            if (!pauseValue
            && ShouldExitAfterCurrentPause())
            {
                Debug.Log("Game was paused for "+ModuleTime.instance.latestPauseTime.TotalMinutes+" minutes and we're logging the player out.");
                ExitPlayer();
                return;
            }
        }

        /// <summary>
        /// A timeout of 0 or less disables this check. For example, with a timeout of 10 minutes, a
        /// 12-minute pause with a player selected returns true.
        /// </summary>
        public bool ShouldExitAfterCurrentPause()
        {
            return GameSettings.generalSettings.gamePauseTimeoutMins > 0 
                   && QuateVia.player.PlayerHandler.IsPlayerSelected
                   && ModuleTime.instance.latestPauseTime.TotalMinutes > GameSettings.generalSettings.gamePauseTimeoutMins;
        }

        public void ExitPlayer()
        {
            // During a map change the exit is queued on the map selector instead of running now.
            if (AdventureMapLevelSelector.MapSceneIsChanging)
            {
                Debug.Log("Map is changing now, delaying autoexit..");
                AdventureMapLevelSelector.Instance.QueueExitAfterMapChange();
            }
            else
            {
                // Skipped entirely while a module change is in progress.
                if (IsSceneChanging()) return;

                var currentModule = GameModule.FindModule<BaseTrialGame>();
                if (currentModule != null)
                {
                    currentModule.AbortLevel();
                }

                PlayerSelector.StartPlayerSelector();
            }
        }

        /// <summary>
        /// Reached from both ExitGame and OnApplicationQuit.
        /// </summary>
        private static void HandleQuit()
        {
            Debug.Log("Game quitting");
            
            PlayerHandler.ReportAnalyticsGameTime();

            // - SERVER
            SendPlayerDataToServerInMainThread();

            var serverConn = FindObjectOfType<ConnectionShutDown>();
            if (serverConn) // make sure backup CheckQueue has run their thread
                Destroy(serverConn);
        }

        /// <summary>
        /// Sends only for a non-local user with a non-empty token and a reachable server. Both
        /// servers are forced single-threaded for the duration and switched back afterwards. When
        /// the server is unreachable, the method only logs.
        /// </summary>
        private static void SendPlayerDataToServerInMainThread()
        {
            if (GameSettings.onlineSettings.useServers && GameServer.hasInstance)
            {
                if (UserHandler.Instance.CurrentUser != null
                    && !UserHandler.Instance.CurrentUser.isLocal
                    && !String.IsNullOrEmpty(UserHandler.Instance.CurrentUser.AuthToken)
                    && !GameServer.Instance.ServerUnReachable()
                )
                {
                    GameServer.Instance.ForceSingleThreaded = true;
                    LogServer.Instance.ForceSingleThreaded = true;
                    
                    GraphoServerConnection.WaitForImportantSendsToComplete();

                    PlayerHandler.SendPlayerDataToServer(PlayerHandler.CurrentPlayer);

                    // Background fits here as well, can be quite unnecessary but shouldnt cause issues (unless backgrounds have changed since app launch)
                    if (UserHandler.Instance.CurrentUser != null)
                    {
                        UserHandler.Instance.CurrentUser.settings.SendToServer();
                    }
                    
                    GameServer.Instance.ForceSingleThreaded = false;
                    LogServer.Instance.ForceSingleThreaded = false;
                }
                else if (GameServer.Instance.ServerUnReachable())
                {
                    Debug.Log("Didn't send data on pause because we're probably offline.");
                }
            }
        }
        
        /// <summary>
        /// Exits once waitPredicate returns false. Uses the instance's coroutine, so it needs
        /// CreateInstance to have run.
        /// </summary>
        public static void ExitGameDelayed(Func<bool> waitPredicate, bool pauseDuringWait = true)
        {
            EkapeliInstance.StartCoroutine(EkapeliInstance.DelayedExitGameRoutine(waitPredicate, pauseDuringWait));
        }

        public static void ExitGameDelayed(float delay, bool pauseDuringWait = true)
        {
            // Uses real time, so pauses and time scale do not stretch the delay. For example, a
            // delay of 2 at 100 s waits while the clock is below 102 s.
            float waitTime = Time.realtimeSinceStartup + delay;
            Func<bool> waitPredicate = () => Time.realtimeSinceStartup < waitTime;
            ExitGameDelayed(waitPredicate, pauseDuringWait);
        }
        
        /// <summary>
        /// A null predicate exits at once. With pauseDuringWait, the game is paused, input is
        /// turned off and every Selectable found is made non-interactable until exit.
        /// </summary>
        IEnumerator DelayedExitGameRoutine(Func<bool> waitPredicate, bool pauseDuringWait = true)
        {
            if (waitPredicate != null)
            {
                if (pauseDuringWait)
                {
                    Game.SetPaused(true);
                    GInput.inputEnabled = false;
                    var selectables = FindObjectsOfType<Selectable>();
                    foreach (var selectable in selectables)
                    {
                        selectable.interactable = false;
                    }
                }

                while (waitPredicate())
                {
                    yield return null;
                }
            }

            ExitGame();
        }

		private bool lowerScreenResolution;
        private bool ReportLoadTimeOnNextUpdate;
        private float sceneLoadStartTime;
        
        public void Update()
        {
            if (QuateVia.player.PlayerHandler.IsPlayerSelected
                && GameSettings.generalSettings.maxSessionTime > 0
                && PlayerHandler.CurrentPlayerSessionTimes.SessionTimeRemaining >= 0)
            {
                // Counts down in unscaled time only while the value is at least 0, so it stops
                // after its first drop below zero.
                PlayerHandler.CurrentPlayerSessionTimes.SessionTimeRemaining -= Time.unscaledDeltaTime;
            }
            
			if (lowerScreenResolution)
			{
                // Scales each side by 0.75, so 2560x1440 becomes 1920x1080. The flag is cleared,
                // so this runs once.
                int w = Mathf.RoundToInt(Screen.width * 0.75f);
                int h = Mathf.RoundToInt(Screen.height*0.75f);

                Debug.Log(" - Using reduced screen resolution, lowering to "+w+" x "+h+"..");

                Screen.SetResolution(w, h, true);
				lowerScreenResolution = false;
			}

		    if (ReportLoadTimeOnNextUpdate)
		    {
		        ReportLoadTimeOnNextUpdate = false;
                ErrorLog.LogWithoutConsole($"Loading scene {SceneManager.GetActiveScene().name} took {Time.realtimeSinceStartup-sceneLoadStartTime}");
            }
            
            // Deferred to Update and held back while the next module is loading. It pauses, stops
            // coroutines on this component and the current module, halts tweens, then shows a
            // dialog whose callback exits the game.
            if (!Exited && shouldWarnAboutDiskSpace && !IsLoadingNextModule)
            {
                Debug.Log("Showing disk space warning");
                shouldWarnAboutDiskSpace = false;
                SetPaused(true);    
                StopAllCoroutines();
                var module = GameModule.FindModule();
                if (module != null)
                {
                    module.StopAllCoroutines();
                }
                if (GoKitLite.HasInstance)
                {
                    GoKitLite.instance.stopAllTweens(false);
                }
                MenuManager.Instance.ShowErrorDialog(
                    Language.Get("diskSpaceCheck_WarningTitle"),
                    Language.Get("diskSpaceCheck_WarningMessage"),
                    
                    () => {
                        Debug.Log("Exiting due to low disk space.");
                        ExitGame();}
                        );
            }

            bool consumed = GInput.UpdateEscapeHandlers();
        }

        internal FullScreenLoadAnim GetLoadingAnimation()
        {
            // Ensures loadingDialogAnim is assigned before it is returned.
            GetLoadingDialog(); //call this, since it initializes the dialog as well if needed

            return loadingDialogAnim;
        }

        /// <summary>
        /// Leaves pause by closing open menus, or otherwise by unpausing. App settings are saved
        /// only while the robot is off, so repeated calls with true keep the original values.
        /// Switching off restores them, clears the loop level and resets time scale and pitch to 1.
        /// The current module is told the new state.
        /// </summary>
        public void SetTestRobotActive(bool value)
        {
            if (testRobotActive != value)
            {
                Debug.Log(string.Format("Set test robot active <color={0}>{1}</color>", value ? "green" : "red",
                    value));
            }

            if (Paused)
            {
                if (MenuManager.Instance.InMenus())
                {
                    MenuManager.Instance.CloseAllMenus();
                }
                else
                {
                    SetPaused(false);
                }
            }

            if (!testRobotActive) //store the last app state as default
            {
                runInBackground = Application.runInBackground;
                sleepTimeout = Screen.sleepTimeout;
                notifyDevelopersOfErrorsWas = ErrorLog.notifyDevelopersOfErrors;
            }

            testRobotActive = value;
            if (testRobotActive)
            {
                Application.runInBackground = testRobotActive;
                ErrorLog.notifyDevelopersOfErrors = true;
                Screen.sleepTimeout = SleepTimeout.NeverSleep;
                TimeScale = robotTimeScale;
                Time.timeScale = TimeScale;

                // Pitch is set to the robot time scale only when it speeds the game up; switching
                // off undoes it under the same condition.
                if (robotTimeScale > 1)
                {
                    SoundEngine.Instance.defaultAudioMixerGroup.audioMixer.SetFloat("masterPitch", robotTimeScale);
                }
            }
            else
            {
                Application.runInBackground = runInBackground;
                Screen.sleepTimeout = sleepTimeout;
                robotLoopLevel = null;
                ErrorLog.notifyDevelopersOfErrors = notifyDevelopersOfErrorsWas;
                TimeScale = 1.0f;
                Time.timeScale = TimeScale;

                if (robotTimeScale > 1)
                {
                    SoundEngine.Instance.defaultAudioMixerGroup.audioMixer.SetFloat("masterPitch", 1.0f);
                }
            }


            var module = GameModule.FindModule();
            if (module != null)
            {
                module.SetTestRobotActive(testRobotActive);
            }
        }  
        
        public bool ToggleTestRobot()
        {
            SetTestRobotActive(!testRobotActive);
            return testRobotActive;
        }

        /// <summary>
        /// Passing null clears the loop level but does not turn the robot off.
        /// </summary>
        internal void SetRobotLevelLoop(GameLevel level)
        {
            robotLoopLevel = level;
            if (level != null)
            {
                SetTestRobotActive(true);
            }
        }

        #region DiskFull

        /// <summary>
        /// Only sets the flag; Update shows the dialog later.
        /// </summary>
        public void DiskSpaceWarning()
        {
            Debug.LogWarning("Running low on disk space!");
            shouldWarnAboutDiskSpace = true;
        }

        #endregion

        /// <summary>
        /// Compares days since the build date with the limit. For example, with a limit of 30 days
        /// and a build 31 days old, it shows a dialog that disables GUI buttons and exits, and
        /// returns true.
        /// </summary>
        internal static bool CheckExpiration(TimeSpan limit)
        {
            var daysAlive = (DateTime.Now - VersionInfo.Instance.buildDate).TotalDays;
            if (daysAlive > limit.TotalDays)
            {
                Debug.LogError("Game expired");
                MenuManager.Instance.ShowErrorDialog("Game expired", $"This editable version has expired and can no longer be used.", () =>
                {
                    GameModule.DisableGUIButtons();
                    ExitGame();
                });
                return true;
            }
            return false;
        }
    }
}
