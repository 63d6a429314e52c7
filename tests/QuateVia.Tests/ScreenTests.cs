extern alias standin;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using QuateVia.avatar;
using QuateVia.avatar.customization;
using QuateVia.connection;
using QuateVia.files;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.player;
using QuateVia.playercreation;
using QuateVia.playerregistration;
using QuateVia.playerselector;
using QuateVia.sound;
using QuateVia.ui;
using QuateVia.ui.menus;
using QuateVia.user;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using StandInServer = standin::GraphoServer.GraphoStandInServer;

namespace QuateVia.Tests
{
    /// <summary>
    /// The player screens through the game's own code: each is opened as the game opens it (a
    /// module activated, a menu switched to) and driven by the calls that clicks and typing make.
    /// The scene builder does the scenes' part: it puts the screen's object in the loaded scene
    /// with its serialized parts made (as the prefab holds them). Menus that the game opens by a
    /// prefab name that is not a class name are put in the scene under that name.
    /// </summary>
    public class ScreenTests : IClassFixture<ServerFixture>, IDisposable
    {
        private readonly StandInServer server;
        private readonly string dataPath = Path.Combine(Path.GetTempPath(), "QuateViaScreenTests_" + Guid.NewGuid().ToString("N"));
        private readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private readonly List<string> log = new List<string>();

