using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuateVia
{
    /// <summary>
    /// Where the game controller is in its life cycle. ModuleChanging lasts from the request of a
    /// new module until its scene has started.
    /// </summary>
    public enum GameState
    {
        Nothing,
        Initialized,
        ModuleChanging,
        Started
    }

    /// <summary>
    /// Why the game is paused; a pause can only be lifted knowingly by whoever caused it (the idle
    /// handler checks for AutoInactive before it unpauses).
    /// </summary>
    public enum PauseCause
    {
        Other,
        WindowMinimized,
        AutoInactive,
        QUITTING
    }

    /// <summary>
    /// Base of the game controller (Ekapeli). Holds the static state every module reads: the
    /// instance, the persistent object that outlives scene loads, the pause state and the current
    /// scene, and raises the scene and pause events.
    /// </summary>
    public class Game : MonoBehaviour
    {
        protected static Game _instance;
        protected static GameState gameState = GameState.Nothing;

        private static GameObject _persistentObject;
        private static bool _paused;
        private static PauseCause _pauseCause = PauseCause.Other;

        public static Game Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Set once the game has started to quit; objects must not be created after that.
        /// </summary>
        public static bool Exited { get; protected set; }

        public static bool IsMobile { get; set; }

        public static bool IsDebugBuild { get; set; }

        /// <summary>
        /// True from a module request until the new scene has started.
        /// </summary>
        public static bool IsLoadingNextModule
        {
            get { return gameState == GameState.ModuleChanging; }
        }

        /// <summary>
        /// The time scale the game returns to after a pause or a module load (above 1 while the test
        /// robot runs).
        /// </summary>
        protected static float TimeScale { get; set; } = 1f;

        public static bool Paused
        {
            get { return _paused; }
        }

        /// <summary>
        /// The cause of the current (or last) pause.
        /// </summary>
        public PauseCause pauseCause
        {
            get { return _pauseCause; }
        }

        /// <summary>
        /// The scene the game is in as far as the modules are concerned.
        /// </summary>
        public SceneName CurrentSceneName { get; set; }

        /// <summary>
        /// The scene last requested through ActivateModule.
        /// </summary>
        protected SceneName _currentSceneName;

        protected ErrorLog errorLogger;

        /// <summary>
        /// Raised when the pause state changes, with the new state and its cause.
        /// </summary>
        public event Action<bool, PauseCause> PauseEvent;

        /// <summary>
        /// Raised with the scene name once a module's scene has loaded and started.
        /// </summary>
        public event Action<string> SceneStartedEvent;

        /// <summary>
        /// Raised with the name of the scene that is about to be left.
        /// </summary>
        public event Action<string> SceneEndedEvent;

        /// <summary>
        /// A GameObject kept across scene loads, created on first use; the controller, the
        /// handlers and the managers live on it.
        /// </summary>
        public static GameObject PersistentObject
        {
            get
            {
                if (_persistentObject == null)
                {
                    _persistentObject = new GameObject("PersistentObject");
                    DontDestroyOnLoad(_persistentObject);
                }
                return _persistentObject;
            }
        }

        public static bool PersistentObjectExists()
        {
            return _persistentObject != null;
        }

        /// <summary>
        /// Pauses or resumes the game: time stops while paused and returns to TimeScale after.
        /// The cause is always recorded; PauseEvent is raised only when the state changes.
        /// </summary>
        public static void SetPaused(bool value, PauseCause cause = PauseCause.Other)
        {
            _pauseCause = cause;
            if (_paused == value)
            {
                return;
            }
            _paused = value;
            Time.timeScale = value ? 0f : TimeScale;

            if (_instance != null && _instance.PauseEvent != null)
            {
                _instance.PauseEvent(value, cause);
            }
        }

        /// <summary>
        /// Loads the module's scene (named as the enum member) and raises the scene events around
        /// it. The base class shows no loading screen; Ekapeli overrides this with its own load.
        /// </summary>
        public virtual void ActivateModule(SceneName sceneName, bool showLoadingScreen = false)
        {
            string name = sceneName.ToString();
            _currentSceneName = sceneName;
            CurrentSceneName = sceneName;

            InvokeSceneEnded();
            gameState = GameState.ModuleChanging;
            SceneManager.LoadScene(name);
            gameState = GameState.Started;
            InvokeSceneStarted(name);
        }

        /// <summary>
        /// Unity calls this when the application goes to the background or returns.
        /// </summary>
        protected virtual void OnApplicationPause(bool pauseStatus)
        {
            SetPaused(pauseStatus, PauseCause.WindowMinimized);
        }

        protected void InvokeSceneStarted(string sceneName)
        {
            if (SceneStartedEvent != null)
            {
                SceneStartedEvent(sceneName);
            }
        }

        protected void InvokeSceneEnded()
        {
            if (SceneEndedEvent != null)
            {
                SceneEndedEvent(SceneManager.GetActiveScene().name);
            }
        }

        /// <summary>
        /// The last log lines (at most maxLines) for feedback and error reports.
        /// </summary>
        public string GetErrorLog(int maxLines)
        {
            return ErrorLog.GetRecentLog(maxLines);
        }

        /// <summary>
        /// The camera that draws the GUI: one whose name holds "GUI", else the main camera.
        /// </summary>
        public static Camera GetGUICamera()
        {
            foreach (Camera cam in FindObjectsOfType<Camera>())
            {
                if (cam.name.IndexOf("GUI", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return cam;
                }
            }
            return Camera.main;
        }
    }
}
