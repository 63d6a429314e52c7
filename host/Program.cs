// The start of the game (host), written for this project: it does Unity's part and no more. It
// sets the data folder, names the build's scenes, fills each loaded scene from a short table
// (scene name -> the game class that the scene holds, with the EkapeliInitializer that every
// scene of the game carries), loads the first scene and runs the stand-in engine's frames,
// printing the game's log. Classes are named by string, so the table works as files come into
// the build; a class not in the build is logged and left out.
extern alias standin;

using System;
using System.Collections.Generic;
using System.IO;
using QuateVia;
using UnityEngine;
using UnityEngine.SceneManagement;
using StandInServer = standin::GraphoServer.GraphoStandInServer;

namespace QuateVia.Host
{
    /// <summary>
    /// Unity's part of the start: the build's scenes and what each holds. Prepare, then load the
    /// first scene ("SponsorScreen") and run EngineLoop frames; the tests start the game the same way.
    /// </summary>
    public static class GameStart
    {
        public const string FirstScene = "SponsorScreen";

        /// <summary>
        /// Scene name -> the module class of the first commit that the scene holds. A scene not
        /// named here (Authentication, LoginScreen, ...) holds no screen of the first commit and
        /// loads empty; the login job runs from the "ConnectionTest" scene.
        /// </summary>
        public static readonly Dictionary<string, string> Scenes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "SponsorScreen", "SponsorScreen" },
            { "PlayerSelector", "QuateVia.playerselector.PlayerSelector" },
            { "PlayerSelectorScene", "QuateVia.playerselector.PlayerSelector" },
            { "PlayerManager", "PlayerManager" },
            { "PlayerInfoEdit", "QuateVia.playercreation.NewPlayerForm" },
            { "PLAYER_CREATION", "QuateVia.avatar.customization.PlayerAvatarCustomization" },
            { "InfoScreen", "InfoScreen" },
            { "ADVENTURE_MAP_LEVEL_SELECTOR", "QuateVia.adventuremap.AdventureMapLevelSelector" },
            { "AdventureMap", "QuateVia.adventuremap.AdventureMapLevelSelector" },
            { "DESK_LEVEL_SELECTOR", "QuateVia.levelselector.DeskLevelSelector" },
            { "MAP_LEVEL_SELECTOR", "QuateVia.levelselector.map.MapScreen" },
            { "ShopLevel", "QuateVia.game.ShopScreen" },
            { "BubbleGame", "QuateVia.ingame.bubblegame.BubbleGame" },
            { "HurdlingGame", "QuateVia.ingame.hurdling.HurdlingGame" },
            { "LetterSoundTest", "QuateVia.ingame.LetterSoundTest" },
            { "LetterSoundTestGrouped", "QuateVia.ingame.LetterSoundTest" },
            { "SegmentationTask", "QuateVia.ingame.segmentation.SegmentationTask" },
            { "StoryGame", "StoryGame" },
            { "TempleGame", "QuateVia.ingame.TempleGame" },
            { "ConnectionTest", "ConnectionTest" },
        };

        /// <summary>
        /// Sets the data folder, the build's scene list (every SceneName, then the table's other
        /// scenes) and the scene builder.
        /// </summary>
        public static void Prepare(string dataPath)
        {
            Directory.CreateDirectory(dataPath);
            Application.persistentDataPath = dataPath;
            var scenes = new List<string>();
            foreach (var name in Enum.GetNames(typeof(SceneName)))
            {
                if (!string.Equals(name, "NONE", StringComparison.OrdinalIgnoreCase)) scenes.Add(name);
            }
            foreach (var name in Scenes.Keys)
            {
                if (!scenes.Contains(name)) scenes.Add(name);
            }
            SceneManager.buildScenes = scenes;
            SceneManager.sceneBuilder = BuildScene;
        }

        /// <summary>Fills a loaded scene: one object holding EkapeliInitializer and the scene's class.</summary>
        public static void BuildScene(string sceneName)
        {
            string module;
            if (Scenes.TryGetValue(sceneName, out module))
                SceneWiring.CreateSceneObject(sceneName, "QuateVia.EkapeliInitializer", module);
        }
    }

    /// <summary>
    /// dotnet run --project host -- [first scene] [frames] [--server] [--data DIR]
    /// Without a frame count it runs until the game quits. --server starts the stand-in server on
    /// a loopback port and points the game's servers at it (QUATEVIA_SERVER_URL).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string scene = GameStart.FirstScene;
            string data = Path.Combine(Path.GetTempPath(), "QuateVia", "host");
            int frames = -1;
            bool server = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--server") server = true;
                else if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
                else if (int.TryParse(args[i], out int count)) frames = count;
                else scene = args[i];
            }

            StandInServer standIn = null;
            if (server)
            {
                standIn = new StandInServer(0);
                standIn.Start();
                Environment.SetEnvironmentVariable(LaunchConfig.SERVER_URL_VARIABLE, standIn.Url);
            }
            Console.WriteLine("host: scene " + scene + ", data " + Path.GetFullPath(data)
                + (standIn != null ? ", stand-in server " + standIn.Url : "") + ", " + (frames < 0 ? "until the game quits" : frames + " frames"));

            GameStart.Prepare(data);
            SceneManager.LoadScene(scene);
            if (frames >= 0) EngineLoop.RunFrames(frames);
            else while (!EngineLoop.Exited) EngineLoop.RunFrames(1000);

            Console.WriteLine("host: stopped at frame " + Time.frameCount + (EngineLoop.Exited ? ", the game quit" : ""));
            standIn?.Stop();
            return 0;
        }
    }
}
