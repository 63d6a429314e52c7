using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using QuateVia.files;
using QuateVia.game;
using QuateVia.player;
using QuateVia.playercreation;
using QuateVia.playerselector;
using QuateVia.user;
using Quatevia.debug;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace QuateVia.Tests
{
    /// <summary>
    /// The debug console opened with its hotkey and driven by typing, and the test robot started
    /// from it playing the new player form.
    /// </summary>
    public class DebugConsoleTests : IDisposable
    {
        private readonly string dataPath = Path.Combine(Path.GetTempPath(), "QuateViaDebugTests_" + Guid.NewGuid().ToString("N"));
        private readonly bool debugBuildWas = Game.IsDebugBuild;

        public DebugConsoleTests()
        {
            EngineLoop.Reset();
            Application.persistentDataPath = dataPath;
            Game.IsDebugBuild = true;
            GameSettings.LoadSettings(GameID.Ekapeli);
            DataStorage.CreateInstance(new LaunchConfig(GameID.Ekapeli));
            UserHandler.Reload();
            PlayerHandler.ClearLoadedPlayerCache();
        }

        public void Dispose()
        {
            SceneManager.sceneBuilder = null;
            SceneManager.buildScenes.Clear();
            BasePlayerCreationForm.newPlayer = null;
            PlayerHandler.ExitPlayer();
            Game.IsDebugBuild = debugBuildWas;
            EngineLoop.Reset();
            PlayerHandler.ClearLoadedPlayerCache();
            UserHandler.Reload();
            Application.persistentDataPath = null;
            if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
        }

        /// <summary>Ctrl+F6, as DebugCommands binds it; the console takes the focus two frames later.</summary>
        private static DebugConsole OpenConsole()
        {
            Input.SetKeyDown(KeyCode.LeftControl);
            Input.SetKeyDown(KeyCode.F6);
            EngineLoop.RunFrames(1);
            Input.SetKeyUp(KeyCode.F6);
            Input.SetKeyUp(KeyCode.LeftControl);
            EngineLoop.RunFrames(3);
            Assert.True(DebugConsole.instance != null, "Ctrl+F6 opens the debug console");
            return DebugConsole.instance;
        }

        /// <summary>Types the line and presses Submit; returns the console's text after it.</summary>
        private static string Type(DebugConsole console, string line)
        {
            Input.TypeText(line);
            Input.SetButtonDown("Submit");
            EngineLoop.RunFrames(3);
            return console.text.text;
        }

        [Fact]
        public void TypedCommandsChangeThePlayerAndUnknownOnesAreAnswered()
        {
            Player player = new Player(PlayerHandler.GetUniqueTempPlayerID());
            player.playerName = "Aino";
            PlayerHandler.RegisterNewPlayer(player, new List<long>(), (result, p, oldID, newID) => { });
            PlayerHandler.CurrentPlayer = player;
            new GameObject("Debug").AddComponent<DebugCommands>();
            EngineLoop.RunFrames(1);
            DebugConsole console = OpenConsole();

            Assert.Contains("Player coint count: 25", Type(console, "addCoins 25"));
            Assert.Equal(25, player.progress.CoinCount);

            var cards = new List<CardInfo>();
            CardsMap.Instance.GetFilteredCardInfoList(ref cards);
            Assert.NotEmpty(cards);
            Assert.Contains("Added cards to player inventory", Type(console, "giveCard " + cards[0].prefabID));
            Assert.True(player.progress.GetSetting(ProgressID.playerInventory, new PlayerInventory()).HasCard(cards[0].prefabID));

            Assert.Contains("Time scale set to 2", Type(console, "TIMESCALE 2"));
            Assert.Equal(2f, Time.timeScale);

            Assert.Contains("<color=\"red\">Command noSuchCommand not found</color>", Type(console, "noSuchCommand"));

            Type(console, "exit");
            Assert.True(DebugConsole.instance == null, "exit closes the console");
        }

        [Fact]
        public void RobotStartedFromTheConsoleCreatesAPlayerThroughTheNewPlayerForm()
        {
            Ekapeli.CreateInstance();
            SceneManager.buildScenes.AddRange(new[] { SceneName.PlayerInfoEdit.ToString(), SceneName.PLAYER_CREATION.ToString() });
            SceneManager.sceneBuilder = name =>
            {
                if (name == SceneName.PlayerInfoEdit.ToString())
                {
                    // The scene's create button calls the form, as its click event in the scene does.
                    NewPlayerForm scene = SceneWiring.CreateSceneObject("NewPlayerForm", "NewPlayerForm").GetComponent<NewPlayerForm>();
                    scene.createButton.onClick.AddListener(scene.CreatePlayerButtonClicked);
                }
            };
            Game.Instance.ActivateModule(SceneName.PlayerInfoEdit);
            EngineLoop.RunFrames(10);
            NewPlayerForm form = GameModule.FindModule<NewPlayerForm>();
            Assert.True(form != null, "the form's scene is loaded");

            // Where the form offers content languages, the child picks one; the robot does the rest.
            var languages = (RectTransform)typeof(NewPlayerForm).GetField("languageGroupContents", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
            if (languages.childCount > 0)
            {
                Robot.Click(languages.GetChild(0).gameObject);
            }

            Assert.Contains("Test robot enabled", Type(OpenConsole(), "robot"));
            for (int i = 0; i < 400 && SceneManager.GetActiveScene().name != SceneName.PLAYER_CREATION.ToString(); i++)
            {
                EngineLoop.RunFrames(10);
            }

            Player created = BasePlayerCreationForm.newPlayer;
            Assert.NotNull(created);
            Assert.StartsWith("robot_", created.playerName);
            Assert.Equal(PlayerSelectorRobot.selectPlayerName, created.playerName);
            Assert.True(created.excludedFromAnalysis);
            Assert.Equal(SceneName.PLAYER_CREATION.ToString(), SceneManager.GetActiveScene().name);
        }
    }
}
