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
using QuateVia.Host;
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
    /// The player screens through the game's own code: each scene is loaded as the host loads it
    /// (GameStart: the scene's class with its part file) and each menu is opened as the game opens
    /// it (from its prefab); the screens are driven by clicks on what they show (the host's
    /// mouse) and by typing into their fields.
    /// </summary>
    public class ScreenTests : IClassFixture<ServerFixture>, IDisposable
    {
        /// <summary>
        /// Comes from the class fixture, so every test in this class talks to the same server and
        /// the users they add pile up there; that is why LoggedInEmail makes each address unique.
        /// </summary>
        private readonly StandInServer server;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder under the
        /// temp path; the 32 hex digits of the "N" format keep two runs from sharing saved files.
        /// </summary>
        private readonly string dataPath = Path.Combine(Path.GetTempPath(), "QuateViaScreenTests_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Every message Unity logs during this test. ErrorShown and the research-code wait read
        /// it, always under a lock on the list itself.
        /// </summary>
        private readonly List<string> log = new List<string>();

        /// <summary>
        /// The order matters: the engine loop is reset and the log hooked before GameStart.Prepare,
        /// so messages logged while the data folder is set up are already captured, and storage is
        /// created for that folder before users and players are read from it.
        /// </summary>
        public ScreenTests(ServerFixture fixture)
        {
            server = fixture.server;
            // Clears whatever an earlier test left running in the shared engine loop before this
            // test builds its own scenes.
            EngineLoop.Reset();
            Application.logMessageReceived += OnLog;
            GameStart.Prepare(dataPath);
            DataStorage.CreateInstance(LaunchConfig.Instance);
            // Reads the users again from the new data folder, so users saved by an earlier test in
            // its own folder are not carried over.
            NewStart.ReadUsersAgain();
            // Drops players loaded from an earlier test's folder; otherwise lookups by name could
            // return objects that no longer match anything on disk.
            PlayerHandler.ClearLoadedPlayerCache();
            // A player left selected by an earlier test is left as the game leaves one.
            PlayerHandler.ExitPlayer();
            // Runs last, once storage, users and players are in place for this folder.
            EkapeliInitializer.Initialize();
        }

        /// <summary>
        /// Undoes, in one place, the static state the screens set: scene builder and build list,
        /// the pending new player and its language flag, the selector's highlight mark, the current
        /// player, the engine loop, the launch config and the data path. A test that leaves one of
        /// these set would change how the next one starts.
        /// </summary>
        public void Dispose()
        {
            // Unhooked first, so nothing logged while the statics are reset lands in a list no one
            // reads again.
            Application.logMessageReceived -= OnLog;
            SceneManager.sceneBuilder = null;
            SceneManager.buildScenes.Clear();
            BasePlayerCreationForm.newPlayer = null;
            BasePlayerCreationForm.AdjustImmigrantContentLanguage = false;
            // The mark of a new player to highlight stays for the next player selector (whose scene
            // these tests do not always load): it goes with the test.
            typeof(PlayerSelector).GetField("highlightNewPlayer", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            PlayerHandler.ExitPlayer();
            EngineLoop.Reset();
            // Back to the default game; the settings test switches LaunchConfig.Instance to
            // another game and would otherwise leave it for later tests.
            LaunchConfig.Instance = new LaunchConfig(GameID.Ekapeli);
            Application.persistentDataPath = null;
            // Deletes the whole folder with its contents. DirectoryNotFoundException derives from
            // IOException, so a folder that was never created is ignored too, as is one still held
            // open; the test's result does not depend on the cleanup.
            try
            {
                Directory.Delete(dataPath, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Handler for Application.logMessageReceived. It keeps only the message text; the stack
        /// trace and log type are dropped, so ErrorShown can match on text alone.
        /// </summary>
        private void OnLog(string message, string stackTrace, LogType type)
        {
            // Taken because the list is read while it may still grow; readers hold the same lock,
            // so adding and reading never overlap.
            lock (log)
            {
                log.Add(message);
            }
        }

        /// <summary>Whether an error dialog with the text has been shown (the menu manager logs each).</summary>
        private bool ErrorShown(string text)
        {
            // The log is never cleared during a test, so a dialog shown earlier in the same test
            // with the same text still counts as shown.
            lock (log)
            {
                // Both ends must match: the menu manager's prefix at the start and the localized
                // text at the end, for example "Error dialog: " followed by the text of the
                // wrongPIN entry.
                return log.Exists(line => line.StartsWith("Error dialog: ") && line.EndsWith(text));
            }
        }

        // ---- Player selection ----

        [Fact]
        public void PlayersAreListedSearchedAndSelectedWithTheirPin()
        {
            // Five local players, no user logged in: only Eino has a PIN. Five is one above the
            // four after which the selector shows its search field.
            Player aino = LocalPlayer("Aino", null);
            Player eino = LocalPlayer("Eino", "1234");
            foreach (string name in new[] { "Ville", "Oona", "Leo" })
            {
                LocalPlayer(name, null);
            }

            // Starts the selector as the game would; 30 frames give its scene time to load and to
            // fill the player list before anything is checked.
            PlayerSelector.StartPlayerSelector();
            EngineLoop.RunFrames(30);
            Assert.True(GameModule.FindModule<PlayerSelector>() != null, "the player selector's scene is loaded");
            Assert.Equal(LoadingStatus.Loaded, PlayerSelector.loadingStatus);
            // VisiblePlayerNames sorts the names, so this checks which players are listed, not the
            // order the list shows them in.
            Assert.Equal(new[] { "Aino", "Eino", "Leo", "Oona", "Ville" }, VisiblePlayerNames());

            // Searching by typing in the search field (shown with more than four players).
            TMP_InputField search = Shown("PlayerSelector/searchFieldCanvas/searchField/inputField").GetComponent<TMP_InputField>();
            // Setting text raises the field's change event, which filters the list at once without
            // running frames. Only "Eino" contains "ein" once case is ignored, so the expected
            // single result also checks that the search is not case-sensitive.
            search.text = "ein";
            Assert.Equal(new[] { "Eino" }, VisiblePlayerNames());
            // An empty search brings back all five players.
            search.text = string.Empty;
            Assert.Equal(5, VisiblePlayerNames().Count);

            // Eino has a PIN: a wrong one is refused.
            string einoEntry = "PlayerSelector/playersCanvas/ScrollPanel/Viewport/playersHolder/Eino";
            ClickUntilMenu<PINBaseMenu>(einoEntry);
            PINBaseMenu pin = UnityEngine.Object.FindObjectOfType<PINBaseMenu>();
            // The pad must be the PIN entry kind of PINBaseMenu, not another pad built on the same
            // base.
            Assert.IsType<PINMenu>(pin);
            // Taps 9, 9, 9, 9 on the pad; since 9999 is not the code, the selector must show the
            // error dialog and must leave the current player null.
            Press(pin, "9999");
            Assert.True(Shown("ErrorDialog") != null && ErrorShown(Language.Get("wrongPIN")), "a wrong PIN is told");
            Assert.Null(PlayerHandler.CurrentPlayer);
            // The error dialog is closed before the retry; the entry is tapped again because the
            // pad is gone after a refused code.
            Click("ErrorDialog/CloseButton");

            // The right PIN selects Eino, and the level selector starts for him.
            ClickUntilMenu<PINBaseMenu>(einoEntry);
            // The right code selects the player at once; the headphone reminder's flag is set by
            // the selection, before any frame runs.
            Press(UnityEngine.Object.FindObjectOfType<PINBaseMenu>(), "1234");
            Assert.Equal(eino.playerID, PlayerHandler.CurrentPlayer.playerID);
            Assert.True(HeadPhoneReminder.newPlayerSelected);
            // The level selector is loaded through frames; the player must still be the current
            // player after the scene change.
            WaitFor(() => Game.Instance.CurrentSceneName == BaseLevelSelector.DefaultLevelSelectorType);
            Assert.Equal(eino.playerID, PlayerHandler.CurrentPlayer.playerID);
            Assert.NotEqual(aino.playerID, PlayerHandler.CurrentPlayer.playerID);
        }

        // ---- Player creation ----

        [Fact]
        public void NewPlayerIsCreatedWithNameGenderAndGroupsAndAnEmptyNameIsRefused()
        {
            // Logs in a fresh server user, so the new player is registered for that user rather
            // than kept only on the device.
            User user = LoggedInUser();
            // The group is made on the server first, so the group dialog later has an entry named
            // "Class 1A" to click.
            long groupID = AddGroup("Class 1A");

            // Opened as the new player button opens it; five frames let the form's scene load
            // before the module is looked up.
            NewPlayerButton.OpenNewPlayerCreation();
            EngineLoop.RunFrames(5);
            NewPlayerForm form = GameModule.FindModule<NewPlayerForm>();
            Assert.True(form != null, "the new player button opens the form");

            // An empty name: the create button stays off and a click does nothing.
            form.playerNameField.text = "   ";
            Assert.False(form.createButton.interactable);
            Click("PlayerInfoEdit/createButton");
            EngineLoop.RunFrames(2);
            Assert.True(Shown("PlayerInfoEdit/nameAndGenderGroup") != null, "the form stays on the name");
            // Still on the name step: the active scene is still the player info edit scene.
            Assert.Equal(SceneName.PlayerInfoEdit.ToString(), SceneManager.GetActiveScene().name);

            form.playerNameField.text = "Aino";
            Assert.True(form.createButton.interactable);
            // Picks the girl gender; this is read back as Gender.girl once the player is saved.
            Click("PlayerInfoEdit/nameAndGenderGroup/girlToggle");

            // The groups of the new player.
            Click("PlayerInfoEdit/nameAndGenderGroup/NewPlayerAssignGroupsButton");
            Click("PlayerGroupAssignDialog/groupsHolder/Class 1A");
            Click("PlayerGroupAssignDialog/applyButton");
            // The dialog's apply stores the choice in a static list on the form, read when the
            // player is registered.
            Assert.Equal(new List<long> { groupID }, BasePlayerCreationForm.SelectedGroupsForNewPlayer);

            // Through the form's steps (a content language when the game has them, the settings).
            for (int step = 0; step < 5 && SceneManager.GetActiveScene().name == SceneName.PlayerInfoEdit.ToString(); step++)
            {
                GameObject languages = Shown("PlayerInfoEdit/contentLanguageGroup/languageGroupContents");
                if (languages != null && languages.transform.childCount > 0)
                {
                    Click("PlayerInfoEdit/contentLanguageGroup/languageGroupContents/" + languages.transform.GetChild(0).name);
                }
                Click("PlayerInfoEdit/createButton");
                EngineLoop.RunFrames(3);
            }
            // Leaving the form leads to the avatar customization scene, with the new player still
            // pending in the form's static field.
            Assert.Equal(SceneName.PLAYER_CREATION.ToString(), SceneManager.GetActiveScene().name);
            Assert.Equal("Aino", BasePlayerCreationForm.newPlayer.playerName);

            // A hair colour chosen, then the avatar customization's Apply registers the player,
            // and the selector opens.
            EngineLoop.RunFrames(2);
            // The hair colour chooser's buttons; more than one child means there is a colour
            // beyond the first to pick.
            Transform colours = Shown("PLAYER_CREATION/colorChoosers/Hair/Colors").transform;
            Assert.True(colours.childCount > 1, "the unlocked hair colours are offered");
            // The last colour button is chosen, so the saved hair colour differs from the first
            // one offered; its unlock's prefab ID is checked after saving.
            ColorSelectionButton colour = colours.GetChild(colours.childCount - 1).GetComponent<ColorSelectionButton>();
            Click("PLAYER_CREATION/colorChoosers/Hair/Colors/" + colour.name);
            // Apply registers the player with the server and then opens player selection; that
            // scene change is the signal that registration ended.
            Click("PLAYER_CREATION/applyButton");
            WaitFor(() => SceneManager.GetActiveScene().name == SceneName.PlayerSelector.ToString());

            // Clears the loaded players, so the checks below use the player as the user's data now
            // gives it rather than the object the screens held.
            PlayerHandler.ClearLoadedPlayerCache();
            Player created = user.GetPlayer("Aino");
            Assert.NotNull(created);
            Assert.True(created.IsRegistered);
            Assert.Equal(Gender.girl, created.gender);
            // Avatar settings come from local data, so they are loaded before the hair colour is
            // compared.
            created.LoadLocalData();
            Assert.Equal(colour.colorUnlock.prefabID, created.avatarSettings.HairColorPrefabID);
            Assert.True(user.LoadPlayerGroup(groupID).ContainsPlayerID(created.playerID));
            // Besides the chosen group, the new player is also in the user's default group.
            Assert.True(user.LoadDefaultGroup().ContainsPlayerID(created.playerID));
            // Registration clears the pending new player, so a later form does not start with it.
            Assert.Null(BasePlayerCreationForm.newPlayer);
        }

        // ---- Player management ----

        [Fact]
        public void PlayersAreSortedAndGroupsCreatedRenamedFilledAndRemoved()
        {
            // Players are registered straight through PlayerHandler, without screens; the checks
            // are about sorting and groups.
            User user = LoggedInUser();
            RegisterPlayer("Ville", User.DEFAULT_GROUP_ID);
            RegisterPlayer("Aino", User.DEFAULT_GROUP_ID);
            // The pause puts Eino's creation time after the other two, so sorting by creation date
            // has at least one player whose place depends on the timestamp.
            Thread.Sleep(20);
            RegisterPlayer("Eino", User.DEFAULT_GROUP_ID);
            // Fetches groups and players from the server into the user, so the manager lists the
            // three registered players.
            GroupsAndPlayers();
            PlayerManager manager = OpenPlayerManager();

            // Sorting by each field from the sorting panel; a second click turns the order over.
            Assert.Equal(new[] { "Aino", "Eino", "Ville" }, CardNames(manager));
            Click("PlayerManager/actionPanel/sortingButton");
            // Kept to check later that it resets once another field is chosen.
            PlayerManagerSort byName = Sorter(PlayerManagerSort.SortField.Name);
            // Name is already the active sort, so this click turns the order over: descending.
            Click("PlayerManager/sortingPanel/Name");
            Assert.Equal(new[] { "Ville", "Eino", "Aino" }, CardNames(manager));
            // Sorting by creation date: Ville and Aino may share a timestamp, so the expected
            // order is built the same way, with ties broken by name ignoring case.
            Click("PlayerManager/sortingPanel/CreatedDate");
            List<PlayerManagerElement> cards = new List<PlayerManagerElement> { Card(manager, "Aino"), Card(manager, "Eino"), Card(manager, "Ville") };
            // Oldest first; for equal timestamps the names are compared without case, as the
            // assertion below expects of the manager.
            cards.Sort((a, b) => a.playerRef.createdTimeStamp != b.playerRef.createdTimeStamp
                ? a.playerRef.createdTimeStamp.CompareTo(b.playerRef.createdTimeStamp)
                : string.Compare(a.playerRef.playerName, b.playerRef.playerName, StringComparison.OrdinalIgnoreCase));
            Assert.Equal(cards.ConvertAll(c => c.NameText.text), CardNames(manager));
            // Only the active sorter keeps a non-zero sort value; choosing creation date reset the
            // name sorter to zero.
            Assert.Equal(0, byName.sortValue);
            // Each sort button in turn: after its click it is the active sorter, all three cards
            // are still shown and a card's info line shows the field being sorted by.
            foreach (PlayerManagerSort sorter in UnityEngine.Object.FindObjectsOfType<PlayerManagerSort>())
            {
                Click("PlayerManager/sortingPanel/" + sorter.name);
                Assert.NotEqual(0, sorter.sortValue);
                Assert.Equal(3, CardNames(manager).Count);
                string info = Card(manager, "Aino").InfoText.text;
                if (sorter.sortField == PlayerManagerSort.SortField.Name)
                {
                    Assert.Equal(string.Empty, info);
                }
                else
                {
                    // Other fields put their button's label and a colon before the value, for
                    // example "CreatedDate: " followed by a date.
                    Assert.StartsWith(sorter.buttonText.text + ": ", info);
                }
            }

            // A new group, named in the dialog the group tab's button opens.
            manager.SwitchToGroupsTab();
            Click("PlayerManager/groupActionPanel/newPlayerGroupButton");
            CreatePlayerGroup dialog = UnityEngine.Object.FindObjectOfType<CreatePlayerGroup>();
            // A blank name keeps the accept button off, like the player form's name.
            dialog.groupNameField.text = "  ";
            Assert.False(dialog.acceptButton.interactable);
            dialog.groupNameField.text = "Class 1A";
            Click("NewPlayerGroupDialog/acceptButton");
            // Waits until the server's answer has added the group to the user and the dialog has
            // closed.
            WaitFor(() => FindGroup(user, "Class 1A") != null && !MenuManager.Instance.InMenus());
            PlayerGroup group = FindGroup(user, "Class 1A");

            // Renamed from the groups tab.
            manager.SwitchToGroupsTab();
            Assert.Equal(new[] { "Class 1A" }, CardNames(manager));
            // Ticking a card's toggle puts the manager in selection mode, which the rename button
            // acts on.
            Click(Card(manager, "Class 1A").selectionToggle);
            Assert.Equal(PlayerManager.PlayerManagerMode.Selection, manager.CurrentMode);
            Click("PlayerManager/groupActionPanel/renameGroupButton");
            dialog = UnityEngine.Object.FindObjectOfType<CreatePlayerGroup>();
            // The rename dialog is the same dialog as for a new group, filled with the current
            // name.
            Assert.Equal("Class 1A", dialog.groupNameField.text);
            dialog.groupNameField.text = "Class 1B";
            Click("NewPlayerGroupDialog/acceptButton");
            WaitFor(() => !MenuManager.Instance.InMenus());
            // The rename changes the same PlayerGroup object the user holds; it is not swapped for
            // a new object.
            Assert.Equal("Class 1B", group.groupName);
            Assert.Equal(new[] { "Class 1B" }, CardNames(manager));

            // Two players moved into the group.
            Click("PlayerManager/Tabs/PlayersTab");
            Click(Card(manager, "Aino").selectionToggle);
            Click(Card(manager, "Ville").selectionToggle);
            Click("PlayerManager/actionPanel/groupSelectorButton");
            Click("PlayerGroupAssignDialog/groupsHolder/Class 1B");
            Click("PlayerGroupAssignDialog/applyButton");
            WaitFor(() => !MenuManager.Instance.InMenus());
            // Two members, and Eino, left unselected, is not one of them.
            Assert.Equal(2, group.count);
            Assert.True(group.ContainsPlayerID(Card(manager, "Aino").playerID));
            Assert.False(group.ContainsPlayerID(Card(manager, "Eino").playerID));
            // Reloads groups and players from the server: the group still has two members there,
            // and all three players come back.
            List<Player> fromServer = GroupsAndPlayers();
            Assert.Equal(2, user.LoadPlayerGroup(group.groupID).count);
            Assert.Equal(3, fromServer.Count);

            // The group's card opens its players.
            manager = GameModule.FindModule<PlayerManager>();
            Click("PlayerManager/Tabs/GroupsTab");
            // Opening a group's card sets the user's current group, and the players tab then shows
            // only its members.
            Card(manager, "Class 1B").OnCardClicked();
            Assert.Equal(group.groupID, user.CurrentGroup.groupID);
            // Sorted before the comparison, so the order of the member cards does not matter.
            Assert.Equal(new[] { "Aino", "Ville" }, SortedCardNames(manager));

            // And removed.
            user.CurrentGroup = user.LoadDefaultGroup();
            Click("PlayerManager/Tabs/GroupsTab");
            Click(Card(manager, "Class 1B").selectionToggle);
            Click("PlayerManager/groupActionPanel/removePlayerGroupButton");
            // The removal asks for confirmation before anything is sent.
            Click("ConfirmDialog/AcceptButton");
            // The rights go on the connection's thread; the screen updates when the answer reaches
            // the main thread and the progress dialog closes.
            WaitFor(() => user.playerGroupRights.Find(r => r.groupID == group.groupID) == null && !MenuManager.Instance.InMenus() && !ProgressDialogUI.progressDialogVisible);
            // With its only group removed, the groups tab shows no cards.
            Assert.Empty(CardNames(manager));
        }

        [Fact]
        public void PlayersAreSharedByACodeThatTheOtherUserEntersAndAccepts()
        {
            // The sharer's address is kept: the receiving user's groups tab later shows a group
            // card named with it.
            string teacher = LoggedInEmail();
            long villeID = RegisterPlayer("Ville", User.DEFAULT_GROUP_ID);
            RegisterPlayer("Aino", User.DEFAULT_GROUP_ID);
            GroupsAndPlayers();
            PlayerManager manager = OpenPlayerManager();

            // Shared from the player manager: the code is shown.
            Click(Card(manager, "Ville").selectionToggle);
            // Only Ville is ticked, so the dialog's selected IDs hold just his ID.
            Click("PlayerManager/actionPanel/sharePlayersButton");
            SharePlayersDialog share = UnityEngine.Object.FindObjectOfType<SharePlayersDialog>();
            Assert.Equal(new List<long> { villeID }, share.SelectedIDs);
            Click("ShareDialog/shareButton");
            // The code arrives from the server; the dialog then shows it in its field.
            WaitFor(() => share.ShareCode != null);
            Assert.True(share.shareCodeField.gameObject.activeSelf);
            Assert.Equal(share.ShareCode, share.shareCodeField.text);
            string code = share.ShareCode;
            Click("ShareDialog/closeButton");

            // Another user enters a wrong code, then the right one, and accepts.
            User parent = LoggedInUser();
            Assert.NotEqual(teacher, parent.UserName);
            Assert.Null(parent.GetPlayer("Ville"));
            Click("PlayerManager/EnterShareCodeButton");
            TMP_InputField codeField = Shown("EnterSharedCodeDialog/codeField").GetComponent<TMP_InputField>();
            Button accept = Shown("EnterSharedCodeDialog/acceptButton").GetComponent<Button>();
            // Too short to be a code: accept stays off.
            codeField.text = "zzzz";
            Assert.False(accept.interactable);
            // Has the form of a code, so accept turns on; the server does not know it, which gives
            // the failed-share error.
            codeField.text = "zzzz-zzzz-zzzz";
            Assert.True(accept.interactable);
            Click("EnterSharedCodeDialog/acceptButton");
            WaitFor(() => Shown("ErrorDialog") != null);
            Assert.True(ErrorShown(Language.Get("sharing_failedToGetShare")));
            Click("ErrorDialog/CloseButton");

            // The real code opens the confirm dialog once the server has found the share.
            codeField.text = code;
            Click("EnterSharedCodeDialog/acceptButton");
            WaitFor(() => Shown("ConfirmShareDialog/acceptButton") != null);
            Click("ConfirmShareDialog/acceptButton");
            // Once the shared players are loaded, the manager lists the user's own players again,
            // and its groups tab shows the group shared by the teacher.
            WaitFor(() => Card(manager, "Ville") == null);
            Click("PlayerManager/Tabs/GroupsTab");
            // The shared player comes with a group named after the sharer's address.
            Assert.NotNull(Card(manager, teacher));
            Player shared = parent.GetPlayer("Ville");
            Assert.NotNull(shared);
            Assert.Equal(villeID, shared.playerID);
            // Only the selected player was shared; Aino stays with the sharer.
            Assert.Null(parent.GetPlayer("Aino"));
        }

        [Fact]
        public void PendingSharesAreListedFromThePlayerSelectorsNotice()
        {
            // The first login is the receiver; the second, at the next line, is a new user who
            // shares with the receiver's address.
            string parentEmail = LoggedInEmail();
            LoggedInUser();
            RegisterPlayer("Ville", User.DEFAULT_GROUP_ID);
            RegisterPlayer("Aino", User.DEFAULT_GROUP_ID);
            GroupsAndPlayers();
            PlayerManager manager = OpenPlayerManager();
            Click(Card(manager, "Ville").selectionToggle);
            Click(Card(manager, "Aino").selectionToggle);
            Click("PlayerManager/actionPanel/sharePlayersButton");
            SharePlayersDialog share = UnityEngine.Object.FindObjectOfType<SharePlayersDialog>();
            // Shared to an address instead of only by code, so the share waits in the receiver's
            // pending list.
            share.emailField.text = parentEmail;
            Click("ShareDialog/shareButton");
            WaitFor(() => share.ShareCode != null);
            Click("ShareDialog/closeButton");

            // The receiver's player selection tells of the share; its notice lists it.
            Login(parentEmail, "password1");
            PlayerSelector.ForcePlayersReload();
            PlayerSelector.StartPlayerSelector();
            WaitFor(() => Shown("PlayerSelector/buttonsCanvas/ButtonsPanel/IncomingPlayerShareNotification") != null);
            Click("PlayerSelector/buttonsCanvas/ButtonsPanel/IncomingPlayerShareNotification");
            Transform list = Shown("PendingSharesDialog/Shares").transform;
            // Two children once the share is listed; the second is read as the share's entry.
            WaitFor(() => list.childCount == 2);
            PendingShareUIEntry entry = list.GetChild(1).GetComponent<PendingShareUIEntry>();
            // Named by its number of players, here the sharing_unitPlayers text formatted with 2.
            Assert.Equal(string.Format(Language.Get("sharing_unitPlayers"), 2), entry.shareName.text);
            // The entry's info shows the sharer, an address with an "@".
            Assert.Contains("@", entry.shareInfo.text);
            Click("PendingSharesDialog/doneButton");
            // Done closes the list, so its path no longer resolves.
            Assert.Null(Shown("PendingSharesDialog/Shares"));

            // Accepted from the list, the players come in the sharer's group, which player
            // selection (opened again) offers in its group list.
            Click("PlayerSelector/buttonsCanvas/ButtonsPanel/IncomingPlayerShareNotification");
            WaitFor(() => list.childCount == 2);
            // The entry's details button leads to the same confirm dialog as entering a code.
            Click(list.GetChild(1).GetComponent<PendingShareUIEntry>().detailsButton);
            Click("ConfirmShareDialog/acceptButton");
            WaitFor(() => Shown("PlayerSelector/playerGroupPanel/playerGroupList/groupsDropdown") != null);
            // The player selector's group dropdown then offers two groups; the one shared is among
            // them.
            Assert.Equal(2, UnityEngine.Object.FindObjectOfType<TMP_Dropdown>().options.Count);
        }

        [Fact]
        public void LocalPlayersAreAdoptedByTheUserWhoLogsIn()
        {
            // Saved while no user is logged in, so the player has no server registration.
            Player local = LocalPlayer("Aino", null);
            Assert.False(local.IsRegistered);
            User user = LoggedInUser();

            // Player selection opens it for a user with local players, each selected.
            PlayerSelector.StartPlayerSelector();
            WaitFor(() => Shown("PlayerAdoption/adoptButton") != null);
            PlayerAdopter adopter = UnityEngine.Object.FindObjectOfType<PlayerAdopter>();
            List<AdoptablePlayerEntry> entries = new List<AdoptablePlayerEntry>(adopter.playersHolder.GetComponentsInChildren<AdoptablePlayerEntry>());
            Assert.Single(entries);
            Assert.Equal(local.playerID, entries[0].PlayerID);
            Button adopt = Shown("PlayerAdoption/adoptButton").GetComponent<Button>();
            // Unticking the only entry leaves nothing to adopt, so the button turns off; ticking
            // it again turns the button back on.
            Click(entries[0].toggle);
            Assert.False(adopt.interactable);
            Click(entries[0].toggle);
            Assert.True(adopt.interactable);

            Click("PlayerAdoption/adoptButton");
            // The group assignment dialog may follow adoption; when it is shown, its default
            // choice is applied.
            if (Shown("PlayerGroupAssignDialog") != null)
            {
                Click("PlayerGroupAssignDialog/applyButton");
            }
            WaitFor(() => !MenuManager.Instance.InMenus());

            // Player selection, opened again, lists the adopted player.
            WaitFor(() => VisiblePlayerNames().Contains("Aino"));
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
            // This game's level selector has the exit button and stats the test uses; Dispose puts
            // back the default game.
            LaunchConfig.Instance = new LaunchConfig(GameID.Pseudo_GAME);
            Player player = LocalPlayer("Aino", null);
            // Aino plays: chosen in player selection, a minute at the level selector (a key held, so
            // that it does not pause), out by its exit button; then chosen again and out at once, so
            // that the minute is the time of a module ended.
            PlayerSelector.StartPlayerSelector();
            // Two rounds: the first runs 1 × 3700 frames at the level selector, the second 0
            // frames, so the only play time recorded is from the first; a left shift held keeps
            // the game from pausing.
            for (int minutes = 1; minutes >= 0; minutes--)
            {
                EngineLoop.RunFrames(30);
                Click("PlayerSelector/playersCanvas/ScrollPanel/Viewport/playersHolder/Aino");
                WaitFor(() => GameModule.FindModule<BaseLevelSelector>() != null);
                Input.SetKeyDown(KeyCode.LeftShift);
                EngineLoop.RunFrames(minutes * 3700);
                Input.SetKeyUp(KeyCode.LeftShift);
                Click(BaseLevelSelector.DefaultLevelSelectorType + "/exitButton");
                WaitFor(() => GameModule.FindModule<PlayerSelector>() != null);
            }
            PlayerManager manager = OpenPlayerManager();
            PlayerManagerElement card = Card(manager, "Aino");

            // Clicking the card opens its expanded form, with stats rows and a settings button.
            Click("PlayerManager/Scroll/Viewport/PlayersList/" + card.name);
            WaitFor(() => Shown("PlayerManagerExpandedCard/settingsButton") != null);
            PlayerManagerExpandedElement expanded = UnityEngine.Object.FindObjectOfType<PlayerManagerExpandedElement>();
            Assert.Equal("Aino", expanded.NameText.text);
            // Its stats rows, copied from the scene's row model: each stat's name and value.
            Transform rows = Shown("PlayerManagerExpandedCard/statRows").transform;
            // The three labels, in the order the rows are built.
            string[] stats = { "CreatedDate", "LastPlayed", "PlayTime" };
            for (int i = 0; i < stats.Length; i++) Assert.Equal(stats[i], rows.GetChild(i).Find("label").GetComponent<TMP_Text>().text);
            // The player was created today, in the current culture's short date format.
            Assert.Equal(DateTime.Now.ToString("d"), rows.GetChild(0).Find("value").GetComponent<TMP_Text>().text);
            // The 3700 frames of the first round count as one minute of play time.
            Assert.Equal("0:01", rows.GetChild(2).Find("value").GetComponent<TMP_Text>().text);
            Click("PlayerManagerExpandedCard/settingsButton");
            PlayerSettingsMenu settings = UnityEngine.Object.FindObjectOfType<PlayerSettingsMenu>();
            Assert.True(settings != null && settings.isActiveAndEnabled, "the settings are shown");
            // The settings menu works on the same Player object as the card.
            Assert.Same(card.playerRef, settings.CurrentPlayer);

            // Letter case, reading level and content language, chosen in their dropdowns.
            Shown("PlayerSettingsMenu/lettercaseDropdown").GetComponent<TMP_Dropdown>().value = 2;
            ReadingLevelSetting[] readingLevels = GameSettings.generalSettings.ReadingLevelSettingsAvailable;
            // Only when the game defines reading levels; the last one is chosen and checked after
            // saving.
            if (readingLevels != null)
            {
                Shown("PlayerSettingsMenu/readingLevelDropdown").GetComponent<TMP_Dropdown>().value = readingLevels.Length - 1;
            }
            // Index 1 of the language dropdown corresponds to the first language in the
            // ContentLanguages asset; the card shows that language's code right away.
            Shown("PlayerSettingsMenu/immigrantLangDropdown").GetComponent<TMP_Dropdown>().value = 1;
            string language = Resources.Load<ContentLanguageAsset>("ContentLanguages").languages[0].languageCode;
            Assert.Equal(language, Card(manager, "Aino").contentLanguageText.text);

            // Back from settings, then the expanded card closed; the checks below read the saved
            // player.
            MenuManager.Instance.BackToPreviousMenu();
            Click("PlayerManagerExpandedCard/closeButton");

            PlayerHandler.ClearLoadedPlayerCache();
            Player saved = UserHandler.Instance.CurrentUser.GetPlayer("Aino");
            saved.LoadLocalData();
            // Matches the dropdown index 2 set above.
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
            // Opened as the expanded card's settings button opens it.
            MenuManager.Instance.SwitchMenu("PlayerSettingsMenu", go => go.GetComponent<PlayerSettingsMenu>().CurrentPlayer = player);

            // The game's pass code is a house pass code. A wrong password: told, and no pad.
            Click("PlayerSettingsMenu/setHousePassCodeButton");
            TextFieldDialog password = UnityEngine.Object.FindObjectOfType<TextFieldDialog>();
            // The dialog masks what is typed.
            Assert.True(password.IsPassword);
            password.Text = "wrong";
            Click("TextFieldDialog/AcceptButton");
            WaitFor(() => Shown("ErrorDialog") != null);
            Assert.True(ErrorShown(Language.Get("playerManager_passwordVerifyFailed")));
            // A wrong password shows the error and no pad opens.
            Assert.True(UnityEngine.Object.FindObjectOfType<PINBaseMenu>() == null);
            Click("ErrorDialog/CloseButton");

            // The right one opens the pad; the code is saved on the server.
            Click("PlayerSettingsMenu/setHousePassCodeButton");
            UnityEngine.Object.FindObjectOfType<TextFieldDialog>().Text = "password1";
            Click("TextFieldDialog/AcceptButton");
            WaitFor(() => UnityEngine.Object.FindObjectOfType<PINBaseMenu>() != null);
            // Four letter keys; the house pass code pad has letters where the PIN pad has digits.
            Press(UnityEngine.Object.FindObjectOfType<PINBaseMenu>(), "BDFH");
            Click("HousePassCodeMenu/applyButton");
            // The progress dialog closes once the server has answered the save.
            WaitFor(() => !ProgressDialogUI.progressDialogVisible);
            Assert.Equal("BDFH", player.passCode);
            // An answer other than success would show a message dialog; none is shown.
            Assert.True(UnityEngine.Object.FindObjectOfType<MessageDialogUI>() == null, "the server took the PIN");
        }

        // ---- Level picker and level queue ----

        [Fact]
        public void LevelsArePickedIntoTheQueueTheQueueIsEditedAndSavedAndAPickedLevelStarts()
        {
            // A local player with loaded progress, since the queue is saved in the player's
            // progress settings.
            Player player = LocalPlayer("Aino", null);
            player.LoadLocalData();
            // Opened as the player manager's level queue button opens it.
            MenuManager.Instance.SwitchMenu("EditLevelQueueMenu", go =>
            {
                EditLevelQueueMenu menu = go.GetComponent<EditLevelQueueMenu>();
                menu.SelectedPlayers = new List<Player> { player };
                // Starting with no queue and nothing changed, as the player manager's button opens
                // it.
                menu.LevelQueue = null;
                menu.IsDirty = false;
            });
            EditLevelQueueMenu queueMenu = UnityEngine.Object.FindObjectOfType<EditLevelQueueMenu>();

            List<string> picked = new List<string>();
            // Two picks: each opens the picker, chooses the level at child i (1, then 2) and
            // applies; the level added is the queue's last, recorded in pick order.
            for (int i = 1; i <= 2; i++)
            {
                Click("EditLevelQueueMenu/Scroll/Contents/AddLevel");
                Assert.NotNull(Shown("LevelPickerMenu"));
                // One frame lets the picker fill its level list.
                EngineLoop.RunFrames(1);
                Transform levels = Shown("LevelPickerMenu/Levels").transform;
                Click(levels.GetChild(i).GetComponent<Toggle>());
                // Apply turns on only once a level is chosen.
                Assert.True(Shown("LevelPickerMenu/applyButton").GetComponent<Button>().interactable);
                Click("LevelPickerMenu/applyButton");
                picked.Add(queueMenu.LevelQueue[queueMenu.LevelQueue.Count - 1]);
            }
            Assert.Equal(2, queueMenu.LevelQueue.Count);
            Transform rows = Shown("EditLevelQueueMenu/Scroll/Contents").transform;
            // Two queue entries and two other rows; the entries are children 1 and 2, as the
            // clicks below use.
            Assert.Equal(4, rows.childCount);

            // The first moved down, then the (new) last removed.
            Click(rows.GetChild(1).GetComponent<LevelQueueUIEntry>().downButton);
            Assert.Equal(new List<string> { picked[1], picked[0] }, queueMenu.LevelQueue);
            // Child 2 now holds the first pick; removing it leaves only the second.
            Click(rows.GetChild(2).GetComponent<LevelQueueUIEntry>().removeButton);
            Assert.Equal(new List<string> { picked[1] }, queueMenu.LevelQueue);
            Click("EditLevelQueueMenu/ApplyButton");
            // Apply closes the menu and saves the queue on the player.
            Assert.False(MenuManager.Instance.InMenus());

            PlayerHandler.ClearLoadedPlayerCache();
            Player saved = UserHandler.Instance.CurrentUser.GetPlayer("Aino");
            saved.LoadLocalData();
            // Read back from the reloaded player's progress; null is the fallback when the setting
            // is missing.
            Assert.Equal(new List<string> { picked[1] }, saved.progress.GetSetting<List<string>>(ProgressID.levelQueue, null));

            // A level picked to be played starts in its mini-game.
            GameLevel chosen = null;
            // The picker's selection callback is given here; it keeps the level and starts it
            // through the game handler.
            MenuManager.Instance.SwitchMenu("LevelPickerMenu", go => go.GetComponent<LevelPickerMenu>().OnLevelSelected = l =>
            {
                chosen = l;
                GameHandler.Instance.StartLevel(l);
            });
            EngineLoop.RunFrames(1);
            // The first stream's second level plays in BubbleGame, a mini-game of this build (its
            // generic first level may choose a mini-game that has no scene here).
            Click(Shown("LevelPickerMenu/Levels").transform.GetChild(2).GetComponent<Toggle>());
            Click("LevelPickerMenu/applyButton");
            Assert.NotNull(chosen);
            Assert.Equal(chosen.FullName, GameHandler.Instance.CurrentLevel.FullName);
            // Starting a level switches to the level scene at once; two frames later the
            // mini-game's own scene is active, named after the level's game module.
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
            // The dialog only calls the listener it is given; the flag shows the button reached
            // it.
            MenuManager.Instance.SwitchMenu("LoginFailDialog", go => go.GetComponent<LoginFailDialog>().forgotPasswordListener = () => forgot = true);
            Click("LoginFailDialog/ForgotPasswordButton");
            Assert.True(forgot);

            // Error log view: opened by an error in a debug build, its lines appended.
            bool debugWas = Game.IsDebugBuild;
            // The error log view opens only in debug builds; the flag is put back in finally so a
            // failed assert does not leave it set for other tests.
            Game.IsDebugBuild = true;
            try
            {
                ErrorLogView.LogError("Disk full");
                Assert.True(ErrorLogView.HasInstance);
                // Error lines are shown wrapped in a red colour tag.
                Assert.Contains(Shown("ErrorLogView/content").GetComponentsInChildren<TMP_Text>(), t => t.text == "<color=red>Disk full");
                MenuManager.Instance.CloseAllMenus();
            }
            finally
            {
                Game.IsDebugBuild = debugWas;
            }

            // Feedback screen (its button's OpenMenu): the screenshot taken first; submit only with text.
            MenuManager.Instance.SwitchMenu("FeedbackScreen");
            EngineLoop.RunFrames(2);
            Assert.NotNull(QuateVia.camera.ScreenShotTaker.LoadScreenshot());
            FeedbackScreen feedback = UnityEngine.Object.FindObjectOfType<FeedbackScreen>();
            Assert.True(feedback.isActiveAndEnabled);
            // Submit stays off while the text is empty or only spaces.
            Assert.False(feedback.submitButton.interactable);
            feedback.feedbackInput.text = "   ";
            Assert.False(feedback.submitButton.interactable);
            feedback.feedbackInput.text = "The bird is too fast";
            Assert.True(feedback.submitButton.interactable);
            MenuManager.Instance.CloseAllMenus();

            // Account deletion from the player manager: a wrong password keeps the account, the
            // right one deletes it.
            User user = LoggedInUser();
            OpenPlayerManager();
            // Deletion asks for confirmation, then the password in a text field dialog.
            Click("PlayerManager/DeleteAccountButton");
            Click("ConfirmDialog/AcceptButton");
            UnityEngine.Object.FindObjectOfType<TextFieldDialog>().Text = "wrong";
            Click("TextFieldDialog/AcceptButton");
            WaitFor(() => Shown("ErrorDialog") != null);
            Assert.True(ErrorShown(Language.Get("playerManager_passwordVerifyFailed")));
            Click("ErrorDialog/CloseButton");
            // A wrong password leaves the user in place.
            Assert.NotNull(UserHandler.Instance.GetUser(user.UserID));

            Click("PlayerManager/DeleteAccountButton");
            Click("ConfirmDialog/AcceptButton");
            UnityEngine.Object.FindObjectOfType<TextFieldDialog>().Text = "password1";
            Click("TextFieldDialog/AcceptButton");
            WaitFor(() => Shown("MessageDialog") != null);
            // With the right password the user is gone; closing the message sends the game back to
            // the login screen.
            Assert.Null(UserHandler.Instance.GetUser(user.UserID));
            Click("MessageDialog/CloseButton");
            EngineLoop.RunFrames(2);
            Assert.Equal(SceneName.LoginScreen, Game.Instance.CurrentSceneName);
        }

        // ---- The server test screen ----

        [Fact]
        public void TheServerScreensResearchCodeIsTakenWhenTheServerKnowsIt()
        {
            LoggedInUser();
            // The connection test scene is loaded by name, not through a menu.
            SceneManager.LoadScene("ConnectionTest");
            EngineLoop.RunFrames(2);
            // A known code (in any case), then a code the server does not know.
            string[] typedCodes = { "r-17", "x" };
            List<string> results = new List<string>();
            for (int i = 0; i < typedCodes.Length; i++)
            {
                // Clicking the field focuses it, so the text typed through the input goes into it.
                Click("ConnectionTest/newPlayerCodeField");
                Input.TypeText(typedCodes[i]);
                EngineLoop.RunFrames(2);
                Click("ConnectionTest/ValidateResearchCodeButton");
                // The log is searched under its lock; each round waits until one more result line
                // has been logged, so i + 1 lines after round i.
                WaitFor(() => { lock (log) { results = log.FindAll(line => line.StartsWith("Validation result: ")); } return results.Count > i; });
            }
            // The results in typing order: the known code is accepted and the unknown one is
            // refused.
            Assert.Equal(new[] { "Validation result: SUCCESS", "Validation result: IncorrectResearchID" }, results);
        }

        // ---- Players and users ----

        /// <summary>A player of the current (local) user, saved on this device.</summary>
        private static Player LocalPlayer(string name, string passCode)
        {
            // Starts with a temporary ID; registering assigns the player's final ID.
            Player player = new Player(PlayerHandler.GetUniqueTempPlayerID());
            player.playerName = name;
            player.passCode = passCode;
            bool done = false;
            // No groups; the callback's result and IDs are not used, only that it was called.
            PlayerHandler.RegisterNewPlayer(player, new List<long>(), (result, p, oldID, newID) => done = true);
            WaitFor(() => done);
            Thread.Sleep(2);
            // Returns the object passed to the handler, not one read back.
            return player;
        }

        private string LoggedInEmail()
        {
            // Eight hex digits from a new GUID keep addresses unique across tests sharing the
            // fixture's server.
            string email = "user" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@school.example";
            // Every user gets the same password, which the password dialogs are given.
            server.AddUser(email, "password1");
            Login(email, "password1");
            return email;
        }

        private User LoggedInUser()
        {
            // After a successful login the handler's current user is the one just created.
            LoggedInEmail();
            return UserHandler.Instance.CurrentUser;
        }

        private static void Login(string email, string password)
        {
            // Object, so the enum status is boxed and null means no answer yet.
            object result = null;
            // The call is queued to run on the connection's thread; the callback sets the result,
            // which WaitFor sees.
            AuthServer.Instance.QueueNetworkCall(() => AuthServer.Instance.LoginWithPassword(email, password, "test device", false, (r, s) => result = r));
            WaitFor(() => result != null);
            // A failed login stops the test here, before any screen is opened.
            Assert.Equal(GraphoStatusCode.INIT_OK, result);
        }

        private static long AddGroup(string name)
        {
            object[] result = null;
            // The status and the new group's ID are kept together in one array; the group name in
            // the callback is not used.
            GameServer.Instance.QueueNetworkCall(() => GameServer.Instance.AddPlayerGroup(name, (r, n, id) => result = new object[] { r, id }));
            WaitFor(() => result != null);
            Assert.Equal(GraphoStatusCode.success, result[0]);
            // The ID returned by the server, used to find the group later.
            return (long)result[1];
        }

        private static long RegisterPlayer(string name, long groupID)
        {
            Player player = new Player(PlayerHandler.GetUniqueTempPlayerID());
            player.playerName = name;
            object[] result = null;
            // A group ID of zero or less gives an empty list, so the player is registered in no
            // group.
            List<long> groups = groupID > 0 ? new List<long> { groupID } : new List<long>();
            PlayerHandler.RegisterNewPlayer(player, groups, (r, p, oldID, newID) => result = new object[] { r, newID });
            WaitFor(() => result != null);
            Assert.Equal(GraphoStatusCode.success, result[0]);
            // The player's ID after registration, not the temporary one.
            return (long)result[1];
        }

        private static List<Player> GroupsAndPlayers()
        {
            object[] result = null;
            // Status and players are kept; the other callback values are not.
            GameServer.Instance.QueueNetworkCall(() => GameServer.Instance.GetGroupsAndPlayers((r, status, players, rights) => result = new object[] { r, players }));
            WaitFor(() => result != null);
            Assert.Equal(GraphoStatusCode.success, result[0]);
            List<Player> players = (List<Player>)result[1];
            object done = null;
            // Profiles are updated only when there are players, each awaited before the list is
            // returned.
            if (players.Count > 0)
            {
                GameServer.Instance.QueueNetworkCall(() => GameServer.Instance.UpdatePlayerProfiles(players, (r, updated) => done = r));
                WaitFor(() => done != null);
            }
            return players;
        }

        private static PlayerGroup FindGroup(User user, string name)
        {
            // First group with exactly that name, or null; the tests poll it until the server
            // answer adds the group.
            return user.GetAllPlayerGroups().Find(g => g.groupName == name);
        }

        // ---- Driving the screens ----

        /// <summary>Runs frames (server answers come through Loom in them) until the condition holds.</summary>
        private static void WaitFor(Func<bool> condition)
        {
            // Called before each wait, before the frames run.
            Loom.Initialize();
            Stopwatch watch = Stopwatch.StartNew();
            // Checked before the first frame, so a condition already met costs no frames.
            while (!condition())
            {
                // Fails the test after 30 seconds instead of hanging on an answer that never
                // comes.
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "Timed out waiting");
                EngineLoop.RunFrames(1);
                // A short sleep each frame gives the server and connection threads time to answer.
                Thread.Sleep(2);
            }
        }

        /// <summary>The shown object at the path of names from a root of the scenes (the host's screen), or null.</summary>
        private static GameObject Shown(string path)
        {
            // For example "ErrorDialog/CloseButton" gives the root name and one child name.
            string[] names = path.Split('/');
            foreach (Transform root in UnityEngine.Object.FindObjectsOfType<Transform>())
            {
                // Only active roots with the first name; several roots with that name are each
                // tried in turn.
                if (root.parent != null || root.name != names[0] || !root.gameObject.activeInHierarchy)
                {
                    continue;
                }
                Transform at = root;
                for (int i = 1; at != null && i < names.Length; i++)
                {
                    Transform next = null;
                    // The first child with the name is taken at each level; a name with no child
                    // gives null, which ends the walk.
                    for (int c = 0; c < at.childCount && next == null; c++)
                    {
                        if (at.GetChild(c).name == names[i])
                        {
                            next = at.GetChild(c);
                        }
                    }
                    at = next;
                }
                // The path is returned only if its last object is active; an inactive one or a
                // missing name tries the next root.
                if (at != null && at.gameObject.activeInHierarchy)
                {
                    return at.gameObject;
                }
            }
            return null;
        }

        /// <summary>Clicks the shown object at the path with the host's mouse.</summary>
        private static void Click(string path)
        {
            // Fails with the path in the message when it is not shown, instead of clicking
            // nothing.
            Assert.True(Shown(path) != null, path + " is shown");
            HostScreen.Click(path);
        }

        /// <summary>A pointer click on a button or a toggle, as a tap makes it.</summary>
        private static void Click(Selectable target)
        {
            // Sent straight to the object, without a raycast, so the target need not be on top of
            // the screen; EventSystem.current must exist.
            ExecuteEvents.Execute(target.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        }

        /// <summary>Presses the pad's keys of the code, as taps on them.</summary>
        private static void Press(PINBaseMenu pad, string code)
        {
            // One tap per character, in order.
            foreach (char symbol in code)
            {
                Button key = null;
                foreach (Button candidate in pad.Keys)
                {
                    // The key whose label equals the character; if several match, the last is
                    // kept.
                    if (candidate.GetComponentInChildren<TMP_Text>().text == symbol.ToString())
                    {
                        key = candidate;
                    }
                }
                // A character with no key leaves key null, and the click then throws on its
                // gameObject.
                Click(key);
            }
        }

        /// <summary>Taps the entry (the list scrolls it to the middle) until it opens the menu.</summary>
        private static void ClickUntilMenu<T>(string entry) where T : BaseMenu
        {
            // Up to ten taps, 60 frames each, stopping once a menu of type T exists.
            for (int i = 0; i < 10 && UnityEngine.Object.FindObjectOfType<T>() == null; i++)
            {
                Click(entry);
                EngineLoop.RunFrames(60);
            }
            Assert.True(UnityEngine.Object.FindObjectOfType<T>() != null, "the entry opens " + typeof(T).Name);
        }

        private static List<string> VisiblePlayerNames()
        {
            List<string> names = new List<string>();
            foreach (SelectablePlayer entry in UnityEngine.Object.FindObjectsOfType<SelectablePlayer>())
            {
                // Entries with no player or a player ID of -1 are not counted as listed players.
                if (entry.PlayerData != null && entry.PlayerData.playerID != -1)
                {
                    names.Add(entry.PlayerData.playerName);
                }
            }
            // Sorted so the result does not depend on how the list lays out its entries.
            names.Sort();
            return names;
        }

        /// <summary>The player manager, opened as its button in player selection opens it (ExitModule).</summary>
        private static PlayerManager OpenPlayerManager()
        {
            // Five frames let the manager's scene load before it is looked up.
            Game.Instance.ActivateModule(SceneName.PlayerManager);
            EngineLoop.RunFrames(5);
            PlayerManager manager = GameModule.FindModule<PlayerManager>();
            Assert.True(manager != null, "the player manager's scene is loaded");
            return manager;
        }

        private static PlayerManagerSort Sorter(PlayerManagerSort.SortField field)
        {
            // The first sorter with that field, or null if none.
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
                // Only active cards, in the list's child order.
                if (card != null && card.gameObject.activeSelf)
                {
                    names.Add(card.NameText.text);
                }
            }
            return names;
        }

        private static List<string> SortedCardNames(PlayerManager manager)
        {
            // Sorted copy of CardNames, for checks that do not depend on order.
            List<string> names = CardNames(manager);
            names.Sort();
            return names;
        }

        private static PlayerManagerElement Card(PlayerManager manager, string name)
        {
            // Unlike CardNames, the active state is not checked: the first card with the name,
            // shown or not, or null.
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
    }
}
