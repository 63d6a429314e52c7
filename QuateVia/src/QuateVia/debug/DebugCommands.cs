/*
 * Registers keyboard shortcuts for debug tools and polls them every frame while the application is
 * not paused. Start builds the list of BaseDebugCommand entries, each pairing an action with a key
 * and optional modifier keys. Update calls each entry's Update, then refreshes the FPS overlay
 * text when the FPS script reports a new reading. Toggle methods create or destroy the consoles,
 * the FPS canvas and the adaptation state display, and coroutines capture screenshots at end of
 * frame. The cheat toggle and the time scale controls are added only in debug builds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuateVia;
using QuateVia.debug;
using QuateVia.ingame;
using QuateVia.levelselector;
using UnityEngine;
using UnityEngine.UI;

namespace Quatevia.debug
{
    public class DebugCommands : MonoBehaviour
    {
        /// <summary>
        /// Rebuilt in Start; Update tolerates it being null or empty.
        /// </summary>
        public List<BaseDebugCommand> commands;
        private bool focused;
        /// <summary>
        /// [FPS] is replaced with the current FPS string, and when a QualityMonitor exists its
        /// average FPS is appended after the trailing label.
        /// </summary>
        private string guiTextStr = "Debug mode\nFPS: [FPS]\nAvg. FPS: ";
        private FPSScript _fpsScript;
        private Text _fpsText;
        /// <summary>
        /// Non-null only while the FPS overlay exists; Update reads _fpsScript and _fpsText only in
        /// that case.
        /// </summary>
        private GameObject debugObject = null;
        
        private void Start()
        {
            focused = true;
            commands = new List<BaseDebugCommand>();
            
            commands.Add(new BaseDebugCommand(ToggleFPSMeter, KeyCode.F1));
            commands.Add(new BaseDebugCommand(() => Ekapeli.EkapeliInstance.ToggleTestRobot(), KeyCode.F2, KeyCode.LeftControl));
            commands.Add(new BaseDebugCommand(() => ShowLogConsole(), KeyCode.F4, KeyCode.LeftControl));
            commands.Add(new BaseDebugCommand(() => ShowDebugConsole(), KeyCode.F6, KeyCode.LeftControl));
            
            commands.Add(new BaseDebugCommand(() => ProfileExporter.ExportProfiles(false), KeyCode.E, KeyCode.LeftControl, KeyCode.LeftShift));
            commands.Add(new BaseDebugCommand(TakeMultipleScreenShots, KeyCode.F3, KeyCode.LeftControl));
            commands.Add(new BaseDebugCommand(() => TakeScreenshot(), KeyCode.F2, KeyCode.LeftShift));
            
            // Acts only when the current module is a BaseLevelSelector; in other modules the
            // shortcut does nothing.
            commands.Add(new BaseDebugCommand(() =>
            {
                var module = GameModule.FindModule();
                if (module is BaseLevelSelector)
                    (module as BaseLevelSelector).HandleLevelCheat();

            }, KeyCode.T, KeyCode.LeftControl));
            
            commands.Add(new BaseDebugCommand(() => ShowDimensionAdaptationState(), KeyCode.G, KeyCode.LeftControl, KeyCode.LeftShift));
            commands.Add(new BaseDebugCommand(() =>
            {
                // Only in the CrystalPath scene is a StarsLevelSelector module looked up and its
                // stream skipped.
                if (Ekapeli.EkapeliInstance.CurrentSceneName == SceneName.CrystalPath)
                    GameModule.FindModule<QuateVia.levelselector.stars.StarsLevelSelector>().SkipStream();
            }, KeyCode.Y, KeyCode.LeftControl, KeyCode.LeftShift));

            if (Game.IsDebugBuild)
            {
                commands.Add(new BaseDebugCommand(() => { Ekapeli.CheatsEnabled = !Ekapeli.CheatsEnabled;}, KeyCode.D, KeyCode.LeftControl, KeyCode.LeftShift));
                // Each frame the command fires, timeScale drops by half the current deltaTime,
                // clamped at 0; for example 1.0 with deltaTime 0.02 becomes 0.99.
                commands.Add(new BaseDebugCommand(() => {
                    var delta = (Time.timeScale - Time.deltaTime * 0.5f);
                    Time.timeScale = Mathf.Max(0, delta);
                }, KeyCode.PageDown, KeyCode.LeftControl));
                // Raises timeScale by the same step, capped at 5.
                commands.Add(new BaseDebugCommand(() => {
                    var delta = (Time.timeScale + Time.deltaTime * 0.5f);
                    Time.timeScale = Mathf.Min(5, delta);
                }, KeyCode.PageUp, KeyCode.LeftControl));
                commands.Add(new BaseDebugCommand(() => { Time.timeScale = 1;}, KeyCode.Home, KeyCode.LeftControl));
            }
        }

        /// <summary>
        /// Toggles the adaptation state display, but only for a BaseTrialGame whose adaptation
        /// implements IDimensionAdaptation. With forceOn an existing display is kept, so the call
        /// can only create it.
        /// </summary>
        public static void ShowDimensionAdaptationState(bool forceOn = false)
        {
            var module = GameModule.FindModule();
            if (module is BaseTrialGame && (module as BaseTrialGame).adaptation is QuateVia.adaptation.IDimensionAdaptation)
            {
                var debugText = FindObjectOfType<AdaptationStateCheat>();
                if (debugText != null)
                {
                    if (!forceOn)
                        Destroy(debugText);
                }
                else
                {
                    Instantiate(Resources.Load("GUI/AdaptationStates"));
                }
            }
        }

        void OnApplicationFocus()
        {
            focused = true;
        }

        void OnApplicationPause()
        {
            focused = false;
        }
        
        void Update()
        {
            // While paused, both command polling and the overlay refresh are skipped.
            if (!focused)
                return;
            
            if (commands != null && commands.Count > 0)
            {
                for (var i = 0; i < commands.Count; i++)
                {
                    var command = commands[i];
                    command.Update();
                }
            }

            if (debugObject != null)
            {
                // The text is rebuilt only when the FPS script flags a new reading, and the flag
                // is cleared so later frames skip the rebuild until the next reading.
                if (_fpsScript.Updated)
                {
                    _fpsScript.Updated = false;
                    string info = guiTextStr.Replace("[FPS]", _fpsScript.FpsStr);

                    if (QualityMonitor.HasInstance)
                    {
                        _fpsText.text = info + QualityMonitor.Instance.ComputeAverageFPS().ToString("0.0");
                    }
                    else
                    {
                        _fpsText.text = info;
                    }
                }
            }
        }

        /// <summary>
        /// Static, and the object it holds is marked DontDestroyOnLoad, so the toggle state
        /// survives scene loads.
        /// </summary>
        private static GameObject LogConsoleInstance;

        /// <summary>
        /// The first call creates a persistent GameObject carrying LogConsole; the next call
        /// destroys it.
        /// </summary>
        public static void ShowLogConsole()
        {
            if (LogConsoleInstance == null)
            {
                LogConsoleInstance = new GameObject("LogConsole");
                LogConsoleInstance.AddComponent<LogConsole>();
                DontDestroyOnLoad(LogConsoleInstance);
                Debug.Log("Show log console");
            }
            else
            {
                Debug.Log("Close log console");
                Destroy(LogConsoleInstance);
            }
        }

        public static void ShowDebugConsole()
        {
            // DebugConsole.instance is set in the console's Awake and cleared in its OnDestroy, so
            // it shows whether the console prefab is currently loaded.
            if (DebugConsole.instance == null)
            {
                Debug.Log("Show debug console");
                Instantiate(Resources.Load("DebugConsole"));
            }
            else
            {
                Debug.Log("Close debug console");
                Destroy(DebugConsole.instance.gameObject);
            }
        }

        public void ToggleFPSMeter()
        {
            if (debugObject == null)
            {
                // Parented to this object's transform, so the overlay is destroyed along with it.
                debugObject = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("FPSDebugCanvas"), transform);
                _fpsText = debugObject.GetComponentInChildren<Text>();
                _fpsScript = debugObject.GetComponent<FPSScript>();
            }
            else
            {
                Destroy(debugObject);
                debugObject = null;
            }
        }

        private void TakeScreenshot()
        {
            StartCoroutine(TakeScreenshotRoutine());
        }

        IEnumerator TakeScreenshotRoutine()
        {
            // Waiting for end of frame makes the capture include the fully rendered frame.
            yield return new WaitForEndOfFrame();
            // Supersize factor 4 saves the image at four times the current screen resolution.
            ScreenCapture.CaptureScreenshot(@"c:\temp\screenshots\shotti.png", 4);
        }
        
        public void TakeMultipleScreenShots()
        {
            StartCoroutine(TakeMultipleScreenShotsRoutine());
        }

        IEnumerator TakeMultipleScreenShotsRoutine()
        {
            if (Application.isEditor)
            {
                Debug.LogError("Capturing multiple screenshots of different sizes does not work properly in Editor, make a build instead!");
            }

            yield return null;
            // Target capture sizes in pixels: the window is set to half of each and captured with
            // supersize 2, so 2778x1284 becomes a 1389x642 window saved at 2778x1284.
            var resolutions = new[] { new Vector2Int(2778, 1284), new Vector2Int(2208, 1242), new Vector2Int(2732, 2048), new Vector2Int(2560, 1600) };
            DateTime time = DateTime.Now;
            foreach (var resolution in resolutions)
            {
                // Real-time waits ignore timeScale and give the window time to settle before and
                // after each resolution change.
                yield return new WaitForSecondsRealtime(0.5f);
                Screen.SetResolution(resolution.x / 2, resolution.y / 2, false);
                yield return new WaitForSecondsRealtime(0.5f);
                yield return new WaitForEndOfFrame();
                // The file name starts with the game name, then the start timestamp shared by
                // every shot in the run, then width x height.
                string screenShotPath = string.Format("C:/temp/screenshots/{3}_{0}_{1}x{2}.png", time.ToString("yyyy-MM-dd HH-mm-ss"), resolution.x, resolution.y, LaunchConfig.Instance.GameName);
                System.IO.Directory.CreateDirectory("C:/temp/screenshots/");
                ScreenCapture.CaptureScreenshot(screenShotPath, 2);
                Debug.Log("ScreenShot saved to " + screenShotPath);
            }
        }
    }
}
