/*
 * Tests the game framework in the simulated engine loop. A minimal Game subclass and GameModule
 * check module switches. The tests also cover the MenuManager stack of dialogs, Loom's queue of
 * work for the main thread, the private expiry check, called by reflection, the EULA form with its
 * remembered acceptance, and how LaunchConfig picks server settings from an environment variable.
 * The constructor and Dispose reset the engine loop, and Dispose also clears the scene builder, so
 * no frames, objects or scene content carry over between tests.
 */
using System;
using System.Reflection;
using System.Threading;
using QuateVia;
using QuateVia.ui.menus;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace QuateVia.Tests
{
    /// <summary>
    /// The game framework through the game's own classes: module switches, menus, the main
    /// thread queue, the expiry check, the EULA and the launch settings.
    /// </summary>
    public class FrameworkTests : IDisposable
    {
        private class TestGame : Game
        {
            /// <summary>
            /// Sets the static instance behind Game.Instance to a component on the persistent
            /// object, with no real game needed.
            /// </summary>
            public static void Install()
            {
                _instance = PersistentObject.AddComponent<TestGame>();
            }
        }

        /// <summary>
        /// An empty subclass, so that FindModule&lt;TestModule&gt; has a concrete type to look for.
        /// </summary>
        private class TestModule : GameModule
        {
        }

        public FrameworkTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            SceneManager.sceneBuilder = null;
            EngineLoop.Reset();
        }

        [Fact]
        public void ActivateModuleLoadsTheSceneAndFindModuleFindsItsModule()
        {
            TestGame.Install();
            string startedScene = null;
            Game.Instance.SceneStartedEvent += name => startedScene = name;
            // Builds each scene's contents by name as it loads; only PlayerSelector gets a module.
            SceneManager.sceneBuilder = name =>
            {
                if (name == "PlayerSelector")
                {
                    new GameObject("SelectorModule").AddComponent<TestModule>();
                }
            };
            // This module belongs to the scene that is active before the load, so after the switch
            // FindModule must return SelectorModule instead.
            new GameObject("OldModule").AddComponent<TestModule>();

            Game.Instance.ActivateModule(SceneName.PlayerSelector);
            // The scene switch completes during this single frame.
            EngineLoop.RunFrames(1);

            Assert.Equal("PlayerSelector", SceneManager.GetActiveScene().name);
            Assert.Equal("PlayerSelector", startedScene);
            Assert.Equal(SceneName.PlayerSelector, Game.Instance.CurrentSceneName);
            GameModule module = GameModule.FindModule();
            Assert.True(module != null);
            Assert.Equal("SelectorModule", module.name);
            Assert.Same(module, GameModule.FindModule<TestModule>());
            Assert.True(Game.Instance != null, "the game object outlives the scene load");
        }

        [Fact]
        public void MenusOpenCloseAndGoBackToThePreviousMenu()
        {
            MenuManager menus = MenuManager.Instance;
            bool messageClosed = false;
            bool? answer = null;

            // The message dialog is the first menu; the confirm dialog opened next hides it.
            menus.ShowMessageDialog("Title", "First", () => messageClosed = true);
            MessageDialogUI message = UnityEngine.Object.FindObjectOfType<MessageDialogUI>();
            Assert.True(menus.InMenus());

            menus.ShowConfirmDialog("Title", "Second?", result => answer = result);
            ConfirmDialog confirm = UnityEngine.Object.FindObjectOfType<ConfirmDialog>();
            Assert.False(message.gameObject.activeSelf);
            Assert.True(confirm.gameObject.activeSelf);

            // Going back closes the confirm dialog with a false answer and shows the message
            // dialog again.
            menus.BackToPreviousMenu();
            Assert.Equal(false, answer);
            Assert.True(message.gameObject.activeSelf);
            Assert.True(menus.InMenus());

            // A menu opened by name gets its class and is set up before it shows.
            bool canceled = false;
            // The setup callback gets the new menu's object before it shows, and sets the listener
            // that Cancel calls.
            menus.SwitchMenu("LoginFailDialog", go => go.GetComponent<LoginFailDialog>().cancelListener = () => canceled = true);
            LoginFailDialog loginFail = UnityEngine.Object.FindObjectOfType<LoginFailDialog>();
            Assert.False(message.gameObject.activeSelf);
            // Cancel calls the listener and returns to the message dialog.
            loginFail.Cancel();
            Assert.True(canceled);
            Assert.True(message.gameObject.activeSelf);

            // Closing the last open menu leaves no menu.
            message.CloseDialog();
            Assert.True(messageClosed);
            Assert.False(menus.InMenus());
        }

        [Fact]
        public void QueueOnMainThreadRunsOnTheMainThreadInTheNextFrame()
        {
            // Initialized on the test thread, which acts as the main thread here.
            Loom.Initialize();
            int mainThread = Thread.CurrentThread.ManagedThreadId;
            int ranOn = -1;

            Thread worker = new Thread(() => Loom.QueueOnMainThread(() => ranOn = Thread.CurrentThread.ManagedThreadId));
            worker.Start();
            // Join ensures that the action is queued before the check, and it has not run yet.
            worker.Join();
            Assert.Equal(-1, ranOn);

            // The queued action runs during the next frame, on the test thread.
            EngineLoop.RunFrames(1);
            Assert.Equal(mainThread, ranOn);
        }

        [Fact]
        public void ExpiryCheckRefusesABuildPastItsLimit()
        {
            // The private static check takes the allowed age of the build and returns true when
            // the build is past it.
            MethodInfo checkExpiration = typeof(Ekapeli).GetMethod("CheckExpiration", BindingFlags.NonPublic | BindingFlags.Static);
            DateTime buildDate = VersionInfo.Instance.buildDate;
            Assert.True(buildDate <= DateTime.Now && buildDate > DateTime.Now.AddDays(-7), "the build date is the build's: " + buildDate);

            // With a limit of 3650 days, a build at most 7 days old is not expired, so no dialog
            // opens.
            Assert.False((bool)checkExpiration.Invoke(null, new object[] { TimeSpan.FromDays(3650) }));
            Assert.False(MenuManager.Instance.InMenus());

            // With a zero limit, any build date up to now counts as expired, so the dialog opens.
            Assert.True((bool)checkExpiration.Invoke(null, new object[] { TimeSpan.Zero }));
            Assert.True(MenuManager.Instance.InMenus(), "the expired game shows its dialog");
        }

        [Fact]
        public void EulaShowsTheVersionAndIsAcceptedAndRemembered()
        {
            string dataPath = Application.persistentDataPath;
            // A fresh folder, so no acceptance saved by an earlier run is found.
            Application.persistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "QuateViaFrameworkTests", Guid.NewGuid().ToString("N"));
            LaunchConfig.Instance = new LaunchConfig(GameID.Ekapeli);
            GameObject go = new GameObject("EULA");
            TextMeshProUGUI text = go.AddComponent<TextMeshProUGUI>();
            // The <VERSION_INFO> placeholder is replaced on the first frame with the game name and
            // version.
            text.text = "Licence of <VERSION_INFO>.";
            EULAForm form = go.AddComponent<EULAForm>();
            // The private field that the form takes its text from is set here by reflection.
            typeof(EULAForm).GetField("eulaText", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, text);
            bool accepted = false;
            form.onEulaAccepted.AddListener(() => accepted = true);

            EngineLoop.RunFrames(1);
            Assert.Equal("Licence of Ekapeli " + VersionInfo.Instance.versionName + ".", text.text);
            Assert.False(EULAForm.IsEULAAccepted);

            form.AcceptEULA();
            Assert.True(accepted);
            // Resetting the loop drops the running state, so the true value must come from
            // storage.
            EngineLoop.Reset();
            Assert.True(EULAForm.IsEULAAccepted, "read back from the saved PlayerPrefs");
            Application.persistentDataPath = dataPath;
        }

        [Fact]
        public void LaunchConfigRunsLocallyUnlessTheServerUrlIsSet()
        {
            // The variable's earlier value is kept and restored in finally, since it is shared by
            // the whole process.
            string serverURL = Environment.GetEnvironmentVariable(LaunchConfig.SERVER_URL_VARIABLE);
            try
            {
                // Without the variable, the config runs locally and has no auth server settings.
                Environment.SetEnvironmentVariable(LaunchConfig.SERVER_URL_VARIABLE, null);
                LaunchConfig local = new LaunchConfig(GameID.SpelSwedish);
                Assert.Equal("Spel", local.GameName);
                Assert.Null(local.AuthServerSettings);

                // With the variable set, the auth, game and log server settings all use its value.
                Environment.SetEnvironmentVariable(LaunchConfig.SERVER_URL_VARIABLE, "http://127.0.0.1:5999/");
                LaunchConfig served = new LaunchConfig(GameID.Ekapeli);
                Assert.Equal("http://127.0.0.1:5999/", served.AuthServerSettings.ServerURL);
                Assert.Equal("http://127.0.0.1:5999/", served.GameServerSettings.ServerURL);
                Assert.Equal("http://127.0.0.1:5999/", served.LogServerSettings.ServerURL);
            }
            finally
            {
                Environment.SetEnvironmentVariable(LaunchConfig.SERVER_URL_VARIABLE, serverURL);
            }
        }
    }
}