        public ScreenTests(ServerFixture fixture)
        {
            server = fixture.server;
            EngineLoop.Reset();
            Application.logMessageReceived += OnLog;
            Application.persistentDataPath = dataPath;
            DataStorage.CreateInstance(LaunchConfig.Instance);
            PlayerHandler.ClearLoadedPlayerCache();
            // A player left selected by an earlier test is left as the game leaves one.
            PlayerHandler.ExitPlayer();
            // The build's scenes (every module's scene and the expanded card's).
            SceneManager.buildScenes.Clear();
            SceneManager.buildScenes.AddRange(Enum.GetNames(typeof(SceneName)));
            SceneManager.buildScenes.Add(PlayerManager.EXPANDED_CARD_SCENE);
            SceneManager.sceneBuilder = name =>
            {
                Action build;
                if (scenes.TryGetValue(name, out build))
                {
                    build();
                }
            };
            EkapeliInitializer.Initialize();
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            SceneManager.sceneBuilder = null;
            SceneManager.buildScenes.Clear();
            BasePlayerCreationForm.newPlayer = null;
            BasePlayerCreationForm.AdjustImmigrantContentLanguage = false;
            // The mark of a new player to highlight stays for the next player selector (whose scene
            // these tests do not always build): it goes with the test.
            typeof(PlayerSelector).GetField("highlightNewPlayer", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            PlayerHandler.ExitPlayer();
            EngineLoop.Reset();
            LaunchConfig.Instance = new LaunchConfig(GameID.Ekapeli);
            Application.persistentDataPath = null;
            try
            {
                Directory.Delete(dataPath, true);
            }
            catch (IOException)
            {
            }
        }

        private void OnLog(string message, string stackTrace, LogType type)
        {
            lock (log)
            {
                log.Add(message);
            }
        }

        /// <summary>Whether an error dialog with the text has been shown (the menu manager logs each).</summary>
        private bool ErrorShown(string text)
        {
            lock (log)
            {
                return log.Exists(line => line.StartsWith("Error dialog: ") && line.EndsWith(text));
            }
        }

        // ---- Player selection ----

        [Fact]
        public void PlayersAreListedSearchedAndSelectedWithTheirPin()
        {
            Player aino = LocalPlayer("Aino", null);
            Player eino = LocalPlayer("Eino", "1234");
            LocalPlayer("Ville", null);
            scenes[SceneName.PlayerSelector.ToString()] = BuildPlayerSelector;

            PlayerSelector.StartPlayerSelector();
            EngineLoop.RunFrames(30);
            PlayerSelector selector = GameModule.FindModule<PlayerSelector>();
            Assert.True(selector != null, "the player selector's scene is loaded");
            Assert.Equal(LoadingStatus.Loaded, PlayerSelector.loadingStatus);
            Assert.Equal(new[] { "Aino", "Eino", "Ville" }, VisiblePlayerNames());

            // Searching by typing in the search field.
            PlayerSearchField search = BuildSearchField(selector);
            TMP_InputField searchInput = Get<TMP_InputField>(search, "inputField");
            searchInput.text = "ein";
            Assert.Equal(new[] { "Eino" }, VisiblePlayerNames());
            searchInput.text = string.Empty;
            Assert.Equal(3, VisiblePlayerNames().Count);

            // Eino has a PIN: a wrong one is refused.
            SelectablePlayer einoEntry = Entry("Eino");
            ClickUntilMenu<PINBaseMenu>(einoEntry);
            PINBaseMenu pin = UnityEngine.Object.FindObjectOfType<PINBaseMenu>();
            Assert.IsType<PINMenu>(pin);
            Press(pin, "9999");
            MessageDialogUI wrongPin = UnityEngine.Object.FindObjectOfType<MessageDialogUI>();
            Assert.True(wrongPin != null && ErrorShown(Language.Get("wrongPIN")), "a wrong PIN is told");
            Assert.Null(PlayerHandler.CurrentPlayer);
            wrongPin.CloseDialog();

            // The right PIN selects Eino, and the level selector starts for him.
            ClickUntilMenu<PINBaseMenu>(einoEntry);
            Press(UnityEngine.Object.FindObjectOfType<PINBaseMenu>(), "1234");
            Assert.Equal(eino.playerID, PlayerHandler.CurrentPlayer.playerID);
            Assert.True(HeadPhoneReminder.newPlayerSelected);
            WaitFor(() => Game.Instance.CurrentSceneName == BaseLevelSelector.DefaultLevelSelectorType);
            Assert.Equal(eino.playerID, PlayerHandler.CurrentPlayer.playerID);
            Assert.NotEqual(aino.playerID, PlayerHandler.CurrentPlayer.playerID);
        }

        // ---- Player creation ----

        [Fact]
        public void NewPlayerIsCreatedWithNameGenderAndGroupsAndAnEmptyNameIsRefused()
        {
            User user = LoggedInUser();
            long groupID = AddGroup("Class 1A");
            scenes[SceneName.PlayerInfoEdit.ToString()] = BuildNewPlayerForm;
            scenes[SceneName.PLAYER_CREATION.ToString()] = BuildAvatarCustomization;

            NewPlayerButton.OpenNewPlayerCreation();
            EngineLoop.RunFrames(5);
            NewPlayerForm form = GameModule.FindModule<NewPlayerForm>();
            Assert.True(form != null, "the new player button opens the form");

            // An empty name: the create button stays off and a click does nothing.
            form.playerNameField.text = "   ";
            Assert.False(form.createButton.interactable);
            Click(form.createButton);
            EngineLoop.RunFrames(2);
            Assert.True(Get<GameObject>(form, "nameAndGenderGroup").activeSelf, "the form stays on the name");
            Assert.Equal(SceneName.PlayerInfoEdit.ToString(), SceneManager.GetActiveScene().name);

            form.playerNameField.text = "Aino";
            Assert.True(form.createButton.interactable);
            Click(form.girlToggle);

            // The groups of the new player.
            new GameObject("AssignGroups").AddComponent<NewPlayerAssignGroupsButton>().ChooseNewPlayerGroups();
            PlayerGroupAssignDialog groups = UnityEngine.Object.FindObjectOfType<PlayerGroupAssignDialog>();
            Click(groups.groupsHolder.Find("Class 1A").GetComponent<Toggle>());
            Click(groups.applyButton);
            Assert.Equal(new List<long> { groupID }, BasePlayerCreationForm.SelectedGroupsForNewPlayer);

            // Through the form's steps (a content language when the game has them, the settings).
            RectTransform languages = Get<RectTransform>(form, "languageGroupContents");
            for (int step = 0; step < 5 && SceneManager.GetActiveScene().name == SceneName.PlayerInfoEdit.ToString(); step++)
            {
                if (Get<GameObject>(form, "contentLanguageGroup").activeSelf && languages.childCount > 0)
                {
                    Click(languages.GetChild(0).GetComponent<Toggle>());
                }
                Click(form.createButton);
                EngineLoop.RunFrames(3);
            }
            Assert.Equal(SceneName.PLAYER_CREATION.ToString(), SceneManager.GetActiveScene().name);
            Assert.Equal("Aino", BasePlayerCreationForm.newPlayer.playerName);

            // The avatar customization's apply registers the player, then the selector opens.
            PlayerAvatarCustomization customization = GameModule.FindModule<PlayerAvatarCustomization>();
            ApplyAvatarButton apply = new GameObject("Apply").AddComponent<ApplyAvatarButton>();
            apply.module = customization;
            apply.OnClick();
            WaitFor(() => SceneManager.GetActiveScene().name == SceneName.PlayerSelector.ToString());

            PlayerHandler.ClearLoadedPlayerCache();
            Player created = user.GetPlayer("Aino");
            Assert.NotNull(created);
            Assert.True(created.IsRegistered);
            Assert.Equal(Gender.girl, created.gender);
            Assert.True(user.LoadPlayerGroup(groupID).ContainsPlayerID(created.playerID));
            Assert.True(user.LoadDefaultGroup().ContainsPlayerID(created.playerID));
            Assert.Null(BasePlayerCreationForm.newPlayer);
        }

        // ---- Player management ----

        [Fact]
        public void PlayersAreSortedAndGroupsCreatedRenamedFilledAndRemoved()
        {
            User user = LoggedInUser();
            RegisterPlayer("Ville", User.DEFAULT_GROUP_ID);
            RegisterPlayer("Aino", User.DEFAULT_GROUP_ID);
            Thread.Sleep(20);
            RegisterPlayer("Eino", User.DEFAULT_GROUP_ID);
            GroupsAndPlayers();
            PlayerManager manager = OpenPlayerManager();

            // Sorting by each field; a second click turns the order over.
            Assert.Equal(new[] { "Aino", "Eino", "Ville" }, CardNames(manager));
            PlayerManagerSort byName = Sorter(PlayerManagerSort.SortField.Name);
            byName.OnClick();
            Assert.Equal(new[] { "Ville", "Eino", "Aino" }, CardNames(manager));
            Sorter(PlayerManagerSort.SortField.CreatedDate).OnClick();
            List<PlayerManagerElement> cards = new List<PlayerManagerElement> { Card(manager, "Aino"), Card(manager, "Eino"), Card(manager, "Ville") };
            cards.Sort((a, b) => a.playerRef.createdTimeStamp != b.playerRef.createdTimeStamp
                ? a.playerRef.createdTimeStamp.CompareTo(b.playerRef.createdTimeStamp)
                : string.Compare(a.playerRef.playerName, b.playerRef.playerName, StringComparison.OrdinalIgnoreCase));
            Assert.Equal(cards.ConvertAll(c => c.NameText.text), CardNames(manager));
            Assert.Equal(0, byName.sortValue);
            foreach (PlayerManagerSort sorter in UnityEngine.Object.FindObjectsOfType<PlayerManagerSort>())
            {
                sorter.OnClick();
                Assert.NotEqual(0, sorter.sortValue);
                Assert.Equal(3, CardNames(manager).Count);
                string info = Card(manager, "Aino").InfoText.text;
                if (sorter.sortField == PlayerManagerSort.SortField.Name)
                {
                    Assert.Equal(string.Empty, info);
                }
                else
                {
                    Assert.StartsWith(sorter.buttonText.text + ": ", info);
                }
            }

            // A new group.
            manager.CreateNewPlayerGroup();
            CreatePlayerGroup dialog = UnityEngine.Object.FindObjectOfType<CreatePlayerGroup>();
            dialog.groupNameField.text = "  ";
            Assert.False(dialog.acceptButton.interactable);
            dialog.groupNameField.text = "Class 1A";
            Click(dialog.acceptButton);
            WaitFor(() => FindGroup(user, "Class 1A") != null && !MenuManager.Instance.InMenus());
            PlayerGroup group = FindGroup(user, "Class 1A");

            // Renamed from the groups tab.
            manager.SwitchToGroupsTab();
            Assert.Equal(new[] { "Class 1A" }, CardNames(manager));
            Click(Card(manager, "Class 1A").selectionToggle);
            Assert.Equal(PlayerManager.PlayerManagerMode.Selection, manager.CurrentMode);
            manager.RenamePlayerGroup();
            dialog = UnityEngine.Object.FindObjectOfType<CreatePlayerGroup>();
            Assert.Equal("Class 1A", dialog.groupNameField.text);
            dialog.groupNameField.text = "Class 1B";
            Click(dialog.acceptButton);
            WaitFor(() => !MenuManager.Instance.InMenus());
            Assert.Equal("Class 1B", group.groupName);
            Assert.Equal(new[] { "Class 1B" }, CardNames(manager));

            // Two players moved into the group.
            manager.SwitchToPlayersTab(true);
            Click(Card(manager, "Aino").selectionToggle);
            Click(Card(manager, "Ville").selectionToggle);
            manager.OpenPlayerGroupAssignmentDialog();
            PlayerGroupAssignDialog assign = UnityEngine.Object.FindObjectOfType<PlayerGroupAssignDialog>();
            Click(assign.groupsHolder.Find(group.groupName).GetComponent<Toggle>());
            Click(assign.applyButton);
            WaitFor(() => !MenuManager.Instance.InMenus());
            Assert.Equal(2, group.count);
            Assert.True(group.ContainsPlayerID(Card(manager, "Aino").playerID));
            Assert.False(group.ContainsPlayerID(Card(manager, "Eino").playerID));
            List<Player> fromServer = GroupsAndPlayers();
            Assert.Equal(2, user.LoadPlayerGroup(group.groupID).count);
            Assert.Equal(3, fromServer.Count);

            // The group's card opens its players.
            manager = GameModule.FindModule<PlayerManager>();
            manager.SwitchToGroupsTab();
            Card(manager, "Class 1B").OnCardClicked();
            Assert.Equal(group.groupID, user.CurrentGroup.groupID);
            Assert.Equal(new[] { "Aino", "Ville" }, SortedCardNames(manager));

            // And removed.
            user.CurrentGroup = user.LoadDefaultGroup();
            manager.SwitchToGroupsTab();
            Click(Card(manager, "Class 1B").selectionToggle);
            manager.ConfirmDeleteGroups();
            UnityEngine.Object.FindObjectOfType<ConfirmDialog>().Accept();
            // The rights go on the connection's thread; the screen updates when the answer reaches
            // the main thread and the progress dialog closes.
            WaitFor(() => user.playerGroupRights.Find(r => r.groupID == group.groupID) == null && !MenuManager.Instance.InMenus() && !ProgressDialogUI.progressDialogVisible);
            Assert.Empty(CardNames(manager));
        }

        [Fact]
        public void PlayersAreSharedByACodeThatTheOtherUserEntersAndAccepts()
        {
            string teacher = LoggedInEmail();
            long villeID = RegisterPlayer("Ville", User.DEFAULT_GROUP_ID);
            RegisterPlayer("Aino", User.DEFAULT_GROUP_ID);
            GroupsAndPlayers();
            PlayerManager manager = OpenPlayerManager();

            // Shared from the player manager: the code is shown.
            Click(Card(manager, "Ville").selectionToggle);
            manager.OpenPlayerSharingDialog();
            SharePlayersDialog share = UnityEngine.Object.FindObjectOfType<SharePlayersDialog>();
            Assert.Equal(new List<long> { villeID }, share.SelectedIDs);
            Click(share.shareButton);
            WaitFor(() => share.ShareCode != null);
            Assert.True(share.shareCodeField.gameObject.activeSelf);
            Assert.Equal(share.ShareCode, share.shareCodeField.text);
            string code = share.ShareCode;
            share.Close();

            // Another user enters a wrong code, then the right one, and accepts.
            User parent = LoggedInUser();
            Assert.NotEqual(teacher, parent.UserName);
            Assert.Null(parent.GetPlayer("Ville"));
            BuildMenu<ConfirmShareDialog>("ConfirmShareDialog");
            EnterSharedCodeDialog enter = OpenMenu<EnterSharedCodeDialog>("EnterSharedCodeDialog");
            TMP_InputField codeField = Get<TMP_InputField>(enter, "codeField");
            codeField.text = "zzzz-zzzz-zzzz";
            enter.UpdateButtonStatus();
            Assert.True(Get<Button>(enter, "acceptButton").interactable);
            enter.VerifyCode();
            WaitFor(() => UnityEngine.Object.FindObjectOfType<MessageDialogUI>() != null);
            Assert.True(ErrorShown(Language.Get("sharing_failedToGetShare")));
            UnityEngine.Object.FindObjectOfType<MessageDialogUI>().CloseDialog();

            bool loaded = false;
            DefaultDelegate onLoaded = () => loaded = true;
            ShareBaseMenu.SharedPlayersLoaded += onLoaded;
            try
            {
                codeField.text = code;
                enter.VerifyCode();
                WaitFor(() => UnityEngine.Object.FindObjectOfType<ConfirmShareDialog>() != null && UnityEngine.Object.FindObjectOfType<ConfirmShareDialog>().isActiveAndEnabled);
                UnityEngine.Object.FindObjectOfType<ConfirmShareDialog>().ConfirmShare(true);
                WaitFor(() => loaded);
            }
            finally
            {
                ShareBaseMenu.SharedPlayersLoaded -= onLoaded;
            }
            Player shared = parent.GetPlayer("Ville");
            Assert.NotNull(shared);
            Assert.Equal(villeID, shared.playerID);
            Assert.Null(parent.GetPlayer("Aino"));
        }

        [Fact]
        public void PendingSharesAreListed()
        {
            string parentEmail = LoggedInEmail();
            LoggedInUser();
            RegisterPlayer("Ville", User.DEFAULT_GROUP_ID);
            RegisterPlayer("Aino", User.DEFAULT_GROUP_ID);
            GroupsAndPlayers();
            PlayerManager manager = OpenPlayerManager();
            Click(Card(manager, "Ville").selectionToggle);
            Click(Card(manager, "Aino").selectionToggle);
            manager.OpenPlayerSharingDialog();
            SharePlayersDialog share = UnityEngine.Object.FindObjectOfType<SharePlayersDialog>();
            share.emailField.text = parentEmail;
            Click(share.shareButton);
            WaitFor(() => share.ShareCode != null);
            share.Close();

            Login(parentEmail, "password1");
            BuildMenu<ConfirmShareDialog>("ConfirmShareDialog");
            PendingSharesDialog pending = BuildMenu<PendingSharesDialog>("PendingSharesDialog");
            MenuManager.Instance.SwitchMenu("PendingSharesDialog", go => go.GetComponent<PendingSharesDialog>().Init(PendingSharesDialog.ShareDialogType.PendingShares));
            RectTransform list = Get<RectTransform>(pending, "sharesListContents");
            WaitFor(() => list.childCount == 2);
            PendingShareUIEntry entry = list.GetChild(1).GetComponent<PendingShareUIEntry>();
            Assert.Equal(string.Format(Language.Get("sharing_unitPlayers"), 2), entry.shareName.text);
            Assert.Contains("@", entry.shareInfo.text);
        }

        [Fact]
        public void LocalPlayersAreAdoptedByTheUserWhoLogsIn()
        {
            Player local = LocalPlayer("Aino", null);
            Assert.False(local.IsRegistered);
            User user = LoggedInUser();
            PlayerAdopter.PlayersSelectedByDefault = false;

            PlayerAdopter adopter = OpenMenu<PlayerAdopter>("PlayerAdoption");
            List<AdoptablePlayerEntry> entries = new List<AdoptablePlayerEntry>(adopter.playersHolder.GetComponentsInChildren<AdoptablePlayerEntry>());
            Assert.Single(entries);
            Assert.Equal(local.playerID, entries[0].PlayerID);
            Button adopt = Get<Button>(adopter, "adoptButton");
            Assert.False(adopt.interactable);
            Click(entries[0].toggle);
            Assert.True(adopt.interactable);

            adopter.RegisterSelected();
            if (UnityEngine.Object.FindObjectOfType<PlayerGroupAssignDialog>() != null)
            {
                Click(UnityEngine.Object.FindObjectOfType<PlayerGroupAssignDialog>().applyButton);
            }
            WaitFor(() => !MenuManager.Instance.InMenus());

            PlayerHandler.ClearLoadedPlayerCache();
            Player adopted = user.GetPlayer("Aino");
            Assert.NotNull(adopted);
            Assert.True(adopted.IsRegistered);
            Assert.True(user.LoadDefaultGroup().ContainsPlayerID(adopted.playerID));
        }

        // ---- Player settings ----

        [Fact]
        public void PlayerSettingsAreChangedAndSavedFromThePlayersExpandedCard()
        {
            LaunchConfig.Instance = new LaunchConfig(GameID.Pseudo_GAME);
            Player player = LocalPlayer("Aino", null);
            PlayerManager manager = OpenPlayerManager();
            PlayerManagerElement card = Card(manager, "Aino");

            card.OnCardClicked();
            WaitFor(() => UnityEngine.Object.FindObjectOfType<PlayerManagerExpandedElement>() != null);
            PlayerManagerExpandedElement expanded = UnityEngine.Object.FindObjectOfType<PlayerManagerExpandedElement>();
            Assert.Equal("Aino", expanded.NameText.text);
            Assert.NotEmpty(expanded.StatRows);
            PlayerSettingsMenu settings = BuildMenu<PlayerSettingsMenu>("PlayerSettingsMenu");
            expanded.OpenPlayerSettings();
            Assert.True(settings.isActiveAndEnabled);
            Assert.Same(card.playerRef, settings.CurrentPlayer);

            // Letter case, reading level and content language, as their dropdowns call them.
            settings.SwitchLetterCase(2);
            ReadingLevelSetting[] readingLevels = GameSettings.generalSettings.ReadingLevelSettingsAvailable;
            if (readingLevels != null)
            {
                settings.SwitchReadingLevel(readingLevels.Length - 1);
            }
            settings.SwitchImmigrantContentLanguage(1);
            string language = Resources.Load<ContentLanguageAsset>("ContentLanguages").languages[0].languageCode;
            Assert.Equal(language, Card(manager, "Aino").contentLanguageText.text);

            // A PIN (no password check for the local user).
            settings.SetPlayerPIN();
            PINBaseMenu pin = UnityEngine.Object.FindObjectOfType<PINBaseMenu>();
            Press(pin, "4321");
            pin.Apply();
            Assert.Equal("4321", card.playerRef.passCode);

            MenuManager.Instance.BackToPreviousMenu();
            expanded.CloseExpandedCard();

            PlayerHandler.ClearLoadedPlayerCache();
            Player saved = UserHandler.Instance.CurrentUser.GetPlayer("Aino");
            saved.LoadLocalData();
            Assert.Equal("4321", saved.passCode);
            Assert.Equal(QuateVia.adaptation.ItemCase.UPPER, saved.progress.GetLetterCase());
            if (readingLevels != null)
            {
                Assert.Equal(readingLevels[readingLevels.Length - 1], saved.progress.GetReadingLevelSetting());
            }
            Assert.Equal(language, saved.ImmigrantContentLanguage);
            Assert.Equal(player.playerID, saved.playerID);
        }

        [Fact]
        public void AProtectedChangeAsksThePasswordFirst()
        {
            User user = LoggedInUser();
            RegisterPlayer("Aino", User.DEFAULT_GROUP_ID);
            GroupsAndPlayers();
            Player player = user.GetPlayer("Aino");
            PlayerSettingsMenu settings = BuildMenu<PlayerSettingsMenu>("PlayerSettingsMenu");
            MenuManager.Instance.SwitchMenu("PlayerSettingsMenu", go => go.GetComponent<PlayerSettingsMenu>().CurrentPlayer = player);

            // A wrong password: told, and no PIN pad.
            settings.SetPlayerPIN();
            TextFieldDialog password = UnityEngine.Object.FindObjectOfType<TextFieldDialog>();
            Assert.True(password.IsPassword);
            password.Text = "wrong";
            password.Accept();
            WaitFor(() => UnityEngine.Object.FindObjectOfType<MessageDialogUI>() != null);
            Assert.True(ErrorShown(Language.Get("playerManager_passwordVerifyFailed")));
            Assert.True(UnityEngine.Object.FindObjectOfType<PINBaseMenu>() == null);
            UnityEngine.Object.FindObjectOfType<MessageDialogUI>().CloseDialog();

            // The right one opens the pad; the PIN is saved on the server.
            settings.SetPlayerPIN();
            password = UnityEngine.Object.FindObjectOfType<TextFieldDialog>();
            password.Text = "password1";
            password.Accept();
            WaitFor(() => UnityEngine.Object.FindObjectOfType<PINBaseMenu>() != null);
            Press(UnityEngine.Object.FindObjectOfType<PINBaseMenu>(), "2468");
            UnityEngine.Object.FindObjectOfType<PINBaseMenu>().Apply();
            WaitFor(() => !ProgressDialogUI.progressDialogVisible);
            Assert.Equal("2468", player.passCode);
            Assert.True(UnityEngine.Object.FindObjectOfType<MessageDialogUI>() == null, "the server took the PIN");
        }

        // ---- Level picker and level queue ----

        [Fact]
        public void LevelsArePickedIntoTheQueueTheQueueIsEditedAndSavedAndAPickedLevelStarts()
        {
            Player player = LocalPlayer("Aino", null);
            player.LoadLocalData();
            EditLevelQueueMenu queueMenu = BuildLevelQueueMenu();
            LevelPickerMenu picker = BuildLevelPicker();
            MenuManager.Instance.SwitchMenu("EditLevelQueueMenu", go =>
            {
                EditLevelQueueMenu menu = go.GetComponent<EditLevelQueueMenu>();
                menu.SelectedPlayers = new List<Player> { player };
                menu.LevelQueue = null;
                menu.IsDirty = false;
            });

            List<string> picked = new List<string>();
            for (int i = 1; i <= 2; i++)
            {
                queueMenu.AddLevelToQueue();
                Assert.True(picker.isActiveAndEnabled);
                EngineLoop.RunFrames(1);
                Transform levels = Get<Transform>(picker, "levelButtonsHolder");
                Toggle level = levels.GetChild(i).GetComponent<Toggle>();
                Click(level);
                Assert.True(Get<Button>(picker, "applyButton").interactable);
                picker.LevelSelectionConfirmed();
                picked.Add(queueMenu.LevelQueue[queueMenu.LevelQueue.Count - 1]);
            }
            Assert.Equal(2, queueMenu.LevelQueue.Count);
            RectTransform rows = Get<RectTransform>(queueMenu, "queueContents");
            Assert.Equal(4, rows.childCount);

            // The first moved down, then the (new) last removed.
            rows.GetChild(1).GetComponent<LevelQueueUIEntry>().downButton.onClick.Invoke();
            Assert.Equal(new List<string> { picked[1], picked[0] }, queueMenu.LevelQueue);
            rows.GetChild(2).GetComponent<LevelQueueUIEntry>().removeButton.onClick.Invoke();
            Assert.Equal(new List<string> { picked[1] }, queueMenu.LevelQueue);
            queueMenu.ApplyChanges();
            Assert.False(MenuManager.Instance.InMenus());

            PlayerHandler.ClearLoadedPlayerCache();
            Player saved = UserHandler.Instance.CurrentUser.GetPlayer("Aino");
            saved.LoadLocalData();
            Assert.Equal(new List<string> { picked[1] }, saved.progress.GetSetting<List<string>>(ProgressID.levelQueue, null));

            // A level picked to be played starts in its mini-game.
            GameLevel chosen = null;
            MenuManager.Instance.SwitchMenu("LevelPickerMenu", go => go.GetComponent<LevelPickerMenu>().OnLevelSelected = l =>
            {
                chosen = l;
                GameHandler.Instance.StartLevel(l);
            });
            // The first stream's second level plays in BubbleGame, a mini-game of this build (its
            // generic first level may choose a mini-game that has no scene here).
            Click(Get<Transform>(picker, "levelButtonsHolder").GetChild(2).GetComponent<Toggle>());
            picker.LevelSelectionConfirmed();
            Assert.NotNull(chosen);
            Assert.Equal(chosen.FullName, GameHandler.Instance.CurrentLevel.FullName);
            Assert.Equal(SceneName.level, Game.Instance.CurrentSceneName);
            EngineLoop.RunFrames(2);
            Assert.Equal(GameHandler.Instance.CurrentLevel.moduleSettings.gameModule.ToString(), SceneManager.GetActiveScene().name);
        }

        // ---- Login fail, account deletion, error log, feedback ----

        [Fact]
        public void LoginFailDeleteAccountErrorLogAndFeedbackScreens()
        {
            // Login fail: the forgot password choice reaches its listener.
            bool forgot = false;
            MenuManager.Instance.SwitchMenu("LoginFailDialog", go => go.GetComponent<LoginFailDialog>().forgotPasswordListener = () => forgot = true);
            UnityEngine.Object.FindObjectOfType<LoginFailDialog>().ForgotPassword();
            Assert.True(forgot);

            // Error log view: lines appended in a debug build.
            bool debugWas = Game.IsDebugBuild;
            Game.IsDebugBuild = true;
            try
            {
                ErrorLogView view = BuildMenu<ErrorLogView>("ErrorLogView");
                ErrorLogView.LogError("Disk full");
                Assert.True(ErrorLogView.HasInstance);
                Transform content = Get<Transform>(view, "content");
                Assert.Contains(content.GetComponentsInChildren<TMP_Text>(), t => t.text == "<color=red>Disk full");
                MenuManager.Instance.CloseAllMenus();
            }
            finally
            {
                Game.IsDebugBuild = debugWas;
            }

            // Feedback screen: submit only with text.
            FeedbackScreen feedback = BuildMenu<FeedbackScreen>("FeedbackScreen");
            MenuManager.Instance.SwitchMenu("FeedbackScreen");
            EngineLoop.RunFrames(2);
            Assert.True(feedback.isActiveAndEnabled);
            Assert.False(feedback.submitButton.interactable);
            feedback.feedbackInput.text = "   ";
            Assert.False(feedback.submitButton.interactable);
            feedback.feedbackInput.text = "The bird is too fast";
            Assert.True(feedback.submitButton.interactable);
            MenuManager.Instance.CloseAllMenus();

            // Account deletion: a wrong password keeps the account, the right one deletes it.
            User user = LoggedInUser();
            DeleteUserAccount delete = new GameObject("DeleteAccount").AddComponent<DeleteUserAccount>();
            delete.AskToDelete();
            UnityEngine.Object.FindObjectOfType<ConfirmDialog>().Accept();
            TextFieldDialog password = UnityEngine.Object.FindObjectOfType<TextFieldDialog>();
            password.Text = "wrong";
            password.Accept();
            WaitFor(() => UnityEngine.Object.FindObjectOfType<MessageDialogUI>() != null);
            Assert.True(ErrorShown(Language.Get("playerManager_passwordVerifyFailed")));
            UnityEngine.Object.FindObjectOfType<MessageDialogUI>().CloseDialog();
            Assert.NotNull(UserHandler.Instance.GetUser(user.UserID));

            delete.AskToDelete();
            UnityEngine.Object.FindObjectOfType<ConfirmDialog>().Accept();
            password = UnityEngine.Object.FindObjectOfType<TextFieldDialog>();
            password.Text = "password1";
            password.Accept();
            WaitFor(() => UnityEngine.Object.FindObjectOfType<MessageDialogUI>() != null);
            Assert.Null(UserHandler.Instance.GetUser(user.UserID));
            UnityEngine.Object.FindObjectOfType<MessageDialogUI>().CloseDialog();
            EngineLoop.RunFrames(2);
            Assert.Equal(SceneName.LoginScreen, Game.Instance.CurrentSceneName);
        }

        // ---- Players and users ----

        /// <summary>A player of the current (local) user, saved on this device.</summary>
        private static Player LocalPlayer(string name, string passCode)
        {
            Player player = new Player(PlayerHandler.GetUniqueTempPlayerID());
            player.playerName = name;
            player.passCode = passCode;
            bool done = false;
            PlayerHandler.RegisterNewPlayer(player, new List<long>(), (result, p, oldID, newID) => done = true);
            WaitFor(() => done);
            Thread.Sleep(2);
            return player;
        }

        private string LoggedInEmail()
        {
            string email = "user" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@school.example";
            server.AddUser(email, "password1");
            Login(email, "password1");
            return email;
        }

        private User LoggedInUser()
        {
            LoggedInEmail();
            return UserHandler.Instance.CurrentUser;
        }

        private static void Login(string email, string password)
        {
            object result = null;
            AuthServer.Instance.QueueNetworkCall(() => AuthServer.Instance.LoginWithPassword(email, password, "test device", false, (r, s) => result = r));
            WaitFor(() => result != null);
            Assert.Equal(GraphoStatusCode.INIT_OK, result);
        }

        private static long AddGroup(string name)
        {
            object[] result = null;
            GameServer.Instance.QueueNetworkCall(() => GameServer.Instance.AddPlayerGroup(name, (r, n, id) => result = new object[] { r, id }));
            WaitFor(() => result != null);
            Assert.Equal(GraphoStatusCode.success, result[0]);
            return (long)result[1];
        }

        private static long RegisterPlayer(string name, long groupID)
        {
            Player player = new Player(PlayerHandler.GetUniqueTempPlayerID());
            player.playerName = name;
            object[] result = null;
            List<long> groups = groupID > 0 ? new List<long> { groupID } : new List<long>();
            PlayerHandler.RegisterNewPlayer(player, groups, (r, p, oldID, newID) => result = new object[] { r, newID });
            WaitFor(() => result != null);
            Assert.Equal(GraphoStatusCode.success, result[0]);
            return (long)result[1];
        }

        private static List<Player> GroupsAndPlayers()
        {
            object[] result = null;
            GameServer.Instance.QueueNetworkCall(() => GameServer.Instance.GetGroupsAndPlayers((r, status, players, rights) => result = new object[] { r, players }));
            WaitFor(() => result != null);
            Assert.Equal(GraphoStatusCode.success, result[0]);
            List<Player> players = (List<Player>)result[1];
            object done = null;
            if (players.Count > 0)
            {
                GameServer.Instance.QueueNetworkCall(() => GameServer.Instance.UpdatePlayerProfiles(players, (r, updated) => done = r));
                WaitFor(() => done != null);
            }
            return players;
        }

        private static PlayerGroup FindGroup(User user, string name)
        {
            return user.GetAllPlayerGroups().Find(g => g.groupName == name);
        }

        // ---- Driving the screens ----

        /// <summary>Runs frames (server answers come through Loom in them) until the condition holds.</summary>
        private static void WaitFor(Func<bool> condition)
        {
            Loom.Initialize();
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "Timed out waiting");
                EngineLoop.RunFrames(1);
                Thread.Sleep(2);
            }
        }

