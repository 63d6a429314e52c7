using System;
using QuateVia.player;
using UnityEngine;

namespace QuateVia
{
    /// <summary>
    /// Measures, in real time, how long the current module has been played (pauses left out) and
    /// how long the latest pause lasted; as a module ends, its time goes to the current player's
    /// analysis data. Lives on the persistent object.
    /// </summary>
    public class ModuleTime : MonoBehaviour
    {
        public static ModuleTime instance { get; private set; }

        private float moduleStartTime;
        private float pausedInModule;
        private float pauseStartTime = -1f;

        /// <summary>
        /// The length of the latest pause, known once it has ended.
        /// </summary>
        public TimeSpan latestPauseTime { get; private set; }

        /// <summary>
        /// Time played in the current module, without its pauses.
        /// </summary>
        public TimeSpan elapsedModuleTime
        {
            get
            {
                float now = Time.realtimeSinceStartup;
                float paused = pausedInModule + (pauseStartTime >= 0f ? now - pauseStartTime : 0f);
                return TimeSpan.FromSeconds(Mathf.Max(0f, now - moduleStartTime - paused));
            }
        }

        public static void CreateInstance()
        {
            if (instance == null)
            {
                instance = Game.PersistentObject.AddOrGetComponent<ModuleTime>();
            }
        }

        private void Start()
        {
            moduleStartTime = Time.realtimeSinceStartup;
            if (Game.Instance != null)
            {
                Game.Instance.PauseEvent += OnPause;
                Game.Instance.SceneStartedEvent += OnSceneStarted;
                Game.Instance.SceneEndedEvent += OnSceneEnded;
            }
        }

        /// <summary>
        /// The module ends: its time goes to the current player, who is still the module's player
        /// here (player selection clears it before its scene starts).
        /// </summary>
        private void OnSceneEnded(string sceneName)
        {
            Player player = PlayerHandler.CurrentPlayer;
            if (player != null && player.analysisData != null)
            {
                player.analysisData.AddModuleTime(sceneName, elapsedModuleTime);
            }
        }

        private void OnSceneStarted(string sceneName)
        {
            moduleStartTime = Time.realtimeSinceStartup;
            pausedInModule = 0f;
            if (pauseStartTime >= 0f)
            {
                pauseStartTime = moduleStartTime;
            }
        }

        private void OnPause(bool paused, PauseCause cause)
        {
            float now = Time.realtimeSinceStartup;
            if (paused)
            {
                pauseStartTime = now;
            }
            else if (pauseStartTime >= 0f)
            {
                float length = now - pauseStartTime;
                latestPauseTime = TimeSpan.FromSeconds(length);
                pausedInModule += length;
                pauseStartTime = -1f;
            }
        }

        private void OnDestroy()
        {
            if (Game.Instance != null)
            {
                Game.Instance.PauseEvent -= OnPause;
                Game.Instance.SceneStartedEvent -= OnSceneStarted;
                Game.Instance.SceneEndedEvent -= OnSceneEnded;
            }
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}
