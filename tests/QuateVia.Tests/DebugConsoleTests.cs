/*
 * Runs the debug console end to end inside the simulated engine loop. Each test opens the console
 * with a simulated Ctrl+F6 press, types commands followed by a Submit press, and checks both the
 * reply in the console's text and the game state the command changed. RunUntilScene steps frames
 * until a given scene is active, so the tests can wait for scene changes started by commands or by
 * the test robot. The constructor points the game's static state at a fresh temporary folder, and
 * Dispose resets that state and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using QuateVia.avatar.customization;
using QuateVia.files;
using QuateVia.Host;
using QuateVia.ingame;
using QuateVia.levelselector;
using QuateVia.game;
using QuateVia.player;
using QuateVia.playercreation;
using QuateVia.playerselector;
using QuateVia.user;
using Quatevia.debug;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
    /// <summary>
    /// The debug console opened with its hotkey and driven by typing, and the test robot started
    /// from it playing player creation, avatar customization, the desk selector and a level.
    /// </summary>
    public class DebugConsoleTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so each test gets its own data
        /// folder under the temp directory.
        /// </summary>
        private readonly string dataPath = Path.Combine(Path.GetTempPath(), "QuateViaDebugTests_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the flag's value from
        /// before the constructor sets it to true, and Dispose writes it back.
        /// </summary>
        private readonly bool debugBuildWas = Game.IsDebugBuild;

        /// <summary>
        /// The data path is set before settings and DataStorage are created, so the storage made
        /// here lies under the test's folder; users and the player cache are reloaded or cleared
        /// only after that.
        /// </summary>
        public DebugConsoleTests()
        {
            EngineLoop.Reset();
            Application.persistentDataPath = dataPath;
            Game.IsDebugBuild = true;
            GameSettings.LoadSettings(GameID.Ekapeli);
            DataStorage.CreateInstance(new LaunchConfig(GameID.Ekapeli));
            NewStart.ReadUsersAgain();
            PlayerHandler.ClearLoadedPlayerCache();
        }

        /// <summary>
        /// Clears each static value that the constructor or a test changed; the scene builder,
        /// build scenes and new-player form value would otherwise carry over to the next test.
        /// </summary>
        public void Dispose()
        {
            SceneManager.sceneBuilder = null;
            SceneManager.buildScenes.Clear();
            BasePlayerCreationForm.newPlayer = null;
            // A created player is highlighted in the next player selection, in another test's game.
            typeof(PlayerSelector).GetField("highlightNewPlayer", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            // NONE removes the desk selector override that the robot test sets.
            BaseLevelSelector.OverrideLevelSelector(SceneName.NONE);
            PlayerHandler.ExitPlayer();
            // The tests set Debug.isDebugBuild on their own, so both flags go back to the value
            // captured at construction.
            Game.IsDebugBuild = Debug.isDebugBuild = debugBuildWas;
            EngineLoop.Reset();
            PlayerHandler.ClearLoadedPlayerCache();
            Application.persistentDataPath = null;
            // The Exists check covers a test that never wrote anything; the folder is deleted with
            // its contents.
            if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
        }

        /// <summary>Ctrl+F6, as DebugCommands binds it; the console takes the focus two frames later.</summary>
        private static DebugConsole OpenConsole()
        {
            // Both keys are down in the same frame, so that frame sees the chord; they are
            // released only after it has run.
            Input.SetKeyDown(KeyCode.LeftControl);
            Input.SetKeyDown(KeyCode.F6);
            EngineLoop.RunFrames(1);
            Input.SetKeyUp(KeyCode.F6);
            Input.SetKeyUp(KeyCode.LeftControl);
            // Covers the two frames before the console takes the focus. The check uses != null
            // because a destroyed Unity object compares equal to null.
            EngineLoop.RunFrames(3);
            Assert.True(DebugConsole.instance != null, "Ctrl+F6 opens the debug console");
            return DebugConsole.instance;
        }

        /// <summary>Types the line and presses Submit; returns the console's text after it.</summary>
        private static string Type(DebugConsole console, string line)
        {
            // The line goes to the focused console input, and Submit is pressed as a button, not
            // as a key.
            Input.TypeText(line);
            Input.SetButtonDown("Submit");
            // The text is read three frames later, so it includes any reply written during those
            // frames; it holds earlier replies as well.
            EngineLoop.RunFrames(3);
            return console.text.text;
        }

        [Fact]
        public void TypedCommandsChangeThePlayerAndUnknownOnesAreAnswered()
        {
            // The game starts from its first scene, and the player is created only once player
            // selection is active.
            GameStart.Prepare(dataPath);
            Debug.isDebugBuild = true;
            SceneManager.LoadScene(GameStart.FirstScene);
            RunUntilScene(SceneName.PlayerSelector);
            // The player gets a temporary ID, joins no groups, and its registration callback is
            // ignored; making it current lets the console's commands act on it.
            Player player = new Player(PlayerHandler.GetUniqueTempPlayerID());
            player.playerName = "Aino";
            PlayerHandler.RegisterNewPlayer(player, new List<long>(), (result, p, oldID, newID) => { });
            PlayerHandler.CurrentPlayer = player;
            DebugConsole console = OpenConsole();

            // Each command is checked twice: by its reply in the console and by the player's
            // progress, here 25 coins.
            Assert.Contains("Player coint count: 25", Type(console, "addCoins 25"));
            Assert.Equal(25, player.progress.CoinCount);

            var cards = new List<CardInfo>();
            // The card info is read from CardsMap, so the test does not depend on which card ID
            // comes first.
            CardsMap.Instance.GetFilteredCardInfoList(ref cards);
            Assert.NotEmpty(cards);
            Assert.Contains("Added cards to player inventory", Type(console, "giveCard " + cards[0].prefabID));
            Assert.True(player.progress.GetSetting(ProgressID.playerInventory, new PlayerInventory()).HasCard(cards[0].prefabID));

            Assert.Contains("All pets added to player inventory", Type(console, "allPets"));
            // The inventory is read again after allPets, and every card in the PETS category must
            // be in it.
            PlayerInventory inventory = player.progress.GetSetting(ProgressID.playerInventory, new PlayerInventory());
            List<CardInfo> pets = cards.Where(c => c.cardCategory == CardCategory.PETS).ToList();
            Assert.NotEmpty(pets);
            Assert.All(pets, c => Assert.True(inventory.HasCard(c.prefabID)));
            Assert.Contains("vSync <color=red>off</color>", Type(console, "vSync off"));
            Assert.False(LocalSettingsManager.Instance.VSyncEnabled);
            // list prints the command names, and giveCard is among them.
            Assert.Contains("giveCard", Type(console, "list"));

            // The name is typed in upper case; the reply and Time.timeScale of 2 show that the
            // command ran.
            Assert.Contains("Time scale set to 2", Type(console, "TIMESCALE 2"));
            Assert.Equal(2f, Time.timeScale);

            // An unknown name is answered in red in the console instead of failing.
            Assert.Contains("<color=\"red\">Command noSuchCommand not found</color>", Type(console, "noSuchCommand"));

            Type(console, "exit");
            // == null is used because the console object is destroyed, not set to null.
            Assert.True(DebugConsole.instance == null, "exit closes the console");
        }

        [Fact]
        public void SessionTimeAddedFromTheConsoleEndsALimitedSessionAtTheLevelSelector()
        {
            GameStart.Prepare(dataPath);
            Debug.isDebugBuild = true;
            // The game is initialized directly, with no first scene, and the player goes straight
            // to the level selector.
            EkapeliInitializer.Initialize();
            // A game whose sessions last 1200 s, as AWSIsland's settings say (Ekapeli's have no limit).
            GameSettings.generalSettings.maxSessionTime = 1200f;
            Player player = new Player(PlayerHandler.GetUniqueTempPlayerID());
            PlayerHandler.RegisterNewPlayer(player, new List<long>(), (result, p, oldID, newID) => { });
            PlayerHandler.CurrentPlayer = player;
            // No player selection happens first; the player is made current above.
            BaseLevelSelector.StartLevelSelector();
            RunUntilScene(SceneName.MAP_LEVEL_SELECTOR);
            // Ten frames with no session time used show that the selector has no timeout dialog
            // yet.
            EngineLoop.RunFrames(10);
            Assert.Null(GameObject.Find("SessionTimeout(Clone)"));

            // The time added uses the session up: the selector shows its timeout dialog, whose
            // only button takes the player back to player selection instead of to a level.
            Assert.Contains("Increased player's session play time by 1200.0 seconds", Type(OpenConsole(), "addSessionTime 1200"));
            // The dialog's button is found by its path under the clone's name and clicked.
            HostScreen.Click("SessionTimeout(Clone)/Button");
            RunUntilScene(SceneName.PlayerSelector);
            // Back in player selection, the session's player is no longer selected.
            Assert.False(PlayerHandler.IsPlayerSelected);
        }

        [Fact]
        public void RobotStartedFromTheConsolePlaysPlayerCreationAvatarCustomizationTheDeskSelectorAndAWordFormingLevel()
        {
            // The build's scenes as the host loads them, each screen's robot in its scene.
            GameStart.Prepare(dataPath);
            Debug.isDebugBuild = true;
            EkapeliInitializer.Initialize();
            // With the override, the desk selector is the level selector that the player reaches
            // after selection, and RunUntilScene waits for it.
            BaseLevelSelector.OverrideLevelSelector(SceneName.DESK_LEVEL_SELECTOR);
            // Player selection with its licence accepted, then the new player form.
            PlayerSelector.StartPlayerSelector();
            RunUntilScene(SceneName.PlayerSelector);
            EngineLoop.RunFrames(2);
            // The acceptance is stored in EULAForm's static flag, which is checked next.
            HostScreen.Click("PlayerSelector/eulaScreen/AcceptButton");
            Assert.True(EULAForm.IsEULAAccepted);
            // The player info module is activated directly, and ten frames let its scene load
            // before FindModule looks for the form.
            Game.Instance.ActivateModule(SceneName.PlayerInfoEdit);
            EngineLoop.RunFrames(10);
            NewPlayerForm form = GameModule.FindModule<NewPlayerForm>();
            Assert.True(form != null, "the form's scene is loaded");

            // Where the form offers content languages, the child picks one; the robot does the rest.
            Transform languages = form.transform.Find("contentLanguageGroup/languageGroupContents");
            // When the group is empty, the form offers no content language and nothing is picked.
            if (languages.childCount > 0)
            {
                languages.GetChild(0).GetComponent<Toggle>().isOn = true;
            }

            // Once the robot's player is made, the instructor queues a word-forming level for it.
            Player created = null;
            // Runs on every scene load; the created == null check makes it act once, on the first
            // player selection after the robot has named its player. The level queue goes into the
            // player's progress, and both save calls write it to disk.
            Action<Scene, LoadSceneMode> queueLevel = (scene, mode) =>
            {
                if (created == null && scene.name == SceneName.PlayerSelector.ToString() && PlayerSelectorRobot.selectPlayerName != null)
                {
                    created = UserHandler.Instance.CurrentUser.GetPlayer(PlayerSelectorRobot.selectPlayerName);
                    created.LoadLocalData();
                    created.progress.SetSetting(ProgressID.levelQueue, new List<string> { "Testing:WordForming" });
                    PlayerHandler.SavePlayerToDisk(created);
                    PlayerDataSaver.Instance.SaveToDisk();
                }
            };
            // Subscribed before the robot starts, so the first return to player selection is not
            // missed.
            SceneManager.sceneLoaded += queueLevel;
            // The robots go through the form's steps without being stuck (no watchdog restart).
            int restarts = 0;
            // Counts the logged messages that start with "Watchdog".
            Application.LogCallback watchdog = (message, stackTrace, type) => restarts += message.StartsWith("Watchdog") ? 1 : 0;
            Application.logMessageReceived += watchdog;
            // The finally block removes both handlers from the static events even when the robot
            // fails to reach the desk selector.
            try
            {
                Assert.Contains("Test robot enabled", Type(OpenConsole(), "robot"));
                RunUntilScene(SceneName.DESK_LEVEL_SELECTOR);
            }
            finally
            {
                SceneManager.sceneLoaded -= queueLevel;
                Application.logMessageReceived -= watchdog;
            }
            Assert.Equal(0, restarts);
            Assert.NotNull(created);
            Assert.StartsWith("robot_", created.playerName);
            // A player made by the robot has the robot_ prefix and is excluded from analysis.
            Assert.True(created.excludedFromAnalysis);

            Assert.Equal(created.playerName, PlayerHandler.CurrentPlayer.playerName);
            // From the desk selector, the queued level is started; its full name matches the queue
            // entry.
            RunUntilScene(SceneName.BaseWritingGame);
            Assert.Equal("Testing:WordForming", GameHandler.Instance.CurrentLevel.FullName);
            RunUntilScene(SceneName.DESK_LEVEL_SELECTOR);
            // After the level, one try is counted over all levels.
            Assert.Equal(1, PlayerHandler.CurrentPlayer.playedLevels.GetTimesTriedAllLevels());
        }

        /// <summary>
        /// Runs at most 600 rounds of 10 frames, 6000 frames in all, and stops as soon as the
        /// active scene's name equals the enum name. The final Assert reports the expected and
        /// actual names if time runs out.
        /// </summary>
        private static void RunUntilScene(SceneName scene)
        {
            for (int i = 0; i < 600 && SceneManager.GetActiveScene().name != scene.ToString(); i++)
            {
                EngineLoop.RunFrames(10);
            }
            Assert.Equal(scene.ToString(), SceneManager.GetActiveScene().name);
        }
    }
}