        /// <summary>A pointer click on a button or a toggle, as a tap makes it.</summary>
        private static void Click(Selectable target)
        {
            PointerEventData pointer = new PointerEventData(EventSystem.current);
            if (target is Button)
            {
                ((Button)target).OnPointerClick(pointer);
            }
            else
            {
                ((Toggle)target).OnPointerClick(pointer);
            }
        }

        /// <summary>Presses the pad's keys of the code, as taps on them.</summary>
        private static void Press(PINBaseMenu pad, string code)
        {
            foreach (char symbol in code)
            {
                Button key = null;
                foreach (Button candidate in pad.Keys)
                {
                    if (candidate.GetComponentInChildren<TMP_Text>().text == symbol.ToString())
                    {
                        key = candidate;
                    }
                }
                Click(key);
            }
        }

        /// <summary>Taps the entry (the list scrolls it to the middle) until it opens the menu.</summary>
        private static void ClickUntilMenu<T>(SelectablePlayer entry) where T : BaseMenu
        {
            for (int i = 0; i < 10 && UnityEngine.Object.FindObjectOfType<T>() == null; i++)
            {
                entry.OnClick();
                EngineLoop.RunFrames(60);
            }
            Assert.True(UnityEngine.Object.FindObjectOfType<T>() != null, "the entry opens " + typeof(T).Name);
        }

