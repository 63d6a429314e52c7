/*
 * The game's start path driven as a player would drive it: each test loads the first scene
 * GameStart prepares, runs engine frames until the wanted module is up, clicks screens by their
 * object paths through HostScreen, and checks the game's state. The constructor resets the engine
 * loop, points the data at a new temporary folder and drops users and players held in memory;
 * Dispose undoes this and deletes the folder, so no saved state passes from one test to the next.
 * Logged exceptions are collected while a test runs, and two of the tests fail if any were logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QuateVia.Host;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.player;
using QuateVia.playerselector;
using QuateVia.ui.menus;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace QuateVia.Tests
{
    /// <summary>
    /// The start as the host does it (GameStart: the build's scenes and the scene table), run
    /// through the game's own calls from SponsorScreen to a mini-game level and back. The test
    /// project references host/host.csproj for GameStart.
    /// </summary>
    public class StartTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder under a shared parent, named by a new Guid;
        /// Dispose deletes it recursively.
        /// </summary>
        private readonly string dataPath = Path.Combine(Path.GetTempPath(), "QuateViaStartTests", Guid.NewGuid().ToString("N"));
        private readonly List<string> exceptions = new List<string>();

        public StartTests()
        {
            // Reset comes before Prepare, so frames from an earlier test don't carry into this
            // one.
            EngineLoop.Reset();
            GameStart.Prepare(dataPath);
            // A fresh start reads its users and players from the new data folder, not from memory.
            NewStart.ReadUsersAgain();
            PlayerHandler.ClearLoadedPlayerCache();
            Application.logMessageReceived += OnLog;
        }

        private void OnLog(string message, string stackTrace, LogType type)
        {
            // Only LogType.Exception is collected, with its stack trace; messages logged as errors
            // don't fail these tests.
            if (type == LogType.Exception)
            {
                exceptions.Add(message + "\n" + stackTrace);
            }
        }

        public void Dispose()
        {
            // The handler is removed first, because the static event would otherwise keep a
            // reference to this test instance.
            Application.logMessageReceived -= OnLog;
            // The scene builder and build scenes are static, so they are cleared here so that none
            // set up by this test's Prepare remain for the next test.
            SceneManager.sceneBuilder = null;
            SceneManager.buildScenes.Clear();
            PlayerHandler.ExitPlayer();
            // Player data is written out before the folder holding it is deleted below.
            PlayerDataSaver.Instance.SaveToDisk();
            EngineLoop.Reset();
            PlayerHandler.ClearLoadedPlayerCache();
            Application.persistentDataPath = null;
            if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
        }

        /// <summary>Runs frames until the module of the given kind runs (Start done); fails after the limit.</summary>
        private static T RunUntilModule<T>(int maxFrames = 3000) where T : GameModule
        {
            // A module counts as running only when it is found and no next module is still
            // loading; if it is found while loading is still under way, the loop goes on. After
            // maxFrames frames, 3000 by default, it throws and names the active scene.
            for (int i = 0; i < maxFrames; i++)
            {
                EngineLoop.RunFrames(1);
                T module = GameModule.FindModule<T>();
                if (module != null && !Game.IsLoadingNextModule)
                {
                    // Two more frames let the module's Start run before it is returned.
                    EngineLoop.RunFrames(2);
                    return module;
                }
            }
            throw new Xunit.Sdk.XunitException("No " + typeof(T).Name + " after " + maxFrames + " frames; scene " + SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void TheGameRunsFromSponsorScreenThroughPlayerSelectionToAMiniGameLevelAndBack()
        {
            SceneManager.LoadScene(GameStart.FirstScene);
            // The SponsorScreen is checked right after LoadScene, with no frame run between.
            Assert.True(UnityEngine.Object.FindObjectOfType<SponsorScreen>() != null);
            Assert.True(UnityEngine.Object.FindObjectOfType<EkapeliInitializer>() != null);

            // SponsorScreen initializes the game and, with no servers set, opens player selection.
            PlayerSelector selector = RunUntilModule<PlayerSelector>();
            Assert.True(Ekapeli.EkapeliInstance != null);
            Assert.Equal(SceneName.PlayerSelector, Game.Instance.CurrentSceneName);

            // A new user: the licence screen shows first, and its accept button shows the buttons.
            Assert.False(EULAForm.IsEULAAccepted);
            // The licence screen and the buttons canvas are never both present: before acceptance
            // only the licence shows, after it only the buttons.
            Assert.True(GameObject.Find("PlayerSelector/eulaScreen") != null && GameObject.Find("PlayerSelector/buttonsCanvas") == null, "the licence is shown");
            HostScreen.Click("PlayerSelector/eulaScreen/AcceptButton");
            Assert.True(EULAForm.IsEULAAccepted);
            Assert.True(GameObject.Find("PlayerSelector/eulaScreen") == null && GameObject.Find("PlayerSelector/buttonsCanvas") != null, "the licence is accepted");

            // Player selection: the test player, confirmed in its dialog, goes to the level selector.
            selector.StartTestPlayer();
            ConfirmDialog confirm = UnityEngine.Object.FindObjectOfType<ConfirmDialog>();
            Assert.True(confirm != null, "the test player asks for confirmation");
            HostScreen.Click("ConfirmDialog/AcceptButton");
            BaseLevelSelector levelSelector = RunUntilModule<BaseLevelSelector>();
            SceneName selectorScene = Game.Instance.CurrentSceneName;
            Assert.True(QuateVia.player.PlayerHandler.CurrentPlayer != null);

            // A level of a mini-game, started from the level selector.
            GameLevel level = null;
            // The first BubbleGame level in AllLevels order is taken; the scene name check below
            // depends on that module.
            foreach (GameLevel candidate in GameLevels.Instance.AllLevels)
            {
                if (candidate.moduleSettings.gameModule == IngameModule.BubbleGame)
                {
                    level = candidate;
                    break;
                }
            }
            Assert.True(level != null, "the levels hold a BubbleGame level");
            levelSelector.StartLevel(level);
            BaseTrialGame miniGame = RunUntilModule<BaseTrialGame>();
            Assert.Equal("BubbleGame", SceneManager.GetActiveScene().name);
            Assert.Equal(level.FullName, GameHandler.Instance.CurrentLevel.FullName);
            Assert.Equal(SceneName.level, Game.Instance.CurrentSceneName);

            // The exit button leaves the level for the level selector.
            Assert.True(miniGame.ExitModule());
            // Once ExitModule returns true, the level selector comes back under the scene name it
            // had before, and no level is current.
            RunUntilModule<BaseLevelSelector>();
            Assert.Equal(selectorScene, Game.Instance.CurrentSceneName);
            Assert.Null(GameHandler.Instance.CurrentLevel);
            Assert.True(exceptions.Count == 0, "the game logged exceptions:\n" + string.Join("\n", exceptions));
        }

        [Fact]
        public void TheContentLanguageChosenForANewPlayerIsShownAfterARestart()
        {
            SceneManager.LoadScene(GameStart.FirstScene);
            RunUntilModule<PlayerSelector>();
            HostScreen.Click("PlayerSelector/eulaScreen/AcceptButton");
            HostScreen.Click("NewPlayerButton");
            RunUntilModule<QuateVia.playercreation.NewPlayerForm>();
            HostScreen.Click("PlayerInfoEdit/nameAndGenderGroup/playerNameField");
            Input.TypeText("Aino");
            EngineLoop.RunFrames(2);
            HostScreen.Click("PlayerInfoEdit/createButton");
            // The create button is clicked three times, with the content language picked after the
            // first click; the check after the restart relies on "fa" being stored for this
            // player.
            HostScreen.Click("PlayerInfoEdit/contentLanguageGroup/languageGroupContents/fa");
            HostScreen.Click("PlayerInfoEdit/createButton");
            HostScreen.Click("PlayerInfoEdit/createButton");
            RunUntilModule<QuateVia.avatar.customization.PlayerAvatarCustomization>();
            HostScreen.Click("PLAYER_CREATION/applyButton");
            RunUntilModule<PlayerSelector>();

            // A restart from the same data folder: the player manager's card shows the language.
            EngineLoop.Reset();
            // Users and the player cache are dropped before Prepare, so after the restart the
            // player is read from the saved files in the same data folder, which is not deleted.
            NewStart.ReadUsersAgain();
            PlayerHandler.ClearLoadedPlayerCache();
            GameStart.Prepare(dataPath);
            SceneManager.LoadScene(GameStart.FirstScene);
            RunUntilModule<PlayerSelector>();
            HostScreen.Click("PlayerSelector/buttonsCanvas/ButtonsPanel/playerManagerButton");
            RunUntilModule<PlayerManager>();
            // GameObject.Find returns the first object at this path, a cloned player card, and its
            // language text must read "fa".
            Assert.Equal("fa", GameObject.Find("PlayerManager/Scroll/Viewport/PlayersList/PlayerCard(Clone)/languageText").GetComponent<TMPro.TMP_Text>().text);
        }

        [Fact]
        public void FeedbackWithNoServerFailsAsARequestAndTheFormUnlocks()
        {
            SceneManager.LoadScene(GameStart.FirstScene);
            RunUntilModule<PlayerSelector>();
            HostScreen.Click("PlayerSelector/eulaScreen/AcceptButton");
            HostScreen.Click("PlayerSelector/buttonsCanvas/ButtonsPanel/FeedbackButton");
            EngineLoop.RunFrames(2);
            HostScreen.Click("FeedbackScreen/feedbackInput");
            Input.TypeText("The bird is too fast");
            EngineLoop.RunFrames(2);
            HostScreen.Click("FeedbackScreen/submitButton");
            FeedbackScreen feedback = UnityEngine.Object.FindObjectOfType<FeedbackScreen>();
            // Waits at most 1000 frames for the error dialog; the 2 ms sleep each frame lets real
            // time pass for the request, so the wait does not rely on frames alone.
            for (int i = 0; i < 1000 && GameObject.Find("ErrorDialog") == null; i++)
            {
                EngineLoop.RunFrames(1);
                System.Threading.Thread.Sleep(2);
            }

            // The form's failure dialog; closed, the form is back with its fields and back button open.
            Assert.True(GameObject.Find("ErrorDialog") != null, "the failure dialog shows");
            HostScreen.Click("ErrorDialog/CloseButton");
            // Closing the dialog must leave the form active, with its input and back button
            // interactable again.
            Assert.True(feedback.isActiveAndEnabled && feedback.feedbackInput.interactable && feedback.backButton.interactable, "the form unlocks");
            HostScreen.Click("FeedbackScreen/backButton");
            // The back button must close the form, so it is no longer active and enabled.
            Assert.False(feedback.isActiveAndEnabled);
            Assert.True(exceptions.Count == 0, "the game logged exceptions:\n" + string.Join("\n", exceptions));
        }
    }
}
