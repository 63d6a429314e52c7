/*
 * Pauses the game after a stretch without key or touch input, and shows a pause canvas. The idle
 * timer runs in unscaled time only while the game is unpaused, a player exists and the cached
 * module allows auto-pause. The module is cached again and the timer reset on every scene start.
 * Any input, or an active test robot, clears the timer and lifts only a pause this handler caused,
 * destroying its canvas.
 */
using QuateVia.player;
using UnityEngine;

namespace QuateVia.utils
{
    using UnityEngine.UI;
    using TMPro;
    
    /** 
     * Pauses the game if no input from user in a while.
    */
    [DisallowMultipleComponent]
    public class AutoPauseHandler : MonoBehaviour
    {
    
        float elapsedIdleTime = 0;
        GameObject pauseCanvas;
        
        void Start()
        {
            // Subscribes for later scenes and runs once now for the scene already loaded.
            Game.Instance.SceneStartedEvent += OnSceneStarted;
            OnSceneStarted(null);
        }

        // Inits caches, so that during update we don't have to do anything heavy
        private void OnSceneStarted(string moduleName)
        {
            module = GameModule.FindModule();
            elapsedIdleTime = 0;
        }

        GameModule module;
        void Update()
        {
            if (Game.Exited || Ekapeli.EkapeliInstance == null 
                || PlayerHandler.CurrentPlayer == null)
            {
                            // Does nothing while exiting, before the game instance exists, or with
                            // no current player.
                            return;
            }

            // An active robot counts as constant input, so auto-pause never triggers during robot
            // runs.
            if(Input.anyKey || Ekapeli.EkapeliInstance.testRobotActive)
            {    
                elapsedIdleTime = 0;
                
                //If we're paused because of this, continue.
                if (Game.Paused && Game.Instance.pauseCause == PauseCause.AutoInactive)
                {
                    Game.SetPaused(false, PauseCause.AutoInactive);
                    if (pauseCanvas != null)
                    {
                        Destroy(pauseCanvas);
                        pauseCanvas = null;
                    }
                }
            }
            else if (!Game.Paused && module != null && module.CanAutoPause)
            {
                elapsedIdleTime += Time.unscaledDeltaTime;
                
                // Once paused, the outer check stops further counting, so the canvas is created
                // once per idle pause.
                if (elapsedIdleTime > QuateVia.game.GameSettings.generalSettings.autoPauseSeconds)
                {
                    Game.SetPaused(true, PauseCause.AutoInactive);
                    pauseCanvas = Instantiate(Resources.Load("GUI/PauseCanvas")) as GameObject;
                    
                    var textMesh = pauseCanvas.GetComponentInChildren<TMP_Text>();
                    if (textMesh != null)
                    {
                        textMesh.alignment = TextAlignmentOptions.Center;
                    }
                }
            }
        }

        public static void CreateInstance()
        {
            // Lives on the persistent object; DisallowMultipleComponent prevents a second copy on
            // that object.
            Game.PersistentObject.AddComponent<AutoPauseHandler>();
        }
    }
}