        private static SelectablePlayer Entry(string name)
        {
            foreach (SelectablePlayer entry in UnityEngine.Object.FindObjectsOfType<SelectablePlayer>(true))
            {
                if (entry.PlayerData != null && entry.PlayerData.playerName == name)
                {
                    return entry;
                }
            }
            return null;
        }

        private static List<string> VisiblePlayerNames()
        {
            List<string> names = new List<string>();
            foreach (SelectablePlayer entry in UnityEngine.Object.FindObjectsOfType<SelectablePlayer>())
            {
                if (entry.PlayerData != null && entry.PlayerData.playerID != -1)
                {
                    names.Add(entry.PlayerData.playerName);
                }
            }
            names.Sort();
            return names;
        }

        private PlayerManager OpenPlayerManager()
        {
            scenes[SceneName.PlayerManager.ToString()] = BuildPlayerManager;
            scenes[PlayerManager.EXPANDED_CARD_SCENE] = BuildExpandedCard;
            Game.Instance.ActivateModule(SceneName.PlayerManager);
            EngineLoop.RunFrames(5);
            PlayerManager manager = GameModule.FindModule<PlayerManager>();
            Assert.True(manager != null, "the player manager's scene is loaded");
            BuildMenu<CreatePlayerGroup>("NewPlayerGroupDialog");
            BuildMenu<SharePlayersDialog>("ShareDialog");
            return manager;
        }

