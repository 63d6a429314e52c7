// The start of the game (host), written for this project: it does Unity's part and no more. It
// sets the data folder, names the build's scenes, fills each loaded scene from a short table
// (scene name -> the game class that the scene holds, with the EkapeliInitializer that every
// scene of the game carries), loads the first scene and runs the stand-in engine's frames,
// printing the game's log. Classes are named by string, so the table works as files come into
// the build; a class not in the build is logged and left out.
extern alias standin;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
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
        /// loads with only its EventSystem; the login job runs from the "ConnectionTest" scene.
        /// </summary>
        public static readonly Dictionary<string, string> Scenes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "SponsorScreen", "SponsorScreen" },
            { "PlayerSelector", "QuateVia.playerselector.PlayerSelector" },
            { "PlayerSelectorScene", "QuateVia.playerselector.PlayerSelector" },
            { "PlayerManager", "PlayerManager" },
            { "PlayerManagerExpandedCard", "PlayerManagerExpandedElement" },
            { "PlayerInfoEdit", "QuateVia.playercreation.NewPlayerForm" },
            { "PLAYER_CREATION", "QuateVia.avatar.customization.PlayerAvatarCustomization" },
            { "InfoScreen", "InfoScreen" },
            { "ADVENTURE_MAP_LEVEL_SELECTOR", "QuateVia.adventuremap.AdventureMapLevelSelector" },
            { "AdventureMap", "QuateVia.adventuremap.AdventureMapLevelSelector" },
            // The adventure map's one map scene (no file of the game names one), in the selector's MapScenes.
            { "Forest", "QuateVia.adventuremap.AdventureMap" },
            { "DESK_LEVEL_SELECTOR", "QuateVia.levelselector.DeskLevelSelector" },
            { "MAP_LEVEL_SELECTOR", "QuateVia.levelselector.map.MapScreen" },
            { "ShopLevel", "QuateVia.game.ShopScreen" },
            // The shop that the adventure map's shop card opens (AdventureMapLevelSelector.UseShopCard).
            { "PageLayout", "QuateVia.game.ShopScreen" },
            { "BubbleGame", "QuateVia.ingame.bubblegame.BubbleGame" },
            { "HurdlingGame", "QuateVia.ingame.hurdling.HurdlingGame" },
            { "LetterSoundTest", "QuateVia.ingame.LetterSoundTest" },
            { "LetterSoundTestGrouped", "QuateVia.ingame.LetterSoundTest" },
            { "SegmentationTask", "QuateVia.ingame.segmentation.SegmentationTask" },
            { "StoryGame", "StoryGame" },
            { "TempleGame", "QuateVia.ingame.TempleGame" },
            { "BaseWritingGame", "QuateVia.ingame.BaseWritingGame" },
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

        /// <summary>The folder of the scenes' parts: "&lt;scene&gt;.scene.txt" says what a scene holds beside its class (SceneWiring's description lines).</summary>
        public static readonly string SceneFolder = Path.Combine(AppContext.BaseDirectory, "Scenes");

        /// <summary>
        /// Fills a loaded scene: one object holding EkapeliInitializer and the scene's class, with
        /// what the scene's part file describes under it, and the scene's EventSystem.
        /// </summary>
        public static void BuildScene(string sceneName)
        {
            string module;
            if (Scenes.TryGetValue(sceneName, out module))
            {
                // A scene without a part file of its own has the part of the first scene of the table
                // that holds the same class (PlayerSelectorScene is PlayerSelector's).
                string part = sceneName;
                foreach (var other in Scenes)
                {
                    if (File.Exists(Path.Combine(SceneFolder, sceneName + ".scene.txt"))) break;
                    if (other.Value == module) { part = other.Key; break; }
                }
                SceneWiring.CreateSceneObject(sceneName, new[] { "QuateVia.EkapeliInitializer", module }, Path.Combine(SceneFolder, part + ".scene.txt"));
            }
            // The UI's event system, which every scene holds, also one with no screen of the first commit.
            SceneWiring.CreateSceneObject("EventSystem", "UnityEngine.EventSystems.EventSystem");
        }
    }

    /// <summary>
    /// dotnet run --project host -- [first scene] [frames] [--server] [--debug-build] [--data DIR]
    /// Without a frame count it runs in real time until the game quits; with one, as fast as it can. --server starts the stand-in server on
    /// a loopback port and points the game's servers at it (QUATEVIA_SERVER_URL); --debug-build
    /// runs it as Unity's development build (the debug console's robot and scene commands). The keyboard is
    /// the standard input: each line is typed and then submitted (Enter); a line "[LeftControl+F6]"
    /// presses those keys (KeyCode names) together for a frame; "[screen]" prints what the screen
    /// shows and "[click PATH]" clicks an object there (HostScreen).
    /// </summary>
    public static class Program
    {
        static readonly ConcurrentQueue<string> s_Lines = new ConcurrentQueue<string>();
        static readonly List<KeyCode> s_Held = new List<KeyCode>();
        static bool s_Submit;

        /// <summary>Before a frame: releases the keys of the last one, then gives the game the next key or line.</summary>
        static void Keyboard()
        {
            foreach (var key in s_Held) Input.SetKeyUp(key);
            s_Held.Clear();
            if (s_Submit)
            {
                s_Submit = false;
                Input.SetButtonDown("Submit");
                Press(KeyCode.Return);
                return;
            }
            string line;
            if (!s_Lines.TryDequeue(out line)) return;
            if (line == "[screen]") HostScreen.Print();
            else if (line.StartsWith("[click ") && line.EndsWith("]"))
            {
                // The mouse button is down for the frame, as in a click: input, as a key is.
                Press(KeyCode.Mouse0);
                HostScreen.Click(line.Substring(7, line.Length - 8).Trim());
            }
            else if (line.StartsWith("[") && line.EndsWith("]"))
            {
                foreach (var name in line.Trim('[', ']').Split('+'))
                {
                    KeyCode key;
                    if (Enum.TryParse(name.Trim(), true, out key)) Press(key);
                    else Console.WriteLine("host: no key " + name);
                }
            }
            else
            {
                Input.TypeText(line);
                s_Submit = true;
            }
        }

        static void Press(KeyCode key)
        {
            Input.SetKeyDown(key);
            s_Held.Add(key);
        }

        static void ReadKeyboard()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null) s_Lines.Enqueue(line);
        }

        public static int Main(string[] args)
        {
            string scene = GameStart.FirstScene;
            string data = Path.Combine(Path.GetTempPath(), "QuateVia", "host");
            int frames = -1;
            bool server = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--server") server = true;
                else if (args[i] == "--debug-build") Debug.isDebugBuild = true;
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
            new Thread(ReadKeyboard) { IsBackground = true }.Start();
            SceneManager.LoadScene(scene);
            // A bounded run goes as fast as it can; an open one keeps to the clock, for the keyboard.
            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (int i = 0; (frames < 0 || i < frames) && !EngineLoop.Exited; i++)
            {
                Keyboard();
                EngineLoop.RunFrames(1);
                int ahead = (int)((i + 1) * EngineLoop.FrameTime * 1000 - clock.ElapsedMilliseconds);
                if (frames < 0 && ahead > 0) Thread.Sleep(ahead);
            }

            Console.WriteLine("host: stopped at frame " + Time.frameCount + " in scene " + SceneManager.GetActiveScene().name
                + (EngineLoop.Exited ? ", the game quit" : ""));
            standIn?.Stop();
            return 0;
        }
    }
}
