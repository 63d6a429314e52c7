using System;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.levelselector;
using UnityEngine;

namespace QuateVia.ingame
{
    /// <summary>
    /// Starts levels: each level is played in the scene of its mini-game (the scene named as its
    /// IngameModule). Keeps the level being played until its scene is left, and the last level
    /// played to its end until the level selector takes it.
    /// </summary>
    public class GameHandler
    {
        public static GameHandler Instance { get; private set; }

        /// <summary>
        /// The level being played, or null outside a level.
        /// </summary>
        public GameLevel CurrentLevel { get; private set; }

        private LastFinishedLevelInfo lastFinishedLevel;
        private string levelSceneName;

        public static void CreateInstance()
        {
            if (Instance == null)
            {
                Instance = new GameHandler();
            }
        }

        /// <summary>
        /// Starts the level in its mini-game's scene. A generic level gets its module chosen on a
        /// copy first. Returns false when no scene plays the level's module.
        /// </summary>
        public bool StartLevel(GameLevel level)
        {
            if (level == null)
            {
                Debug.LogError("Cannot start a null level");
                return false;
            }

            GameLevel levelToStart = level;
            if (level.moduleSettings.gameModule == IngameModule.Generic)
            {
                levelToStart = level.DeepCopy();
                new DefaultGenericModuleChooser().ChooseGenericModule(levelToStart);
            }

            string moduleName = levelToStart.moduleSettings.gameModule.ToString();
            SceneName scene;
            if (!Enum.TryParse(moduleName, out scene) || scene == SceneName.NONE)
            {
                Debug.LogError("No scene plays module " + moduleName + " of level " + level.FullName);
                return false;
            }

            Debug.Log("Starting level " + levelToStart.FullName + " in " + moduleName);
            CurrentLevel = levelToStart;
            levelSceneName = moduleName;

            Game game = Game.Instance;
            game.SceneStartedEvent -= OnSceneStarted;
            game.SceneStartedEvent += OnSceneStarted;
            game.ActivateModule(scene);
            // For the rest of the game a level is running, whichever mini-game plays it.
            game.CurrentSceneName = SceneName.level;
            return true;
        }

        /// <summary>
        /// Called by the mini-game when its level has ended with the result; the level selector
        /// takes it with UseLastFinishedLevelInfo.
        /// </summary>
        public void LevelFinished(GameLevel level, LevelResult result)
        {
            if (level != null)
            {
                lastFinishedLevel = new LastFinishedLevelInfo(level.FullName, result);
            }
        }

        /// <summary>
        /// The last level played to its end, until a level selector takes it (null when there is none).
        /// </summary>
        public LastFinishedLevelInfo LastFinishedLevel
        {
            get { return lastFinishedLevel; }
        }

        /// <summary>
        /// The last level played to its end, handed out once (null when there is none).
        /// </summary>
        public LastFinishedLevelInfo UseLastFinishedLevelInfo()
        {
            LastFinishedLevelInfo info = lastFinishedLevel;
            lastFinishedLevel = null;
            return info;
        }

        private void OnSceneStarted(string sceneName)
        {
            // Any other scene than the level's own means the level was left.
            if (sceneName != levelSceneName)
            {
                CurrentLevel = null;
                levelSceneName = null;
                Game.Instance.SceneStartedEvent -= OnSceneStarted;
            }
        }
    }
}