        private static PlayerManagerSort Sorter(PlayerManagerSort.SortField field)
        {
            foreach (PlayerManagerSort sorter in UnityEngine.Object.FindObjectsOfType<PlayerManagerSort>())
            {
                if (sorter.sortField == field)
                {
                    return sorter;
                }
            }
            return null;
        }

        /// <summary>Names on the cards, in the list's order.</summary>
        private static List<string> CardNames(PlayerManager manager)
        {
            List<string> names = new List<string>();
            for (int i = 0; i < manager.PlayersList.childCount; i++)
            {
                PlayerManagerElement card = manager.PlayersList.GetChild(i).GetComponent<PlayerManagerElement>();
                if (card != null && card.gameObject.activeSelf)
                {
                    names.Add(card.NameText.text);
                }
            }
            return names;
        }

        private static List<string> SortedCardNames(PlayerManager manager)
        {
            List<string> names = CardNames(manager);
            names.Sort();
            return names;
        }

        private static PlayerManagerElement Card(PlayerManager manager, string name)
        {
            for (int i = 0; i < manager.PlayersList.childCount; i++)
            {
                PlayerManagerElement card = manager.PlayersList.GetChild(i).GetComponent<PlayerManagerElement>();
                if (card != null && card.NameText.text == name)
                {
                    return card;
                }
            }
            return null;
        }

        private static T OpenMenu<T>(string menuName) where T : BaseMenu
        {
            T menu = BuildMenu<T>(menuName);
            MenuManager.Instance.SwitchMenu(menuName);
            Assert.True(menu.isActiveAndEnabled, menuName + " is shown");
            return menu;
        }

        // ---- The scenes' part ----

        private static void BuildPlayerSelector()
        {
            GameObject root = new GameObject("PlayerSelector");
            root.SetActive(false);
            PlayerSelector selector = root.AddComponent<PlayerSelector>();

            // The scrolling list: the new player button is the content's first child.
            ScrollRect scroll = Child<ScrollRect>(root.transform, "PlayersScroll");
            scroll.gameObject.AddComponent<ScrollRectAutoScroll>();
            scroll.viewport = Child<RectTransform>(scroll.transform, "Viewport");
            RectTransform holder = Child<RectTransform>(scroll.viewport, "PlayersHolder");
            holder.gameObject.AddComponent<HorizontalLayoutGroup>();
            holder.gameObject.AddComponent<ContentSizeFitter>();
            scroll.content = holder;
            SelectablePlayer newPlayerButton = Child<SelectablePlayer>(holder, "NewPlayerButton");
            newPlayerButton.gameObject.AddComponent<LayoutElement>().preferredWidth = 200;
            selector.newPlayerButtonInScroll = newPlayerButton;
            Set(selector, "playersScroll", scroll);
            Set(selector, "playersHolder", holder);

            // Prefabs, kept out of play.
            Transform prefabs = Child<RectTransform>(root.transform, "Prefabs");
            prefabs.gameObject.SetActive(false);
            selector.playerPrefab = Child<SelectablePlayer>(prefabs, "Player");
            selector.playerPrefab.gameObject.AddComponent<LayoutElement>().preferredWidth = 200;
            GameObject avatar = Child<RectTransform>(prefabs, "Avatar").gameObject;
            // The serializer gives the avatar's list of items to wear.
            avatar.AddComponent<PlayerAvatar>().itemsToWear = new List<GameObject>();
            avatar.AddComponent<Animator>();
            avatar.AddComponent<EyeFollower>();
            selector.avatarPrefab = avatar;

            // The buttons panel, with the test player button.
            selector.buttonsCanvas = Child<Canvas>(root.transform, "ButtonsCanvas");
            Transform panel = Child<RectTransform>(selector.buttonsCanvas.transform, "ButtonsPanel");
            ToggleWithCheats cheats = panel.gameObject.AddComponent<ToggleWithCheats>();
            GameObject testPlayer = Child<RectTransform>(panel, "TestPlayerButton").gameObject;
            testPlayer.AddComponent<DebugOnly>();
            cheats.toggleObjects = new[] { testPlayer };

            Fill(selector, 1);
            root.SetActive(true);
        }

        private static PlayerSearchField BuildSearchField(PlayerSelector selector)
        {
            GameObject root = new GameObject("SearchField");
            root.SetActive(false);
            PlayerSearchField search = root.AddComponent<PlayerSearchField>();
            Set(search, "playerSelector", selector);
            Fill(search, 1);
            // The field's background image, which shows the error colour.
            TMP_InputField input = Get<TMP_InputField>(search, "inputField");
            input.targetGraphic = input.gameObject.AddComponent<Image>();
            // The prefab calls TextUpdated when the text changes.
            Get<TMP_InputField>(search, "inputField").onValueChanged.AddListener(text => search.TextUpdated());
            root.SetActive(true);
            return search;
        }

        private static void BuildNewPlayerForm()
        {
            GameObject root = new GameObject("NewPlayerForm");
            root.SetActive(false);
            NewPlayerForm form = root.AddComponent<NewPlayerForm>();
            GameObject prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            GameObject button = new GameObject("LanguageButton", typeof(RectTransform));
            button.transform.SetParent(prefabs.transform, false);
            button.AddComponent<Toggle>();
            ContentLanguageButton labels = button.AddComponent<ContentLanguageButton>();
            labels.icon = Child<Image>(button.transform, "Icon");
            labels.nameText = Child<TextMeshProUGUI>(button.transform, "Name");
            labels.descriptionText = Child<TextMeshProUGUI>(button.transform, "Description");
            Set(form, "languageButtonPrefab", button);
            GameObject languageGroup = Child<RectTransform>(root.transform, "ContentLanguages").gameObject;
            languageGroup.AddComponent<ToggleGroup>();
            Set(form, "contentLanguageGroup", languageGroup);
            Set(form, "languageGroupContents", Child<RectTransform>(languageGroup.transform, "Contents"));
            Fill(form, 2);
            root.SetActive(true);
        }

        private static void BuildAvatarCustomization()
        {
            GameObject root = new GameObject("AvatarCustomization");
            root.SetActive(false);
            PlayerAvatarCustomization customization = root.AddComponent<PlayerAvatarCustomization>();
            Fill(customization, 1);
            root.SetActive(true);
        }

        private static void BuildPlayerManager()
        {
            GameObject root = new GameObject("PlayerManager");
            root.SetActive(false);
            PlayerManager manager = root.AddComponent<PlayerManager>();
            Transform prefabs = Child<RectTransform>(root.transform, "Prefabs");
            prefabs.gameObject.SetActive(false);
            manager.playerCardPrefab = Child<PlayerManagerElement>(prefabs, "PlayerCard").gameObject;
            manager.groupCardPrefab = Child<PlayerManagerElement>(prefabs, "GroupCard").gameObject;
            Set(manager, "infoCardPrefab", Child<TextMeshProUGUI>(prefabs, "InfoCard").gameObject);
            manager.PlayersList = Child<RectTransform>(root.transform, "PlayersList");
            manager.scrollRect = Child<ScrollRect>(root.transform, "Scroll");

            // A sort button per field, sorting by name first.
            Transform sorting = Child<RectTransform>(root.transform, "SortingButtons");
            foreach (PlayerManagerSort.SortField field in Enum.GetValues(typeof(PlayerManagerSort.SortField)))
            {
                PlayerManagerSort sorter = Child<PlayerManagerSort>(sorting, field.ToString());
                sorter.sortField = field;
                if (field == PlayerManagerSort.SortField.Name)
                {
                    manager.firstSort = sorter;
                }
            }

            GameObject groupListObject = Child<RectTransform>(root.transform, "PlayerGroupList").gameObject;
            groupListObject.SetActive(false);
            manager.playerGroupList = groupListObject.AddComponent<PlayerGroupList>();
            manager.playerGroupList.groupsDropdown = Child<TMP_Dropdown>(groupListObject.transform, "Dropdown");
            manager.playerGroupList.groupsDropdown.captionText = Child<TextMeshProUGUI>(groupListObject.transform, "Caption");
            groupListObject.SetActive(true);

            Fill(manager, 1);
            root.SetActive(true);
        }

        private static void BuildExpandedCard()
        {
            GameObject canvas = new GameObject("ExpandedCardCanvas", typeof(RectTransform));
            canvas.AddComponent<Canvas>();
            Child<PlayerManagerExpandedElement>(canvas.transform, "ExpandedCard");
        }

        private static EditLevelQueueMenu BuildLevelQueueMenu()
        {
            GameObject root = new GameObject("EditLevelQueueMenu", typeof(RectTransform));
            root.SetActive(false);
            EditLevelQueueMenu menu = root.AddComponent<EditLevelQueueMenu>();
            ScrollRect scroll = Child<ScrollRect>(root.transform, "Scroll");
            RectTransform contents = Child<RectTransform>(scroll.transform, "Contents");
            Set(menu, "queueItemModel", Child<LevelQueueUIEntry>(contents, "Row").gameObject);
            Set(menu, "addLevelButton", Child<Button>(contents, "AddLevel").transform);
            Set(menu, "queueContents", contents);
            UnityEngine.Object.DontDestroyOnLoad(root);
            return menu;
        }

        private static LevelPickerMenu BuildLevelPicker()
        {
            GameObject root = new GameObject("LevelPickerMenu", typeof(RectTransform));
            root.SetActive(false);
            LevelPickerMenu menu = root.AddComponent<LevelPickerMenu>();
            Transform streams = Child<RectTransform>(root.transform, "Streams");
            Button stream = Child<Button>(streams, "StreamButton");
            stream.image = stream.gameObject.AddComponent<Image>();
            Child<TextMeshProUGUI>(stream.transform, "Text");
            Transform levels = Child<RectTransform>(root.transform, "Levels");
            Toggle level = Child<Toggle>(levels, "LevelButton");
            level.image = level.gameObject.AddComponent<Image>();
            Child<TextMeshProUGUI>(level.transform, "Text");
            Child<RectTransform>(level.transform, "SupportLevel");
            Child<Image>(level.transform, "LevelIcon");
            ToggleGroup group = Child<ToggleGroup>(root.transform, "LevelGroup");
            level.group = group;
            Set(menu, "streamButtonModel", stream.gameObject);
            Set(menu, "streamButtonsHolder", streams);
            Set(menu, "levelButtonModel", level.gameObject);
            Set(menu, "levelButtonsHolder", levels);
            Set(menu, "levelSelectionGroup", group);
            Fill(menu, 1);
            UnityEngine.Object.DontDestroyOnLoad(root);
            return menu;
        }

        /// <summary>
        /// A menu held in the scene under the name the game opens it by, with its parts made; it
        /// stays inactive until the menu manager shows it.
        /// </summary>
        private static T BuildMenu<T>(string menuName) where T : BaseMenu
        {
            GameObject root = new GameObject(menuName, typeof(RectTransform));
            root.SetActive(false);
            T menu = root.AddComponent<T>();
            if (menu is EnterSharedCodeDialog)
            {
                TMP_InputField field = Child<TMP_InputField>(root.transform, "Code");
                Set(menu, "codeField", field);
                Set(menu, "validator", field.gameObject.AddComponent<TMPInputFieldValidator>());
            }
            else if (menu is PendingSharesDialog)
            {
                RectTransform list = Child<RectTransform>(root.transform, "Shares");
                PendingShareUIEntry model = Child<PendingShareUIEntry>(list, "ShareModel");
                Fill(model, 1);
                Set(menu, "shareItemModel", model.gameObject);
                Set(menu, "sharesListContents", list);
            }
            else if (menu is PlayerAdopter)
            {
                Transform prefabs = Child<RectTransform>(root.transform, "Prefabs");
                prefabs.gameObject.SetActive(false);
                ((PlayerAdopter)(object)menu).adoptablePlayerPrefab = Child<AdoptablePlayerEntry>(prefabs, "Entry");
            }
            Fill(menu, 2);
            UnityEngine.Object.DontDestroyOnLoad(root);
            return menu;
        }

        private static T Child<T>(Transform parent, string name) where T : Component
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return typeof(T) == typeof(RectTransform) ? (T)(Component)go.transform : go.AddComponent<T>();
        }

        /// <summary>
        /// Gives each unset serialized object field of a game class a child holding that component
        /// (a button on objects named as buttons), down to the depth given.
        /// </summary>
        private static void Fill(Component owner, int depth)
        {
            for (System.Type type = owner.GetType(); type != typeof(MonoBehaviour) && type != null; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeField), false);
                    if (serialized && field.FieldType.IsArray && field.GetValue(owner) == null)
                    {
                        field.SetValue(owner, Array.CreateInstance(field.FieldType.GetElementType(), 0));
                        continue;
                    }
                    System.Type fieldType = Concrete(field.FieldType);
                    if (!serialized || field.IsInitOnly || fieldType == null || (UnityEngine.Object)field.GetValue(owner) != null)
                    {
                        continue;
                    }
                    GameObject child = new GameObject(field.Name, typeof(RectTransform));
                    child.transform.SetParent(owner.transform, false);
                    Component component = null;
                    if (fieldType == typeof(Transform) || fieldType == typeof(RectTransform))
                    {
                        component = child.transform;
                    }
                    else if (fieldType != typeof(GameObject))
                    {
                        component = child.GetComponent(fieldType) ?? child.AddComponent(fieldType);
                    }
                    else if (field.Name.EndsWith("Button", StringComparison.OrdinalIgnoreCase))
                    {
                        child.AddComponent<Button>();
                    }
                    field.SetValue(owner, component == null ? (object)child : component);
                    // Components of the stand-in keep their defaults (as a prefab's do).
                    if (component is MonoBehaviour && depth > 1 && component.GetType().Assembly != typeof(MonoBehaviour).Assembly)
                    {
                        Fill(component, depth - 1);
                    }
                }
            }
        }

        private static System.Type Concrete(System.Type type)
        {
            if (type == typeof(TMP_Text))
            {
                return typeof(TextMeshProUGUI);
            }
            if (type == typeof(Graphic))
            {
                return typeof(Image);
            }
            if (type == typeof(LayoutGroup))
            {
                return typeof(HorizontalLayoutGroup);
            }
            if (type == typeof(GameObject) || (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract))
            {
                return type;
            }
            return null;
        }

        private static void Set(object target, string field, object value)
        {
            Field(target, field).SetValue(target, value);
        }

        private static T Get<T>(object target, string field)
        {
            return (T)Field(target, field).GetValue(target);
        }

        private static FieldInfo Field(object target, string name)
        {
            for (System.Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    return field;
                }
            }
            throw new ArgumentException("No field " + name + " in " + target.GetType().Name);
        }
    }
}
