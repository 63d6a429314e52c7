/*
 * Runs the player-selection screen. It shows the current user's player group as a horizontal
 * scroll of avatar buttons, keeps that list in step with the game server, and moves on to the
 * level selector once the chosen profile has loaded. Start calls LoadPlayers, which builds the
 * buttons through ShowCurrentPlayerGroupPlayers and the CreatePlayers coroutine. For online users
 * it also refreshes groups and profiles through retrying coroutines whose callbacks set the static
 * loadingStatus. Players with unsynced game data or logs sit in two queues that Update drains one
 * upload at a time, sharing one back-off timer and one failure counter. Picking a player loads its
 * data on a thread-pool thread, while ModuleEndRoutine polls selectedPlayerDataLoaded before it
 * leaves the module.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Prime31.GoKitLite;
using UnityEngine;
using QuateVia.avatar;
using QuateVia.avatar.items;
using QuateVia.connection;
using QuateVia.files;
using QuateVia.levelselector;
using QuateVia.player;
using QuateVia.playerregistration;
using QuateVia.sound;
using QuateVia.ui.menus;
using QuateVia.user;
using QuateVia.game;
using UnityEngine.UI;
using QuateVia.GraphoTools.serialization;

namespace QuateVia.playerselector
{
    /// <summary>
    /// Game module for the player list. Unity drives it through Awake, Start, Update, LateUpdate
    /// and OnDestroy, and StartPlayerSelector activates it again to rebuild the whole screen after
    /// a cancel, a failed load or a long pause.
    /// </summary>
    public class PlayerSelector : GameModule
    {
        /// <summary>
        /// The x component is the scale of an avatar button at the edge of the players camera view
        /// and y is its scale at the horizontal centre. UpdateAvatarScale smooth-steps between the
        /// two by distance from the centre, so the centred player looks largest.
        /// </summary>
        [SerializeField]
        private Vector2 minMaxSize = new Vector2(0.7f, 1.1f);

        /// <summary>
        /// Width and height in pixels of both the temporary render texture and the reused Texture2D
        /// that UpdateThumbnail reads avatar thumbnails into.
        /// </summary>
        private const int AVATAR_THUMBNAIL_SIZE = 256;

        /// <summary>
        /// Progress of loading the chosen player's data. PlayerAlreadySelected treats loading and
        /// loaded as "a player is selected". The worker thread in PlayerSelected and its server
        /// callback both check for canceled so they can stop after CancelPlayerSelection.
        /// </summary>
        private enum PlayerDataLoadedState
        {
            unknown,
            loading,
            loaded,
            failed,
            canceled
        }
        /// <summary>
        /// Written from the thread-pool worker and from server callbacks, and read on the main
        /// thread by ModuleEndRoutine and PlayerAlreadySelected. Its default value, unknown, means
        /// nothing has been chosen yet.
        /// </summary>
        private PlayerDataLoadedState selectedPlayerDataLoaded;

        /// <summary>
        /// Static, so it survives the module being recreated. LoadPlayers fetches groups from the
        /// server again only when more than one minute has passed since this value.
        /// OnlinePlayerIDsLoaded sets it, and ForcePlayersReload puts it back to tick zero so that
        /// the next load always refetches.
        /// </summary>
        private static DateTime lastServerLoad = DateTime.MinValue;
        /// <summary>
        /// Name of the per-user file, in DataStorage, that holds the IDs of recently chosen
        /// players.
        /// </summary>
        private const string latestPlayersFileName = "LatestPlayers";
        /// <summary>
        /// Recently chosen player IDs, most recent first. SetLatestPlayer keeps the list at no more
        /// than 100 entries, and ShowCurrentPlayerGroupPlayers reloads it from disk on every
        /// rebuild.
        /// </summary>
        private List<long> storedLatestPlayers;

        /// <summary>
        /// Player data in the order AddToPlayersPanel received it. DeletePlayer and
        /// RegisterCheatPlayerCallback rely on index i here matching playerAvatars[i], and
        /// DeletePlayer also relies on it matching allSelectablePlayers[i + 1].
        /// </summary>
        List<QuateVia.player.Player> playersList;
        /// <summary>
        /// Filled only by SearchPlayers and cleared on every UpdateSearchTerm call, so it is empty
        /// whenever no search term is active.
        /// </summary>
        List<QuateVia.player.Player> searchedPlayers; //list of searched players
        /// <summary>
        /// The buttons left active by the last UpdateVisibility call, in list order. autoScroll
        /// indices, PlayerClicked and the off-screen culling in UpdateAvatarGraphics all count
        /// positions within this list.
        /// </summary>
        internal List<SelectablePlayer> visibleSelectablePlayers { get; set; } //list of visible SelectablePlayers
        /// <summary>
        /// Gets a fresh Player with ID -1 on every rebuild so that it matches the -1 placed at the
        /// front of playerIDs and survives the removal of stale buttons.
        /// </summary>
        public SelectablePlayer newPlayerButtonInScroll; //assigned by editor
        /// <summary>
        /// Every button in the scroll, the new-player button included. AddPlayer keeps its order in
        /// step with the sibling order under playersHolder and uses that order to set the x
        /// positions.
        /// </summary>
        List<SelectablePlayer> allSelectablePlayers;
        /// <summary>
        /// Players waiting for a game-data upload. SendPendingGameData always sends the first
        /// entry, and PlayerDataSentCallback removes an entry only once it has no unsynced data
        /// left.
        /// </summary>
        List<QuateVia.player.Player> playersWithDataToSend = new List<QuateVia.player.Player>();
        /// <summary>
        /// Players waiting for a log upload. It is drained the same way as the game-data queue,
        /// with LogDataSentCallback removing an entry once its logs are synced.
        /// </summary>
        List<QuateVia.player.Player> playersWithLogsToSend = new List<QuateVia.player.Player>();
        /// <summary>
        /// One entry is appended on every AddPlayer call, for new and reused buttons alike. The
        /// list is reset on each rebuild.
        /// </summary>
        List<PlayerAvatar> playerAvatars;

        // Draggable player selection
        [Header("PlayerSelector")]
        public Canvas playersCanvas;
        /// <summary>
        /// Holds ButtonsPanel, which PlayerSelected, EnableTestPlayerButton and the EULA check look
        /// up by name or hide.
        /// </summary>
        public Canvas buttonsCanvas;
        public Canvas searchFieldCanvas;
        /// <summary>
        /// Taken from playersScroll in ShowCurrentPlayerGroupPlayers and null before the first
        /// rebuild, which is why PlayerClicked and UpdateSpotlight check it.
        /// </summary>
        public ScrollRectAutoScroll autoScroll { get; private set; }

        /// <summary>
        /// Set when a group or profile fetch has to be retried or ends with a non-retryable error,
        /// and cleared when a group-fetch reply arrives. While it is true, MustWaitForPlayerLoad
        /// stops holding back the selected player's load.
        /// </summary>
        public bool UnableToLoadPlayerProfilesFromServer { get; private set; }
        /// <summary>
        /// True when servers are unreachable for uploads or the last send left data unsynced. While
        /// it is set, ServerProcessing no longer counts the pending data queue, so an exit is not
        /// held up by it.
        /// </summary>
        public bool UnableToSendPlayerDataToServer { get; private set; }
        /// <summary>
        /// The log-upload counterpart of UnableToSendPlayerDataToServer. It plays the same part in
        /// ServerProcessing for the log queue.
        /// </summary>
        public bool UnableToSendLogDataToServer { get; private set; }

        [Header("Player selection")]
        [SerializeField]
        RectTransform playersHolder;
        [SerializeField]
        ScrollRect playersScroll;
        [SerializeField]
        GameObject playerGroupPanel;
        [SerializeField]
        AudioClip chosenSound;

        [Header("UI")]
        [SerializeField]
        RectTransform newPlayerButton;
        [SerializeField]
        GameObject newPlayerTooltipPrefab;
        [SerializeField]
        RectTransform playerManagerButton;
        [SerializeField]
        RectTransform cancelPlayerSelectionButton;
        /// <summary>
        /// Orthographic camera for the player buttons. Its orthographicSize times its aspect gives
        /// the half-width of the view in world units, which is used to turn button x positions into
        /// screen-relative values.
        /// </summary>
        [SerializeField]
        Camera playersCamera;
        /// <summary>
        /// Active only while UpdateThumbnail renders an avatar into a render texture.
        /// </summary>
        [SerializeField]
        Camera thumbNailCamera;
        [SerializeField]
        Renderer background;
        [SerializeField]
        GameObject expirationInfo;
        /// <summary>
        /// Shown by DelayedExit while the game waits for exports or server work before it quits.
        /// </summary>
        [SerializeField]
        GameObject exitInfoText;
        [SerializeField]
        GameObject loggedUserPanel;

        [Header("Prefabs")]
        public SelectablePlayer playerPrefab;
        [SerializeField]
        GameObject avatarReplacementPrefab;
        [SerializeField]
        GameObject newPlayerParticles;
        [SerializeField]
        GameObject playerSelectedParticles;
        [SerializeField]
        GameObject spotlightSprite;

        [Header("Search")]
        [SerializeField]
        GameObject searchField;
        /// <summary>
        /// True when the last search term was non-empty. Only then does UpdateVisibility filter the
        /// buttons against searchedPlayers.
        /// </summary>
        bool searchUpdated = false;
        public GameObject avatarPrefab;

        [Header("Server connectivity")]
        public GameObject IncomingPlayerShareNotification;
        [SerializeField]
        ServerAnimation serverAnimation;
        [SerializeField]
        GameObject loadingIcon;

        [Header("EULA (for non-server games)")]
        [SerializeField]
        GameObject eulaScreen;

        // Misc
        Coroutine playerCreationCoroutine;
        // Only one differed server operation can be active
        private bool sendingPlayerDataNow = false;
        /// <summary>
        /// Set once a log upload has been queued on LogServer and cleared by LogDataSentCallback,
        /// so only one log upload is in flight at a time.
        /// </summary>
        private bool sendingLogDataNow = false;
        /// <summary>
        /// Back-off timer shared by game-data and log uploads. It is counted down by unscaled frame
        /// time and dropped to zero as soon as internet becomes reachable again. After a third
        /// failure in a row, for example, it is 2 + 2 * 2 = 6 seconds.
        /// </summary>
        private float waitSecondsBeforeSendingMore = 0;
        /// <summary>
        /// Consecutive upload failures, shared by data and log uploads. Both send methods stop
        /// trying once it reaches MAX_TEXTLINE_CHARS, which is 20. Any successful send resets it to
        /// zero.
        /// </summary>
        private int playerDataSendFailedCount = 0;
        /// <summary>
        /// Set to loading while the player list is rebuilt and to loaded when CreatePlayers
        /// finishes. While it is loading, Update keeps the loading icon on.
        /// </summary>
        private PlayerShowingStatusType playerShowingStatus = PlayerShowingStatusType.none;
        /// <summary>
        /// Reachability seen at the last check. It is shared by the retry coroutines and both send
        /// methods to spot a change from unreachable to reachable, and each of them updates it.
        /// </summary>
        private bool internetReachableLastTime;
        /// <summary>
        /// Static flag. When it is set, the next PlayersAdded call grows the button at visible
        /// index 1 into view, plays particles, and then clears the flag.
        /// </summary>
        internal static bool highlightNewPlayer = false;
        /// <summary>
        /// Set by ExitModule. The group-fetch coroutine and its callback stop touching the screen
        /// once it is true.
        /// </summary>
        private bool isExitingGame = false;
        private GameObject firstPlayerHint;
        /// <summary>
        /// Longest name line, in characters, before SplitName breaks it. The same value of 20 is
        /// also the number of consecutive upload failures after which the send methods stop trying.
        /// </summary>
        private const int MAX_TEXTLINE_CHARS = 20;
        /// <summary>
        /// Player IDs in display order. Index 0 is -1 for the new-player button. Recently chosen
        /// players come next, then the rest of the group from newest created to oldest. Archived
        /// players are left out.
        /// </summary>
        private List<long> playerIDs;
        /// <summary>
        /// Preferred width of the first child of playersHolder, set by UpdateScrollBarElementWidth.
        /// AddPlayer steps each button along by this width plus the layout spacing.
        /// </summary>
        private float playerElementWidth;
        /// <summary>
        /// Time of the last minimize. OnPaused compares it with the time of restore to decide
        /// whether to reload the screen.
        /// </summary>
        private DateTime pausedTimestamp = DateTime.Now;
        /// <summary>
        /// Fixed timestep saved by Start before it is raised to ten seconds. OnDestroy restores it
        /// only if it is above zero, that is, only if Start got that far.
        /// </summary>
        private float physicsDeltaTimeWas;
        /// <summary>
        /// Last server error text. The upload callbacks write their generic message only when it is
        /// still null, while profile and log failures overwrite it with the status code.
        /// </summary>
        internal string serverErrorText;
        /// <summary>
        /// One Texture2D reused for every thumbnail. It is created the first time one is needed.
        /// </summary>
        private Texture2D thumbnailTexture;

        /// <summary>
        /// Tick zero is far more than a minute in the past, so the next LoadPlayers always fetches
        /// groups from the server.
        /// </summary>
        public static void ForcePlayersReload()
        {
            lastServerLoad = new DateTime(0);
        }

        enum PlayerShowingStatusType
        {
            none,
            loading,
            loaded
        }

        /// <summary>
        /// Static state of the player-list load. LoadPlayers sets it to Loading, and the local path
        /// or the server callbacks set it to Loaded or FailedFromServer. ShouldSearchFieldBeActive
        /// and MustWaitForPlayerLoad read it.
        /// </summary>
        public static LoadingStatus loadingStatus
        {
            get;
            set;
        }

        /// <summary>
        /// Sets the test-robot flag according to whether the robot batch runner is running, then
        /// activates this module. CancelPlayerSelection, failure dialogs and OnPaused all come back
        /// through here to rebuild the screen.
        /// </summary>
        public static void StartPlayerSelector()
        {
            if (QuateVia.RobotRunner.RobotBatchRunner.isRunning)
            {
                ((Ekapeli)Game.Instance).SetTestRobotActive(true);
            }
            else
            {
                ((Ekapeli)Game.Instance).SetTestRobotActive(false);
            }

            Game.Instance.ActivateModule(SceneName.PlayerSelector, true);
        }

        /// <summary>
        /// Shows local players straight away, then decides whether a server refresh is needed.
        /// Online users whose last load is older than a minute go through the group fetch. Recent
        /// online loads only queue pending uploads. Local users and server-less builds are marked
        /// Loaded at once.
        /// </summary>
        void LoadPlayers()
        {
            loadingStatus = LoadingStatus.Loading;
            User user = UserHandler.Instance.CurrentUser;
            IncomingPlayerShareNotification.SetActive(false);
            // The manager and cancel buttons start hidden. EnablePlayerGroupSelector or
            // ShowPlayerManagerButton brings the manager button back once players are known.
            playerManagerButton.gameObject.SetActive(false);
            cancelPlayerSelectionButton.gameObject.SetActive(false);

            // Must run before the list is built, so that local players not yet in any group are
            // added to user zero's group and show up.
            ConvertGrouplessPlayers();
            // The list is built from local data first with positions forced. A later server reply
            // rebuilds it without forcing.
            ShowCurrentPlayerGroupPlayers(true);
            var timeSinceLastServerLoad = DateTime.Now - lastServerLoad;
            if (game.GameSettings.onlineSettings.useServers && !user.isLocal)
            {
                // Within one minute of the last server load the fetch is skipped. Only the current
                // group's players are checked for unsynced data and queued for upload.
                if (timeSinceLastServerLoad.TotalMinutes > 1)
                {
                    EnablePlayerGroupSelector();
                    StartUpdatePlayerGroupsFromServer(user, 0);
                }
                else
                {
                    loadingStatus = LoadingStatus.Loaded;
                    EnablePlayerGroupSelector();
                    foreach (Player p in UserHandler.Instance.CurrentUser.CurrentGroup.iterablePlayers)
                    {
                        QueuePlayerDataSendIfNeeded(p);
                    }
                }
            }
            else
            {
                loadingStatus = LoadingStatus.Loaded;
                // For local or offline play nothing else will call ShowNewPlayerHint, so it is
                // called here directly.
                ShowNewPlayerHint();
            }
        }

        /// <summary>
        /// Shows the player manager button if the user has players. It also shows the group
        /// dropdown when one exists, no player is chosen yet, and the settings do not hide it.
        /// </summary>
        private void EnablePlayerGroupSelector()
        {
            ShowPlayerManagerButton();
            if (!PlayerAlreadySelected() && playerGroupPanel != null && !game.GameSettings.uiSettings.hidePlayerGroupDropdownInPlayerSelector)
            {
                playerGroupPanel.SetActive(true);
            }
        }

        /// <summary>
        /// A null user falls back to the current user. tryCount sets how long the coroutine waits
        /// before it calls the server.
        /// </summary>
        public void StartUpdatePlayerGroupsFromServer(User user, int tryCount)
        {
            if (user == null)
            {
                user = UserHandler.Instance.CurrentUser;
            }
            StartCoroutine(UpdatePlayerGroupsFromServerRoutine(user, tryCount));
        }

        /// <summary>
        /// Waits tryCount squared seconds, checking once a second; tryCount 3, for example, waits
        /// up to 9 seconds. It then fetches groups and players if both servers are available, or
        /// schedules another attempt with a higher count.
        /// </summary>
        private IEnumerator UpdatePlayerGroupsFromServerRoutine(User user, int tryCount)
        {
            // If we're in a restricted network, we want to retry faster after
            // internet connectivity is regained
            float waitSeconds = tryCount * tryCount;
            while (waitSeconds > 0)
            {
                yield return new WaitForSeconds(1f);
                waitSeconds--;
                // When the network goes from unreachable to reachable during the wait, the count
                // and the wait are both zeroed, so the fetch happens on the next check.
                if (CheckConnection.InternetReachable && !internetReachableLastTime)
                {
                    tryCount = 0;
                    waitSeconds = 0;
                }
                internetReachableLastTime = CheckConnection.InternetReachable;
            }
            // Once the module is exiting, no further fetch is started.
            if (isExitingGame)
            {
                yield break;
            }
            // If either the auth or the game server is unavailable, no call is made and a new
            // attempt is scheduled with tryCount + 1.
            if (AuthServer.ConnectionAvailable && GameServer.ConnectionAvailable)
            {
                Debug.Log("Fetching player groups for user " + user.UserName);

                GameServer.Instance.QueueNetworkCall(() =>
                {


                    GameServer.Instance.GetGroupsAndPlayers((groupsResult, statusByte, fetchedPlayers, groupNames) =>
                    {

                        try
                        {
                            // Unity's overloaded equality makes this true after the component is
                            // destroyed, so a late reply does not touch a torn-down selector.
                            if (this == null || isExitingGame)
                            {
                                return;
                            }


                            // Any reply at all, even an error, clears the flag.
                            // HandleGroupFetchError sets it again when it retries.
                            UnableToLoadPlayerProfilesFromServer = false;
                            if (groupsResult == GraphoStatusCode.Success)
                            {
                                // When the lowest bit of the status byte is set, the
                                // incoming-share notification is shown before the groups are
                                // loaded.
                                if ((statusByte & 1) != 0)
                                {
                                    ShowIncomingShareNotification();
                                }
                                GroupsLoaded(user, fetchedPlayers);
                            }
                            else
                            {
                                HandleGroupFetchError(user, groupsResult, tryCount);
                            }
                        }
                        catch (Exception e)
                        {
                            // Exceptions inside the reply are logged rather than passed on to the
                            // network layer.
                            Debug.LogException(e);
                        }
                    });
                }, 5);
            }
            else
            {
                RetryUpdatePlayerGroupsFromServer(user, tryCount);
            }
        }

        private void ShowIncomingShareNotification()
        {
            Debug.Log("Incoming pending shares!");
            IncomingPlayerShareNotification.SetActive(true);
        }

        /// <summary>
        /// Refreshes the group list and the dropdown, then passes the fetched players on to
        /// OnlinePlayerIDsLoaded, which queues uploads and starts the profile update.
        /// </summary>
        private void GroupsLoaded(User user, List<Player> players)
        {
            PlayerGroupList.PopulateListStatic();
            EnablePlayerGroupSelector();
            Debug.Log(string.Format("Loading players from server, user {0}, group {1}", user.UserName, user.CurrentGroup.groupName));
            OnlinePlayerIDsLoaded(players);
        }

        /// <summary>
        /// A lost connection is retried with a longer wait. An invalid refresh token sends the user
        /// back to the user selector. Any other code shows an error dialog, marks the load
        /// FailedFromServer and leaves the group selector usable.
        /// </summary>
        private void HandleGroupFetchError(User user, GraphoStatusCode groupsResult, int tryCount)
        {
            if (groupsResult == GraphoStatusCode.ConnectionFailed)
            {
                Debug.Log("No server connection");
                RetryUpdatePlayerGroupsFromServer(user, tryCount);
            }
            else if (groupsResult == GraphoStatusCode.InvalidRefreshToken)
            {
                Debug.Log("Invalid refresh token, logging out");
                Ekapeli.EkapeliInstance.ActivateModule(SceneName.UserSelector, false);
            }
            else
            {
                Debug.LogWarning("Failed to get player groups " + groupsResult);
                MenuManager.Instance.ShowErrorDialog(null, Language.Get("playerGroupLoadingFailed", "Servers") + "\n" + groupsResult);
                loadingStatus = LoadingStatus.FailedFromServer;
                EnablePlayerGroupSelector();
            }
        }

        /// <summary>
        /// Retries have no upper count. Each one waits the square of the new count in seconds, so
        /// successive retries wait 1, 4, 9 seconds and so on, unless the network comes back in the
        /// meantime.
        /// </summary>
        private void RetryUpdatePlayerGroupsFromServer(User user, int tryCount)
        {
            StartUpdatePlayerGroupsFromServer(user, tryCount + 1);
            UnableToLoadPlayerProfilesFromServer = true;
        }

        /// <summary>
        /// Records the load time, queues every fetched player that has unsynced data or logs, and
        /// starts the profile update when the server returned any players. For an online user it
        /// then registers unregistered players and may open the player adopter.
        /// </summary>
        private void OnlinePlayerIDsLoaded(List<Player> onlinePlayers)
        {
            try
            {
                // Set first, so the one-minute skip in LoadPlayers applies even if a later step
                // throws.
                lastServerLoad = DateTime.Now;
                for (int i = 0; i < onlinePlayers.Count; i++)
                {
                    QueuePlayerDataSendIfNeeded(onlinePlayers[i]);
                }
                // With no fetched players there is no profile update, so loadingStatus stays as
                // LoadPlayers set it.
                if (onlinePlayers.Count > 0)
                {
                    Debug.Log("Updating " + onlinePlayers.Count + " player profiles");
                    //Make webrequest to see if local playerdata has been modified in server
                    StartCoroutine(UpdatePlayerProfilesFromServerRoutine(onlinePlayers, 0));
                }
                else
                {
                    Debug.Log("All profiles up to date");
                }

                if (!UserHandler.Instance.CurrentUser.isLocal)
                {
                    foreach (Player player in UserHandler.Instance.CurrentUser.CurrentGroup.iterablePlayers)
                    {
                        // Each unregistered player in the current group is loaded from disk and
                        // registered under its current ID and research code.
                        // AutoRegisterLocalPlayerCallback then uploads its data when registration
                        // succeeds.
                        if (!player.IsRegistered)
                        {
                            player.LoadLocalData();
                            PlayerHandler.RegisterLocalPlayer(player, player.playerID, player.ResearchCode, AutoRegisterLocalPlayerCallback);
                        }
                    }
                    // Receives the number of players the server returned.
                    PlayerAdopter.OpenPlayerAdopterIfRequired(onlinePlayers.Count);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Uses the same squared back-off as the group fetch, then asks the game server to update
        /// the given profiles. Success rebuilds the list. A lost connection retries with a higher
        /// count. An invalid token logs the user out. Any other code records the error and stops.
        /// </summary>
        private IEnumerator UpdatePlayerProfilesFromServerRoutine(List<Player> playersToUpdate, int tryCount)
        {
            // If we're in a restricted network, we want to retry faster after
            // internet connectivity is regained
            float waitSeconds = tryCount * tryCount;
            while (waitSeconds > 0)
            {
                yield return new WaitForSeconds(1f);
                waitSeconds--;
                if (CheckConnection.InternetReachable && !internetReachableLastTime)
                {
                    tryCount = 0;
                    waitSeconds = 0;
                }
                internetReachableLastTime = CheckConnection.InternetReachable;
            }
            if (AuthServer.ConnectionAvailable && GameServer.ConnectionAvailable)
            {
                //Get players from server
                GameServer.Instance.QueueNetworkCall(() =>
                {
                    GameServer.Instance.UpdatePlayerProfiles(playersToUpdate, (result, updatedPlayers) =>
                    {
                        if (this == null)
                        {
                            return;
                        }
                        if (result == GraphoStatusCode.Success)
                        {
                            // On success the list is rebuilt without forcing positions, so
                            // existing buttons keep their places while their data is refreshed.
                            loadingStatus = LoadingStatus.Loaded;


                            ShowCurrentPlayerGroupPlayers(false);
                            ShowNewPlayerHint();
                        }
                        else if (result == GraphoStatusCode.InvalidRefreshToken)
                        {
                            Debug.Log("Invalid refresh token, logging out");
                            Ekapeli.EkapeliInstance.ActivateModule(SceneName.UserSelector, false);
                        }
                        else if (result == GraphoStatusCode.ConnectionFailed)
                        {
                            // While the retry waits, loadingStatus is FailedFromServer rather than
                            // Loading, so a player chosen in the meantime is not held up by
                            // MustWaitForPlayerLoad for this reason.
                            loadingStatus = LoadingStatus.FailedFromServer;
                            // Retry
                            StartCoroutine(UpdatePlayerProfilesFromServerRoutine(playersToUpdate, tryCount + 1));
                            UnableToLoadPlayerProfilesFromServer = true;
                        }
                        else
                        {
                            // Codes other than the ones above are not retried. The code is kept in
                            // serverErrorText.
                            Debug.LogError("Failed to load player profiles! " + result);
                            loadingStatus = LoadingStatus.FailedFromServer;
                            serverErrorText = result.ToString();
                            UnableToLoadPlayerProfilesFromServer = true;
                        }
                    });
                }, 10);
            }
            else
            {
                // Retry when possible
                StartCoroutine(UpdatePlayerProfilesFromServerRoutine(playersToUpdate, tryCount + 1));
            }
        }

        /// <summary>
        /// Read-only players are never queued. Contains keeps each queue free of duplicates, and
        /// data and logs are queued independently, so a player can be in both queues.
        /// </summary>
        private void QueuePlayerDataSendIfNeeded(Player localPlayer)
        {
            if (localPlayer.readOnly)
                return;

            if (localPlayer.HasUnsynchedGameData() && !playersWithDataToSend.Contains(localPlayer))
            {
                playersWithDataToSend.Add(localPlayer);
            }

            if (localPlayer.HasUnSynchedLogs() && !playersWithLogsToSend.Contains(localPlayer))
            {
                playersWithLogsToSend.Add(localPlayer);
            }
        }

        /// <summary>
        /// Adds every local player ID that belongs to no group into user zero's current group, then
        /// saves that group if it is not empty. IDs that fail to load are only logged, and any
        /// exception is logged instead of being thrown, so LoadPlayers carries on either way.
        /// </summary>
        private static void ConvertGrouplessPlayers()
        {
            // This function is just for updating old local builds
            try
            {
                User userZero = UserHandler.Instance.GetUser(0);
                IList<long> allPlayerIDs = PlayerHandler.GetAllLocalPlayerIDs();
                if (allPlayerIDs != null && allPlayerIDs.Count > 0)
                {
                    List<long> allPlayersInGroups = PlayerGroup.GetAllPlayerIDsInGroups();
                    for (int pi = 0; pi < allPlayerIDs.Count; pi++)
                    {
                        long playerID = allPlayerIDs[pi];
                        if (!allPlayersInGroups.Contains(playerID))
                        {
                            Player p = PlayerHandler.LoadPlayer(playerID);
                            if (p != null)
                            {
                                userZero.CurrentGroup.AddPlayer(p);
                                Debug.Log("Added player " + playerID + " to local user");
                            }
                            else
                            {
                                Debug.LogWarning("Player ID " + playerID + " was listed by PlayerGroup.GetAllPlayersInGroups but couldn't be loaded");
                            }
                        }
                    }
                    // The group is saved when it holds at least one player, even if this pass
                    // added none.
                    if (userZero.CurrentGroup.count > 0)
                    {
                        userZero.CurrentGroup.SaveToFile();
                    }
                }
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// On successful registration the player's local data is reloaded and its game data is sent
        /// without a completion callback. Any other result is ignored.
        /// </summary>
        private void AutoRegisterLocalPlayerCallback(GraphoStatusCode result, Player player, long oldID, long newPlayerID)
        {
            // This is for older versions that didn't keep track of passcodes / talmain that well
            if (result == GraphoStatusCode.Success)
            {
                player.LoadLocalData();
                PlayerHandler.SendPlayerData(player, false, null);
            }
        }

        /// <summary>
        /// Clears any current player, removes a leftover TimedAvatarScaler, and hides the EULA
        /// screen until Start decides whether it is needed. It also hooks the firewall warning and
        /// the pause event that OnDestroy later removes.
        /// </summary>
        private void Awake()
        {
            PlayerHandler.ExitPlayer();
            PlayerAvatar.restoreScalerEffect = false;
            var scaler = FindObjectOfType<TimedAvatarScaler>();
            if (scaler != null)
            {
                Destroy(scaler);
            }

            eulaScreen.SetActive(false);
            GraphoServerConnection.onSuspectedFirewallBlock = ShowSuspectedFirewallWarning;
            Game.Instance.PauseEvent += OnPaused;

        }
        /// <summary>
        /// Removes the pause, deletion and resolution listeners only while the game has not exited.
        /// It puts back the physics timestep that Start raised, drops the menu listeners and clears
        /// the firewall hook.
        /// </summary>
        private void OnDestroy()
        {
            if (!Game.Exited)
            {
                Game.Instance.PauseEvent -= OnPaused;
                PlayerHandler.PlayerDeletedEvent -= DeletePlayer;
                ResolutionChange.DetachListener(ResolutionChanged);
            }

            if (physicsDeltaTimeWas > 0f)
            {
                Time.fixedDeltaTime = physicsDeltaTimeWas;
                // maximumDeltaTime is set back to twenty times the restored fixed step.
                Time.maximumDeltaTime = physicsDeltaTimeWas * 20f;
            }
            MenuManager.Instance.OnEnteringMenusListener -= OnEnterOrLeaveMenus;
            MenuManager.Instance.OnLeavingMenusListener -= OnEnterOrLeaveMenus;
            MenuManager.Instance.OnTakeFeedbackScreenshot -= OnTakeFeedbackScreenshot;

            GraphoServerConnection.onSuspectedFirewallBlock = null;
        }

        /// <summary>
        /// Acts only on a window minimize, with servers on and a non-local user. A minimize stores
        /// the time. A restore more than 2.5 minutes later, for example after three minutes,
        /// schedules a forced reload of the whole screen for the next frame.
        /// </summary>
        private void OnPaused(bool paused, PauseCause pauseReason)
        {
            if (pauseReason == PauseCause.WindowMinimized && game.GameSettings.onlineSettings.useServers)
            {
                if (UserHandler.Instance.CurrentUser != null && UserHandler.Instance.CurrentUser.isLocal)
                {
                    return;
                }
                if (paused)
                {
                    pausedTimestamp = DateTime.Now;
                }
                else if ((DateTime.Now - pausedTimestamp).TotalMinutes > 2.5)
                {
                    EventScheduler.Instance.ScheduleNextFrame(() =>
                    {
                        Debug.Log("Reloading player selector after pause..");
                        ForcePlayersReload();
                        StartPlayerSelector();
                    });
                }
            }
        }

        private void ShowSuspectedFirewallWarning()
        {
            MenuManager.Instance.ShowErrorDialog(null, Language.Get("firewallBlockSuspected", "Servers"));
        }

        /// <summary>
        /// Checks local-mode rights, slows physics, checks expiry and shows the EULA when needed,
        /// then loads players and subscribes to menu events. An expired build or a disallowed local
        /// user stops before any of that.
        /// </summary>
        private void Start()
        {
            if (!Ekapeli.EkapeliInstance.testRobotActive)
            {
                // Time scale is reset to normal speed unless the test robot is active.
                Time.timeScale = 1;
            }

            // When local mode is not allowed, a local user is sent back to the user selector and
            // nothing else in Start runs.
            if (!game.GameSettings.onlineSettings.AllowLocalMode && UserHandler.Instance.CurrentUser.isLocal)
            {
                Debug.LogWarning("Local play is disabled, need to login..");
                Game.Instance.ActivateModule(SceneName.UserSelector, false);
            }
            else
            {
                physicsDeltaTimeWas = Time.fixedDeltaTime;
                // A fixed step of ten seconds leaves physics nearly idle on this screen. The old
                // value is kept so OnDestroy can restore it.
                Time.fixedDeltaTime = 10f;
                int playDaysForExpirationTime = game.GameSettings.generalSettings.expirationDays;
                if (playDaysForExpirationTime > 0)
                {
                    expirationInfo.SetActive(true);
                    TimeSpan expirationTimeSpan = new TimeSpan(playDaysForExpirationTime, 0, 0, 0);
                    // When CheckExpiration returns true, Start returns before any players are
                    // loaded or listeners are added.
                    if (Ekapeli.CheckExpiration(expirationTimeSpan))
                    {
                        return;
                    }
                }

                if (eulaScreen != null)
                {
                    // The EULA appears only in server-less builds that have EULA text and whose
                    // EULA is not accepted yet, and the buttons canvas is hidden meanwhile.
                    // Otherwise the screen is destroyed and the field set to null, which
                    // StartTestPlayer checks.
                    if (!game.GameSettings.onlineSettings.useServers && !EULAForm.IsEULAAccepted && EULAForm.HasEULAText)
                    {
                        eulaScreen.SetActive(true);
                        buttonsCanvas.gameObject.SetActive(false);
                    }
                    else
                    {
                        Destroy(eulaScreen);
                        eulaScreen = null;
                    }
                }
                // Players are loaded before the menu listeners are attached.
                LoadPlayers();

                MenuManager.Instance.OnEnteringMenusListener += OnEnterOrLeaveMenus;
                MenuManager.Instance.OnLeavingMenusListener += OnEnterOrLeaveMenus;
                MenuManager.Instance.OnTakeFeedbackScreenshot += OnTakeFeedbackScreenshot;
                // The test-player button is shown only when player creation settings allow test
                // players.
                if (game.GameSettings.playerCreation.allowTestPlayer)
                {
                    EnableTestPlayerButton();
                }
            }
        }
        /// <summary>
        /// Rebuilds the button list for the current group unless a player is already chosen. It
        /// orders the IDs, moves recent picks to the front, destroys buttons for IDs that are gone,
        /// then starts CreatePlayers. Any earlier CreatePlayers run is stopped first, so only one
        /// build runs at a time.
        /// </summary>
        void ShowCurrentPlayerGroupPlayers(bool forcePlayerPositionInList)
        {
            if (PlayerAlreadySelected())
            {
                return;
            }

            if (playerCreationCoroutine != null)
            {
                StopCoroutine(playerCreationCoroutine);
                playerCreationCoroutine = null;
            }

            playerShowingStatus = PlayerShowingStatusType.loading;

            // A copy, so sorting below leaves the group's own player order untouched.
            List<Player> currentGroupPlayers = new List<Player>(UserHandler.Instance.CurrentUser.CurrentGroup.iterablePlayers);

            // This list includes the create new player button object at 0'th position
            playerIDs = new List<long>(currentGroupPlayers.Count);

            playerIDs.Add(-1);

            ShowPlayerManagerButton();
            PlayerManager.ResetArchivedList();
            // Sorted newest created first.
            currentGroupPlayers.Sort((a, b) => b.createdTimeStamp.CompareTo(a.createdTimeStamp));

            for (int i = 0; i < currentGroupPlayers.Count; i++)
            {
                long playerID = currentGroupPlayers[i].playerID;
                if (!PlayerManager.IsArchived(playerID))
                {
                    playerIDs.Add(playerID);
                }
            }

            // Shown only with more than five IDs and a finished load; CreatePlayers hides it again
            // while it adds buttons.
            searchField.SetActive(ShouldSearchFieldBeActive());

            if (allSelectablePlayers == null)
                allSelectablePlayers = new List<SelectablePlayer>(); //a list for all selected players, along with the 'add new player'-button

            newPlayerButtonInScroll.PlayerData = new Player(-1);

            if (!allSelectablePlayers.Contains(newPlayerButtonInScroll))
                allSelectablePlayers.Add(newPlayerButtonInScroll);

            playersList = new List<Player>();
            searchedPlayers = new List<Player>();
            visibleSelectablePlayers = new List<SelectablePlayer>();
            playerAvatars = new List<PlayerAvatar>();

            storedLatestPlayers = LoadLatestPlayersFile();

            // Walks the recent list from oldest to newest and inserts each found ID at index 1, so
            // the newest pick ends up first after the new-player slot. With stored [7, 3], ID 3
            // goes to index 1 and then 7 goes in front of it, giving [-1, 7, 3, ...]. IDs not in
            // the group are skipped.
            for (int i = storedLatestPlayers.Count - 1; i >= 0; i--)
            {
                long latestPlayerID = storedLatestPlayers[i];
                if (playerIDs.Contains(latestPlayerID))
                {
                    playerIDs.Remove(latestPlayerID);
                    playerIDs.Insert(1, latestPlayerID);
                }
            }

            //Remove old missing player objects
            for (int i = 0; i < allSelectablePlayers.Count; i++)
            {
                // Buttons whose ID is no longer listed are destroyed. The index is stepped back
                // after RemoveAt so the next element is not skipped.
                if (!playerIDs.Contains(allSelectablePlayers[i].PlayerData.playerID))
                {
                    Destroy(allSelectablePlayers[i].gameObject);
                    allSelectablePlayers.RemoveAt(i);
                    i--;
                }
            }

            autoScroll = playersScroll.GetComponent<ScrollRectAutoScroll>();

            // Removing before adding leaves exactly one subscription, however many rebuilds
            // happen.
            PlayerHandler.PlayerDeletedEvent -= DeletePlayer;
            PlayerHandler.PlayerDeletedEvent += DeletePlayer;

            //Player avatars are deleted during pausing, must restore them
            ResolutionChange.Instance.AttachListener(ResolutionChanged);

            // The handle is kept so a later rebuild or a selection can stop this coroutine.
            playerCreationCoroutine = StartCoroutine(CreatePlayers(forcePlayerPositionInList));
        }

        /// <summary>
        /// Cancels player selection so another player can be chosen.
        /// </summary>
        public void CancelPlayerSelection()
        {
            Debug.Log("Canceled player selection");
            cancelPlayerSelectionButton.gameObject.SetActive(false);

            // Marking the load as canceled lets the worker thread and its server callback stop
            // before they show dialogs. StartPlayerSelector then rebuilds the screen.
            selectedPlayerDataLoaded = PlayerDataLoadedState.canceled;
            StartPlayerSelector();
        }

        void ShowPlayerManagerButton()
        {
            // Does nothing once a player is chosen, and shows the button only when the current
            // user has at least one player.
            if (PlayerAlreadySelected())
            {
                return;
            }

            if (UserHandler.Instance.CurrentUser.HasPlayer())
            {
                playerManagerButton.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Lets Unity's layout components run for two frames, then turns them off so AddPlayer can
        /// place buttons by hand. The holder stays hidden until the first PlayersAdded call.
        /// </summary>
        IEnumerator CreatePlayers(bool forcePlayerPositionInList)
        {
            //hide other ui while players are being loaded
            searchField.SetActive(false);

            playersHolder.GetComponent<ContentSizeFitter>().enabled = true;
            playersHolder.GetComponent<LayoutGroup>().enabled = true;

            yield return null;
            yield return null;
            playersHolder.GetComponent<ContentSizeFitter>().enabled = false;
            playersHolder.GetComponent<LayoutGroup>().enabled = false;

            playersHolder.gameObject.SetActive(false);

            // When more than one ID is listed, PlayersAdded runs after every added button and the
            // coroutine yields a frame, so buttons appear one per frame. The argument forces an
            // avatar update while fewer than three are added. With IDs [-1, 5, 9] and all three
            // found, the calls pass true, true, false.
            int initialPlayers = 1;
            int visiblePlayers = 3;
            bool wait = playerIDs.Count > initialPlayers;

            int playersCount = 0;
            for (int i = 0; i < playerIDs.Count; i++)
            {
                long playerID = playerIDs[i];
                // IDs with no matching player in the current user are skipped and not counted.
                Player player = UserHandler.Instance.CurrentUser.GetPlayer(playerID);
                if (player != null)
                {
                    AddToPlayersPanel(player, forcePlayerPositionInList);
                    playersCount++;
                    if (wait && playersCount >= initialPlayers)
                    {
                        PlayersAdded(playersCount < visiblePlayers);
                        yield return null;
                    }
                }
            }

            // With one ID or none, PlayersAdded runs once, after the loop.
            if (!wait)
            {
                PlayersAdded(playersCount < visiblePlayers);
            }

            playerShowingStatus = PlayerShowingStatusType.loaded;
            searchField.SetActive(ShouldSearchFieldBeActive());
        }

        /// <summary>
        /// Clears any search so every button is visible, plays the new-player highlight if one is
        /// pending, and shows the holder. It then re-pads the layout, updates avatar graphics when
        /// asked, and, with fewer than two loaded players, jumps the scroll to index 1.
        /// </summary>
        void PlayersAdded(bool forcePositionUpdate)
        {
            if (PlayerAlreadySelected()) // Can happen if player is selected only when we're still adding in more profiles
                return;

            UpdateSearchTerm(null, false);

            if (highlightNewPlayer)
            {
                // Index 1 is the first button after the new-player button. The tween grows it from
                // near-zero scale over 0.2 seconds after a 0.2 second delay, and the particle
                // object is destroyed after five seconds.
                Transform at = visibleSelectablePlayers[1].avatarHolder;
                GoKitLite.instance.scaleFrom(at, 0.2f, new Vector3(0.001f, 0.001f, 0.001f), false).setDelay(0.2f).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
                GameObject ps = Instantiate(newPlayerParticles);
                Destroy(ps, 5f);
                highlightNewPlayer = false;

                // Two or fewer IDs means the new-player slot plus at most one player, so the
                // tutorial hint is attached to that single player.
                if (playerIDs.Count <= 2)
                {
                    firstPlayerHint = AddTutorialHint((RectTransform)visibleSelectablePlayers[1].transform);
                }
            }
            playersHolder.gameObject.SetActive(true);

            //When all names are so short that we don't show scroll and parameters don't change without moving scroll
            // -> need to make sure content is positioned where it should be
            UpdateScrollBarElementWidth();

            if (forcePositionUpdate)
            {
                UpdateAvatarGraphics();
            }
            if (playersList.Count < 2)
            {
                autoScroll.SkipToTarget(1);
            }
        }

        private bool PlayerAlreadySelected()
        {
            // Loading and loaded both count as selected; unknown, failed and canceled do not.
            return selectedPlayerDataLoaded == PlayerDataLoadedState.loading || selectedPlayerDataLoaded == PlayerDataLoadedState.loaded;
        }

        /// <summary>
        /// Takes player data as parameter and crates a new UI element in player selector.
        /// </summary>
        void AddToPlayersPanel(Player playerData, bool forcePlayerPositionInList)
        {
            // Null players are skipped, and exceptions are logged, so one broken profile does not
            // stop CreatePlayers from adding the rest.
            if (playerData == null)
            {
                return;
            }
            try
            {
                playerData.LoadLocalAvatarSettings();
                // Appended before AddPlayer, so playersList stays in call order even if AddPlayer
                // then throws.
                playersList.Add(playerData);
                AddPlayer(playerData, playersHolder, forcePlayerPositionInList);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        /// <summary>
        /// Add a new selectable player object to player selector and load avatar from disk.
        /// </summary>
        /// <param name="playerData">Player containing data and path stored in PlayerData GameObject.</param>
        void AddPlayer(Player playerData, RectTransform parent, bool forcePlayerPositionInList)
        {
            // Reuses the button with the same player ID, moving it to its index in playerIDs and
            // keeping its animation phase, or builds a new button with an avatar. It then lays out
            // every button again by hand, relabels buttons that share a name, and starts a
            // thumbnail refresh.
            SelectablePlayer p = null;

            //Keep the animator at same state hashcode to keep time in sync (one cannot do this with avatar models)
            Animator a = null;
            // New avatars start the idle animation at a random normalized time between 0 and 5 so
            // they do not move in step. A reused button keeps its current time instead.
            float normalizedTime = UnityEngine.Random.Range(0f, 5f);

            //figure out whether this player already exists in the players panel
            List<SelectablePlayer> selectablePlayers = new List<SelectablePlayer>(allSelectablePlayers);
            int countOfExistingIdenticalNamedPlayers = 0;
            for (int i = 0; i < selectablePlayers.Count; i++)
            {
                // Each earlier button with the same name is relabelled with its identifier and
                // counted, so the new button gets a suffix as well. The break below also ends this
                // scan at the matching button.
                if (selectablePlayers[i].PlayerData.playerName == playerData.playerName)
                {
                    countOfExistingIdenticalNamedPlayers++;
                    UpdatePlayerName(selectablePlayers[i], true);
                }
                if (selectablePlayers[i].PlayerData.playerID == playerData.playerID)
                {
                    p = allSelectablePlayers[i];
                    int newIndex = playerIDs.IndexOf(p.PlayerData.playerID); // Make sure the players are in proper order in UI as well
                    a = selectablePlayers[i].gameObject.GetComponentInChildrenRecursive<Animator>();
                    a.logWarnings = false;
                    normalizedTime = a.GetCurrentAnimatorStateInfo(0).normalizedTime;
                    allSelectablePlayers.Remove(p);
                    // An index past the current child count puts the button at the end, both as a
                    // sibling and in allSelectablePlayers.
                    if (newIndex < parent.childCount)
                    {
                        p.transform.SetSiblingIndex(newIndex);
                        allSelectablePlayers.Insert(newIndex, p);
                    }
                    else
                    {
                        p.transform.SetAsLastSibling();
                        allSelectablePlayers.Add(p);
                    }
                    break;
                }
            }

            a = null;

            if (playerData.progressOverview == null)
            {
                playerData.LoadLocalProgressOverview();
            }


            if (p == null) // Brand new player - no existing UI elements for this player
            {
                // create a player button from "playerPrefab"
                p = Instantiate(playerPrefab);

                //Load avatar
                GameObject avatarObject = avatarPrefab.InstantiateCustom((instance) =>
                {
                    var playerAvatar = instance.GetComponent<PlayerAvatar>();
                    playerAvatar.playerAvatarSettings = playerData.avatarSettings;
                    p.playerAvatar = playerAvatar;
                });
                // When avatars are hidden by the settings, the avatar is still created but made
                // inactive, and a replacement object goes into the same holder. UpdateThumbnail
                // turns the avatar on only when avatars are shown.
                if (!game.GameSettings.uiSettings.showAvatarInPlayerSelector)
                {
                    avatarObject.SetActive(false);
                    GameObject avatarReplacement = Instantiate(avatarReplacementPrefab);
                    avatarReplacement.name = "AvatarReplacement";
                    avatarReplacement.transform.SetParent(p.avatarHolder, false);
                    avatarReplacement.transform.localPosition = Vector3.zero;
                }
                avatarObject.name = "Avatar";
                avatarObject.transform.SetParent(p.avatarHolder, false);
                avatarObject.transform.localPosition = Vector3.zero;

                // position it inside the panel
                p.transform.SetParent(parent, false);

                p.avatarExpressions = avatarObject.GetComponent<BaseAvatarExpressions>();
                // Null when the expressions component is not the legacy type. UpdateAvatarScale
                // checks this before setting happiness.
                p.legacyAvatarExpressions = p.avatarExpressions as AvatarExpressions;
                p.playerSelector = this;

                // Forced placement puts the button at its playerIDs index, or at the end if that
                // index is past the children. Otherwise it is simply appended.
                if (forcePlayerPositionInList)
                {
                    int newIndex = playerIDs.IndexOf(playerData.playerID);
                    if (newIndex < parent.childCount)
                    {
                        p.transform.SetSiblingIndex(newIndex);
                        allSelectablePlayers.Insert(newIndex, p);
                    }
                    else
                    {
                        p.transform.SetAsLastSibling();
                        allSelectablePlayers.Add(p);
                    }
                }
                else
                {
                    allSelectablePlayers.Add(p);
                }

            }
            //Layout elements and positions
            HorizontalLayoutGroup layoutGroup = playersHolder.GetComponent<HorizontalLayoutGroup>();
            // Each button gets the first child's preferred size and x = first child x + i *
            // (playerElementWidth + spacing). With width 200, spacing 20 and a first x of 100, the
            // buttons sit at 100, 320, 540.
            float spacing = layoutGroup.spacing;
            Transform playersHolder_child0 = this.playersHolder.GetChild(0);
            Vector3 child0position = playersHolder_child0.localPosition;
            LayoutElement child0layoutElement = playersHolder_child0.GetComponent<LayoutElement>();
            float xPos = child0position.x;
            for (int i = 0; i < allSelectablePlayers.Count; i++)
            {
                SelectablePlayer sp = allSelectablePlayers[i];
                RectTransform rt = sp.rectTrans;
                //set width, needed to take the width size into account when scrollManagerContent is moved to the side by a user
                Vector2 sizeDelta = new Vector2(child0layoutElement.preferredWidth, child0layoutElement.preferredHeight);
                rt.sizeDelta = sizeDelta;
                rt.localPosition = child0position.WithX(xPos);
                xPos += playerElementWidth + spacing;
            }
            // Holder width is children * width + (children - 1) * spacing + left and right
            // padding. Three children of 200 with spacing 20 and padding 50 on each side give 740.
            playersHolder.sizeDelta = new Vector2(
                playersHolder.childCount * playerElementWidth + (playersHolder.childCount - 1) * spacing + layoutGroup.padding.left + layoutGroup.padding.right, 0);


            //Save to list of player avatars

            GameObject go = p.gameObject;

            // Appended on every call, for reused buttons as well as new ones.
            playerAvatars.Add(p.playerAvatar);


            // The whole button hierarchy, avatar included, is moved to the holder's layer.
            go.ChangeLayerRecursively(parent.gameObject.layer);

            string name = playerData.playerName; //player name

            p.name = name;

            // Set after the reuse check, so a reused button now points at the fresh Player object.
            p.PlayerData = playerData;


            bool duplicate = countOfExistingIdenticalNamedPlayers > 0;
            UpdatePlayerName(p, duplicate);



            a = go.GetComponentInChildrenRecursive<Animator>();
            a.logWarnings = false;
            // Restarts the Idle state at the kept or random phase.
            a.Play("Idle", 0, normalizedTime);
            // Scaled at once, so the first frame already shows the size for its position.
            UpdateAvatarScale(p);
            p.EnableAnimation(true);

            // The thumbnail is rendered two frames later by UpdateThumbnailRoutine.
            StartCoroutine(UpdateThumbnailRoutine(playerData, p.playerAvatar));
        }

        /// <summary>
        /// Skips the new-player button. When the name is shared and the settings allow it, the
        /// research code, or the ID if there is none, is appended; a shared "Anna" with ID 42
        /// becomes "Anna (42)". Empty names show a placeholder, and names over 20 characters go
        /// through SplitName.
        /// </summary>
        void UpdatePlayerName(SelectablePlayer player, bool duplicate)
        {
            Player playerData = player.PlayerData;
            if (player == newPlayerButtonInScroll || playerData.playerID == -1)
                return;

            //Fetch player name data
            string identifier = string.IsNullOrEmpty(player.PlayerData.ResearchCode) ? player.PlayerData.playerID.ToString() : player.PlayerData.ResearchCode;
            string name = duplicate && game.GameSettings.uiSettings.showIdInPlayerSelectorIfSameNames ? playerData.playerName + " (" + identifier + ")" : playerData.playerName;

            player.name = name; //change name for GameObject

            if (string.IsNullOrEmpty(name))
            {
                Debug.LogError("No player name for " + playerData.playerID + " - this is likely because player IDs have been fetched from the server but profiles haven't.");
                name = "<UNKNOWN>";
            }
            else if (name.Length > MAX_TEXTLINE_CHARS)
            {
                name = SplitName(name);
            }
            player.playerName.text = name;
        }

        /// <summary>
        /// Moves the ID to the front, removing any earlier copy, trims the list to 100 entries and
        /// saves it. PlayerSelected calls it from its thread-pool worker.
        /// </summary>
        public void SetLatestPlayer(long playerID)
        {
            if (storedLatestPlayers.Contains(playerID))
            {
                storedLatestPlayers.Remove(playerID);
            }
            storedLatestPlayers.Insert(0, playerID);
            if (storedLatestPlayers.Count > 100)
            {
                storedLatestPlayers.RemoveRange(100, storedLatestPlayers.Count - 100);
            }
            SaveLatestPlayersFile(storedLatestPlayers);
        }

        /// <summary>
        /// A file that fails to deserialize is deleted and an empty list is returned, as it is when
        /// no file exists.
        /// </summary>
        internal static List<long> LoadLatestPlayersFile()
        {
            var file = QuateVia.files.DataStorage.Instance.GetUserGameFile(UserHandler.Instance.CurrentUser.UserID, latestPlayersFileName);
            if (file.Exists)
            {
                try
                {
                    return GraphoSerializer.DeserializeBinaryFileAuto<List<long>>(file);
                }
                catch
                {
                    file.Delete();
                    return new List<long>();
                }
            }
            else
            {
                return new List<long>();
            }
        }

        /// <summary>
        /// An empty list deletes the file instead of writing it.
        /// </summary>
        internal static void SaveLatestPlayersFile(List<long> latestPlayers)
        {
            var file = QuateVia.files.DataStorage.Instance.GetUserGameFile(UserHandler.Instance.CurrentUser.UserID, latestPlayersFileName);
            if (latestPlayers.Count <= 0)
            {
                file.Delete();
            }
            else
            {
                GraphoSerializer.SerializeToBinaryFileAuto(latestPlayers, file);
            }
        }

        bool ShouldSearchFieldBeActive()
        {
            // The count includes the new-player slot, so the field needs at least five
            // non-archived players and a finished load.
            return playerIDs.Count > 5 && loadingStatus == LoadingStatus.Loaded;
        }

        /// <summary>
        /// A null or empty term clears the filter. Otherwise the matches are gathered and the
        /// buttons are shown or hidden to match. Returns how many buttons are visible.
        /// </summary>
        public int UpdateSearchTerm(string searchTerm, bool resetView)
        {
            searchUpdated = searchTerm != null && searchTerm.Length > 0;
            searchedPlayers.Clear();
            if (searchUpdated)
            {
                SearchPlayers(playersList, searchTerm);
            }
            return UpdateVisibility(resetView);
        }

        /// <summary>
        /// Matches by case-insensitive substring, upper-casing both sides with invariant culture;
        /// "ann" matches "Joanna". It appends to searchedPlayers, which UpdateSearchTerm clears
        /// first.
        /// </summary>
        private void SearchPlayers(List<Player> list, string searchTerm)
        {
            searchTerm = searchTerm.ToUpperInvariant();
            for (int i = 0; i < list.Count; i++)
            {
                Player p = list[i];
                string playerNameLowerCase = p.playerName.ToUpperInvariant();

                if (playerNameLowerCase.Contains(searchTerm))
                {
                    searchedPlayers.Add(p);
                }
            }
        }

        /// <summary>
        /// Shows only the buttons whose data is in searchedPlayers while a search is active, or
        /// every button otherwise, and rebuilds visibleSelectablePlayers to match. With one visible
        /// button or none, scrolling and auto-scroll are switched off and the view snaps left.
        /// </summary>
        int UpdateVisibility(bool resetView)
        {
            visibleSelectablePlayers.Clear();
            if (resetView)
            {
                playersScroll.horizontalNormalizedPosition = 0f;
            }
            if (searchUpdated)
            {
                for (int i = 0; i < allSelectablePlayers.Count; i++)
                {
                    SelectablePlayer p = allSelectablePlayers[i];
                    GameObject g = p.gameObject;
                    Player pd = p.PlayerData;
                    g.SetActive(searchedPlayers.Contains(pd));
                    if (g.activeSelf)
                    {
                        visibleSelectablePlayers.Add(allSelectablePlayers[i]);
                    }
                }
            }
            else
            {
                for (int i = 0; i < allSelectablePlayers.Count; i++)
                {
                    GameObject g = allSelectablePlayers[i].gameObject;
                    g.SetActive(true);
                    visibleSelectablePlayers.Add(allSelectablePlayers[i]);
                }
            }
            playersScroll.enabled = visibleSelectablePlayers.Count > 1;
            autoScroll.enabled = playersScroll.enabled;
            if (!autoScroll.enabled)
            {
                playersScroll.horizontalNormalizedPosition = 0f;
            }
            if (resetView)
            {
                // With resetView set, the layout components run once so positions match the new
                // set of visible buttons.
                ForceRelayoutPlayers();
            }
            return visibleSelectablePlayers.Count;
        }

        internal void PlayerClicked(SelectablePlayer selectablePlayer)
        {
            if (selectablePlayer == null || autoScroll == null)
            {
                return;
            }
            // A click on the centred button of a stopped scroll selects it. Any other click only
            // scrolls that button to the centre, so a button off centre takes two clicks.
            if (autoScroll.Stopped && visibleSelectablePlayers.IndexOf(selectablePlayer) == autoScroll.GetCenterIndex())
            {
                PlayerSelected(selectablePlayer, false);
            }
            else
            {
                autoScroll.ScrollToTarget(visibleSelectablePlayers.IndexOf(selectablePlayer));
            }
        }


        /// <param name="selectedPlayer">GameObject selected by user from player panel</param>
        /// <param name="codeOK">Set true after the pin code has been verified</param>
        internal void PlayerSelected(SelectablePlayer selectedPlayer, bool codeOK)
        {
            //stop loading the other avatars as soon as possible

            StopCoroutine(playerCreationCoroutine);

            // if the NewPlayer button was chosen, open a new player creation screen
            if (selectedPlayer == newPlayerButtonInScroll)
            {
                // The new-player button opens player creation instead of selecting anything. The
                // list-building coroutine has already been stopped by then.
                SoundEngine.Instance.PlayClickEffect();
                NewPlayerButton.OpenNewPlayerCreation();
                return;
            }

            // Profiles whose known server data version is above 4 are refused before any state
            // changes.
            if (selectedPlayer.PlayerData.CurrentKnownServerDataVersion > 4)
            {
                MenuManager.Instance.ShowErrorDialog(null, Language.Get("playerProfileIsTooNew", "GraphoUnity"));
                return;
            }

            // With a pass code set and not yet checked, a PIN menu opens and selection stops here.
            // An exact match calls PlayerSelected again with codeOK true. A wrong code shows an
            // error, and an empty code does nothing.
            if (!codeOK && !string.IsNullOrEmpty(selectedPlayer.PlayerData.passCode))
            {
                string pc = selectedPlayer.PlayerData.passCode;
                var purposePIN = PINBaseMenu.GetPINTypeForPassCode(pc);
                string prefab = PINBaseMenu.GetMenuPrefabForPINType(purposePIN);
                MenuManager.Instance.SwitchMenu(prefab, (go) =>
                {
                    PINBaseMenu pinmenu = go.GetComponent<PINBaseMenu>();
                    pinmenu.Init(selectedPlayer.PlayerData.createdTimeStamp.Ticks, Language.Get("supplyPIN"));
                    pinmenu.dialogPurpose = PINBaseMenu.DialogPurpose.VerifyPassCode;
                    pinmenu.PassCodeToVerify = pc;
                    pinmenu.codeAppliedListener = (code) =>
                    {
                        if (!string.IsNullOrEmpty(code))
                        {
                            if (pc.Equals(code))
                            {
                                PlayerSelected(selectedPlayer, true);
                            }
                            else
                            {
                                MenuManager.Instance.ShowErrorDialog(Language.Get("wrongPINTitle"), Language.Get("wrongPIN"));
                            }
                        }
                    };
                });
                return;
            }

            // From here on the selection is final: the button, search, group panel, user panel and
            // every child of ButtonsPanel are turned off, and only the cancel button is shown.
            selectedPlayer.enabled = false;
            selectedPlayer.GetComponent<Button>().enabled = false;

            searchField.SetActive(false);
            if (playerGroupPanel != null)
            {
                playerGroupPanel.SetActive(false);
            }

            loggedUserPanel.SetActive(false);

            //Hide settings, help and select=player button
            GameObject buttonsPanel = GameObject.Find("ButtonsPanel");

            for (int i = 0; i < buttonsPanel.transform.childCount; i++)
            {
                buttonsPanel.transform.GetChild(i).gameObject.SetActive(false);
            }
            cancelPlayerSelectionButton.gameObject.SetActive(true);

            // Disabling the component stops Update and LateUpdate, so avatar scaling and the
            // upload queues are no longer driven from this screen.
            enabled = false;

            PlayerAvatar.restoreScalerEffect = true;

            //full update
            SoundEngine.Instance.PlayClickEffect();

            long selectedPlayerID = selectedPlayer.PlayerData.playerID;

            // First load, used for logging and as a fallback. Online users get a fresh reload
            // inside the worker.
            PlayerHandler.CurrentPlayer = PlayerHandler.LoadPlayer(selectedPlayerID);//"selected" because "current" is used when setting profile as active..

            HeadPhoneReminder.newPlayerSelected = true;
            // Loading counts as selected, so later rebuilds and manager-button calls return early.
            selectedPlayerDataLoaded = PlayerDataLoadedState.loading;
            loadingIcon.SetActive(true);
            serverAnimation.Status = UserHandler.Instance.CurrentUser.isLocal ?
                ServerAnimation.AnimStatus.Local : ServerAnimation.AnimStatus.Downloading;

            // Runs off the main thread. Local users load from disk and are marked loaded. Online
            // users wait in 100 ms steps while MustWaitForPlayerLoad is true, reload the player,
            // then fetch game state from the server. Screen changes are queued back to the main
            // thread through Loom.
            ThreadPool.QueueUserWorkItem((obj) =>
            {
                try
                {
                    SetLatestPlayer(selectedPlayerID);
                    //Load correct profile from server if multiplayer mode and internet is available
                    if (UserHandler.Instance.CurrentUser.isLocal)
                    {
                        PlayerHandler.CurrentPlayer.LoadLocalData();
                        selectedPlayerDataLoaded = PlayerDataLoadedState.loaded;
                    }
                    else
                    {
                        while (MustWaitForPlayerLoad())
                        {
                            System.Threading.Thread.Sleep(100);
                        }
                        // A cancel during the wait ends the worker before any server call is made.
                        if (selectedPlayerDataLoaded == PlayerDataLoadedState.canceled) // It's possible to press cancel at just the right time to result on the right network errors => modal dialogs
                        {
                            return;
                        }
                        //resync. might be outdated if user pressed cancel before after cancel when profile was already valid
                        PlayerHandler.CurrentPlayer = PlayerHandler.LoadPlayer(selectedPlayerID);
                        // The callback checks for cancel again, hides the loading icon on the main
                        // thread, refuses data newer than version 4, and then decides between
                        // loaded and failed.
                        PlayerHandler.LoadGameStateFromServer(PlayerHandler.CurrentPlayer, null, (succeeded) =>
                        {
                            if (selectedPlayerDataLoaded == PlayerDataLoadedState.canceled) // It's possible to press cancel at just the right time to result on the right network errors => modal dialogs
                            {
                                return;

                            }
                            Loom.QueueOnMainThread(() =>
                            {
                                if (loadingIcon != null)
                                {
                                    loadingIcon.SetActive(false);
                                }
                            });
                            if (PlayerHandler.CurrentPlayer.CurrentKnownServerDataVersion > 4)
                            {
                                Debug.Log("Player data is newer than we can handle");
                                selectedPlayerDataLoaded = PlayerDataLoadedState.failed;
                                MenuManager.Instance.ShowErrorDialog(null, Language.Get("playerProfileIsTooNew", "GraphoUnity"), StartPlayerSelector);
                                return;
                            }
                            if (succeeded)
                            {

                                // A successful load still fails if the server is known to hold
                                // newer data with more points than the local copy. For example, a
                                // known server time of 10:00 against a loaded 09:00, with 120
                                // server points against 100 local, fails the load.
                                if (!PlayerHandler.CurrentPlayer.CurrentKnownServerDataTimeStamp.IsUnixZeroOrLess() &&
                                    PlayerHandler.CurrentPlayer.ServerGraphoPoints > PlayerHandler.CurrentPlayer.LocalGraphoPoints &&
                                    PlayerHandler.CurrentPlayer.CurrentKnownServerDataTimeStamp > PlayerHandler.CurrentPlayer.LoadedServerDataTimeStamp)
                                {
                                    Debug.LogWarning("Loaded timestamp is " +
                                        PlayerHandler.CurrentPlayer.LoadedServerDataTimeStamp + " but we know the server already has " + PlayerHandler.CurrentPlayer.CurrentKnownServerDataTimeStamp);
                                    PlayerLoadFailed();
                                    return;
                                }
                                else
                                {
                                    selectedPlayerDataLoaded = PlayerDataLoadedState.loaded;
                                }
                            }
                            else
                            {
                                Debug.LogWarning("Player load failed from server");
                                PlayerLoadFailed();
                            }
                        });
                    }
                }
                catch (Exception e)
                {
                    // Any exception in the worker marks the load failed and shows the retry
                    // dialog.
                    Debug.LogError(e);
                    PlayerLoadFailed();
                }
            });

            // Logged on the main thread right after the worker is queued, using the first load of
            // the player.
            ErrorLog.LogWithoutConsole("Selected player " + PlayerHandler.CurrentPlayer.playerName + " " + PlayerHandler.CurrentPlayer.playerID);


            //make the selected player uberly big
            try
            {
                PlayerAvatar playerAvatar = selectedPlayer.GetComponentInChildren<PlayerAvatar>();

                // Over half a second the chosen button grows to 1.8 times its size and slides to
                // the players camera's x position.
                GoKitLite.instance.scaleTo(selectedPlayer.transform, 0.5f, new Vector3(1.8f, 1.8f, 1.8f), false).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
                GoKitLite.instance.positionTo(selectedPlayer.transform, 0.5f, new Vector3(playersCamera.transform.position.x, selectedPlayer.transform.position.y, selectedPlayer.transform.position.z)
                    , false);
                if (playerAvatar != null)
                {
                    var expression = playerAvatar.gameObject.GetComponent<BaseAvatarExpressions>();
                    if (expression != null)
                    {
                        expression.SetRandomHappyExpression(1.5f);
                        expression.holdExpression = true;
                    }

                    playerAvatar.GetComponent<EyeFollower>().enabled = false;

                    Animator bodyAnimator = playerAvatar.ModelInstance.GetComponent<Animator>();
                    // Any pending Chosen trigger is cleared before the trigger is set again.
                    bodyAnimator.ResetTrigger("Chosen");
                    bodyAnimator.SetTrigger("Chosen");
                }
                SoundEngine.Instance.Play(chosenSound);

                //only show the selected player, and the player names
                HideAllButSelectedPlayer(selectedPlayer);

                // The background colour is dimmed over 0.4 seconds.
                if (background != null)
                {
                    GoKitLite.instance.colorTo(background.transform, 0.4f, new Color(0.1f, 0.1f, 0.1f), "_Color", false, false).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
                }
                spotlightSprite.SetActive(false);

                //Move player name to be on top of overlay
                RectTransform playerNameRectTrans = selectedPlayer.playerName.rectTransform;
                // The name label moves to the players canvas, keeping its world position, and is
                // then anchored and pivoted at top centre.
                playerNameRectTrans.SetParent(playersCanvas.transform, true);
                playerNameRectTrans.pivot = new Vector2(0.5f, 1f);
                playerNameRectTrans.anchorMin = new Vector2(0.5f, 1f);
                playerNameRectTrans.anchorMax = new Vector2(0.5f, 1f);
                playerNameRectTrans.anchoredPosition = new Vector2(0f, 0f);

                playerSelectedParticles.SetActive(true);
                if (firstPlayerHint != null)
                {
                    firstPlayerHint.SetActive(false);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            // Leaves the module once loading finishes. Exceptions in the effects above are logged
            // and do not prevent this.
            StartCoroutine(ModuleEndRoutine());
        }

        public bool MustWaitForPlayerLoad()
        {
            // Because && binds tighter than ||, this means: (an upload of the current player's
            // data is running and that player is still queued, or the list is still loading), and
            // the internet is reachable, and profiles have not been marked unloadable.
            return (PlayerHandler.CurrentPlayer != null && sendingPlayerDataNow && playersWithDataToSend.Contains(PlayerHandler.CurrentPlayer) ||
                    loadingStatus == LoadingStatus.Loading) && CheckConnection.InternetReachable && !UnableToLoadPlayerProfilesFromServer;
        }

        private void PlayerLoadFailed()
        {
            // Called from the worker or its callback. The state changes at once, while the dialog
            // is queued for the main thread and restarts the selector when closed.
            selectedPlayerDataLoaded = PlayerDataLoadedState.failed;
            Loom.QueueOnMainThread(() =>
                   {
                       MenuManager.Instance.ShowErrorDialog(null, Language.Get("playerLoadFailed", "Servers"), StartPlayerSelector);
                   });
        }

        public void HideAllButSelectedPlayer(SelectablePlayer selectedPlayer)
        {
            // Keeping world position, the chosen button is moved out of the holder before the
            // holder is hidden, so only it remains on screen.
            selectedPlayer.transform.SetParent(playersCanvas.transform, true);
            playersHolder.gameObject.SetActive(false);
        }

        IEnumerator ModuleEndRoutine()
        {
            // Waits at least a second for the selection effects, polls every 0.1 seconds while
            // loading, then waits while the game is paused. It starts the level selector only when
            // the data loaded and PrepareImmigrantContent returns false. Failed and canceled loads
            // end here, leaving the dialog or the cancel to restart the screen.
            yield return new WaitForSeconds(1f);
            if (selectedPlayerDataLoaded == PlayerDataLoadedState.loading)
            {
                WaitForSeconds wait = new WaitForSeconds(0.1f);
                while (selectedPlayerDataLoaded == PlayerDataLoadedState.loading)
                {
                    yield return wait;
                }
            }
            yield return null;
            while (Game.Paused) // Let's not continue until profile has been verified once again, No network connectivity is no match to offline mode profiles
            {
                yield return null;
            }

            if (selectedPlayerDataLoaded == PlayerDataLoadedState.loaded && !BaseLevelSelector.PrepareImmigrantContent(PlayerHandler.CurrentPlayer))
            {
                BaseLevelSelector.StartLevelSelector();
            }
        }

        public override bool ExitModule()
        {
            // Set first, so pending group fetches stop before the exit path is chosen.
            isExitingGame = true;
            // Profile export or unfinished server work delays the exit through DelayedExit.
            // Otherwise the buttons are disabled and the game exits at once.
            if (game.GameSettings.researchSettings.automaticProfileExport || ServerProcessing())
            {
                Debug.Log("Delayed exit due to server still processing");
                StartCoroutine(DelayedExit());
            }
            else
            {
                DisableGUIButtons();
                Ekapeli.ExitGame();
            }
            return true;
        }

        /// <summary>
        /// True only for online users with servers on while any auth, game or log server call is
        /// running, or while a data or log queue is non-empty and not marked as unable to send.
        /// </summary>
        bool ServerProcessing()
        {
            return game.GameSettings.onlineSettings.useServers && !UserHandler.Instance.CurrentUser.isLocal &&
                (AuthServer.InstanceProcessing ||
                 GameServer.InstanceProcessing ||
                 LogServer.InstanceProcessing ||
                 (playersWithDataToSend.Count > 0 && !UnableToSendPlayerDataToServer) ||
                 (playersWithLogsToSend.Count > 0 && !UnableToSendLogDataToServer)
                );

        }

        /// <summary>
        /// Closes the current menu, blocks input and hides the players, then runs the automatic
        /// export behind a progress dialog if the settings enable it. It then waits, with a sync
        /// dialog, until ServerProcessing turns false, and exits the game.
        /// </summary>
        IEnumerator DelayedExit()
        {
            MenuManager.Instance.BackToPreviousMenu();
            DisableGUIButtons();
            GInput.inputEnabled = false;
            enabled = false;
            playersCanvas.transform.Find("ScrollPanel").gameObject.SetActive(false);
            if (spotlightSprite != null)
            {
                spotlightSprite.SetActive(false);
            }
            if (exitInfoText != null)
            {
                exitInfoText.SetActive(true);
            }
            if (game.GameSettings.researchSettings.automaticProfileExport)
            {
                ProgressDialogUI.ShowProgressDialog("Exporting profiles...", true, false);
                yield return null;
                // Two frames pass so the progress dialog is drawn before the export blocks the
                // main thread.
                yield return null; // progress dialog is shown on the later frame
                ProfileExporter.ExportProfiles();
                yield return null;
                ProgressDialogUI.CloseProgressDialog();
            }
            if (ServerProcessing())
            {
                ProgressDialogUI.ShowProgressDialog(Language.Get("synchronizing_data", "Servers"), true, false);
                yield return null;
                yield return null;
            }
            // Polls every frame with no time limit.
            while (ServerProcessing())
            {
                yield return null;
            }
            ProgressDialogUI.CloseProgressDialog();
            Ekapeli.ExitGame();
        }

        IEnumerator UpdateThumbnailRoutine(Player playerData, PlayerAvatar playerAvatar)
        {
            // Two frames pass so the new avatar is set up before it is rendered.
            yield return null;
            yield return null;
            UpdateThumbnail(playerData, playerAvatar);
        }

        /// <summary>
        /// When the player's thumbnail needs updating, the avatar is moved to the world origin on
        /// the TransparentFX layer and rendered by the thumbnail camera into a temporary texture.
        /// The pixels are read back and saved. Layer, parent and position are restored afterwards
        /// even if rendering throws.
        /// </summary>
        void UpdateThumbnail(Player playerData, PlayerAvatar avatar)
        {
            if (playerData == null || avatar == null)
            {
                Debug.Log("Trying to update thumbnail for an empty player");
                return;
            }
            try
            {
                Vector3 originalPosition = avatar.transform.position;
                Transform originalParent = avatar.transform.parent;
                int originalLayer = avatar.gameObject.layer;

                avatar.gameObject.SetLayerRecursively(LayerMask.NameToLayer("TransparentFX"));

                try
                {
                    if (playerData.ThumbnailNeedsUpdating && avatar != null)
                    {
                        thumbNailCamera.gameObject.SetActive(true);

                        avatar.transform.SetParent(null);
                        avatar.transform.position = new Vector3(0f, 0f, 0f);

                        if (game.GameSettings.uiSettings.showAvatarInPlayerSelector)
                        {
                            avatar.gameObject.SetActive(true);
                        }

                        // 2. Create a render target for the thumbnail camera:
                        // Build a temporary RenderTexture
                        RenderTextureFormat format = RenderTextureFormat.ARGB32;
                        // An unsupported format is only logged, and rendering goes ahead with it.
                        if (!SystemInfo.SupportsRenderTextureFormat(format))
                        {
                            Debug.LogError("Device does not support render texture format " + format + "!");
                        }

                        RenderTexture renderTex = RenderTexture.GetTemporary(AVATAR_THUMBNAIL_SIZE, AVATAR_THUMBNAIL_SIZE, 24, format);
                        RenderTexture.active = renderTex;
                        thumbNailCamera.targetTexture = renderTex;

                        // Build a container for texture bits
                        if (thumbnailTexture == null)
                        {
                            thumbnailTexture = new Texture2D(AVATAR_THUMBNAIL_SIZE, AVATAR_THUMBNAIL_SIZE, TextureFormat.ARGB32, false);
                            thumbnailTexture.name = "ThumbnailTex";
                        }
                        Bounds bounds = avatar.GetBounds();
                        // The camera sits at the avatar's bounds centre, five units back along
                        // negative z.
                        thumbNailCamera.transform.position = bounds.center - Vector3.forward * 5f;
                        float xExtent = bounds.extents.x;
                        float yExtent = bounds.extents.y; // height of thumbnail camera view is set equal to height of avatar
                                                          // width of thumbnail camera view is adjusted to match image aspect and size
                        if (yExtent >= xExtent)
                        {
                            thumbNailCamera.orthographicSize = yExtent;
                        }
                        else
                        {
                            thumbNailCamera.orthographicSize = xExtent / thumbNailCamera.aspect;
                        }

                        thumbNailCamera.Render();
                        // The temporary texture is made active again before ReadPixels, because
                        // ReadPixels reads from the active render texture.
                        RenderTexture.active = renderTex;

                        // 6. Read from RenderTexture to Texture2D -container
                        thumbnailTexture.ReadPixels(new Rect(0, 0, renderTex.width, renderTex.height), 0, 0);

                        // 7. Clean up
                        thumbNailCamera.targetTexture = null;
                        RenderTexture.active = null;

                        // The temporary texture goes back to Unity's pool. thumbnailTexture is
                        // kept and reused.
                        RenderTexture.ReleaseTemporary(renderTex);
                        renderTex = null;

                        thumbNailCamera.gameObject.SetActive(false);


                        playerData.SaveThumbnail(thumbnailTexture);
                    }
                }
                catch (Exception e)
                {
                    Debug.Log("thumbNailCamera.orthographicSize: " + thumbNailCamera.orthographicSize);
                    Debug.Log("thumbNailCamera.transform.position: " + thumbNailCamera.transform.position);
                    Debug.Log("player " + playerData.playerID);
                    Debug.LogException(e);

                }
                // Restored outside the inner try, so a rendering failure still puts the avatar
                // back where it was.
                avatar.gameObject.SetLayerRecursively(originalLayer);

                avatar.transform.SetParent(originalParent);
                avatar.transform.position = originalPosition;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void OpenMenu()
        {
            MenuManager.Instance.SwitchMenu("Exit Menu");
        }

        /// <summary>
        /// The holder is hidden until the rebuild's first PlayersAdded call. The rebuild reads the
        /// current group from UserHandler rather than from groupID.
        /// </summary>
        public void PlayerGroupChanged(long groupID)
        {
            playersHolder.gameObject.SetActive(false);
            ShowCurrentPlayerGroupPlayers(true);
        }

        void Update()
        {
            // The loading icon stays on while the list is being built or, for online users, while
            // ServerProcessing is true. Uploading takes priority over Downloading whenever data is
            // queued. Every frame then tries to advance both upload queues.
            bool serverStatusLoading = playerShowingStatus == PlayerShowingStatusType.loading;
            // show server icon
            ServerAnimation.AnimStatus animStatus = ServerAnimation.AnimStatus.Local;
            if (game.GameSettings.onlineSettings.useServers && !UserHandler.Instance.CurrentUser.isLocal)
            {
                bool serverProcessing = ServerProcessing();
                serverStatusLoading |= serverProcessing;

                if (serverProcessing)
                {
                    animStatus = ServerAnimation.AnimStatus.Downloading;
                }
                if (playersWithDataToSend.Count > 0)
                {
                    animStatus = ServerAnimation.AnimStatus.Uploading;
                }
            }
            serverAnimation.Status = animStatus;
            loadingIcon.SetActive(serverStatusLoading);
            SendPendingPlayerData();
        }

        void LateUpdate()
        {
            // Runs after this frame's scrolling, so scale and visibility follow the final
            // positions.
            UpdateAvatarGraphics();
        }

        private void UpdateScrollBarElementWidth()
        {
            if (playersHolder.childCount > 0)
            {
                // Width comes from the first child. The layout group's padding is then set from
                // that width and the viewport width.
                playerElementWidth = playersHolder.GetChild(0).GetComponent<LayoutElement>().preferredWidth;
                HorizontalLayoutGroup layoutGroup = playersHolder.GetComponent<HorizontalLayoutGroup>();
                layoutGroup.SetAutoPadding(playerElementWidth, playersScroll.viewport.rect.width);
            }
        }

        private void UpdateSpotlight()
        {
            if (visibleSelectablePlayers != null && autoScroll != null)
            {
                // The spotlight shows only while at least one button is visible and the scroll has
                // stopped.
                spotlightSprite.SetActive(visibleSelectablePlayers.Count > 0 && autoScroll.Stopped);
            }
        }

        private void UpdateAvatarGraphics()
        {
            bool avatarUpdated = false;
            if (visibleSelectablePlayers != null)
            {
                // Beyond five visible buttons, only those near the screen are updated. x divided
                // by the camera half-width and mapped from [-1, 1] to [0, 1] gives left for button
                // 0, and the gap to button 1 gives the step. With left -0.5 and a step of 0.25,
                // the buttons from floor(2) = 2 to ceil(6) = 6 stay visible and the rest are
                // hidden with animation off.
                if (visibleSelectablePlayers.Count > 5) // player avatars off screen can be hidden when there are many players
                {
                    //player UI position on screen in [0..1] scale
                    float left = ((visibleSelectablePlayers[0].rectTrans.position.x / (playersCamera.orthographicSize * playersCamera.aspect)) + 1f) * 0.5f;
                    float playerWidth = ((visibleSelectablePlayers[1].rectTrans.position.x / (playersCamera.orthographicSize * playersCamera.aspect)) + 1f) * 0.5f - left;
                    int first = Mathf.Max(0, Mathf.FloorToInt(-left / playerWidth));
                    int last = Mathf.Min(visibleSelectablePlayers.Count, Mathf.CeilToInt((1f - left) / playerWidth));
                    for (int i = 0; i < visibleSelectablePlayers.Count; i++)
                    {
                        SelectablePlayer player = visibleSelectablePlayers[i];
                        if (i >= first && i <= last)
                        {
                            player.SetVisible(true);
                            if (UpdateAvatarScale(player))
                                avatarUpdated = true;
                        }
                        else
                        {
                            player.EnableAnimation(false);
                            player.SetVisible(false);
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < visibleSelectablePlayers.Count; i++)
                    {
                        SelectablePlayer player = visibleSelectablePlayers[i];
                        player.SetVisible(true);
                        if (UpdateAvatarScale(player))
                            avatarUpdated = true;
                    }
                }
            }
            // The spotlight is considered only when some avatar is near the centre and animating.
            // Otherwise it is hidden.
            if (avatarUpdated)
            {
                UpdateSpotlight();
            }
            else
            {
                spotlightSprite.SetActive(false);
            }
        }

        /// <summary>
        /// Update avatar size and animation
        /// </summary>
        /// <returns>True if animation was enabled</returns>
        private bool UpdateAvatarScale(SelectablePlayer player)
        {
            // 1 at the camera's centre x, 0 at the view edge, and negative beyond it. Above 0.9
            // the avatar animates. SmoothStep clamps to [0, 1], so a value of 0.95 gives about 0.7
            // + 0.4 * 0.993 = 1.097 scale with the default sizes. Returns whether animation was
            // enabled.
            float playerPosition = 1 - Mathf.Abs(player.rectTrans.position.x / (playersCamera.orthographicSize * playersCamera.aspect));
            bool avatarUpdated = false;
            if (playerPosition > 0.9f) // Don't waste CPU time updating animation for avatars which are off screen
            {
                player.EnableAnimation(true);
                avatarUpdated = true;
            }
            else
            {
                player.EnableAnimation(false);
            }
            float playerSize = Mathf.SmoothStep(minMaxSize.x, minMaxSize.y, playerPosition);
            player.rectTrans.localScale = new Vector3(playerSize, playerSize, playerSize);
            // alter avatar happiness; gets happier when nearer to center of screen, because more visible
            if (player.legacyAvatarExpressions != null)
            {
                // Happiness follows the same value, so avatars near the centre look happier.
                player.legacyAvatarExpressions.Happiness = playerPosition;
            }
            return avatarUpdated;
        }

        void SendPendingPlayerData()
        {
            SendPendingGameData();
            SendPendingLogData();
        }

        /// <summary>
        /// Sends the first queued player's data when nothing is in flight, the back-off has run out
        /// and servers are up. Once 20 failures in a row are reached it stops trying until a
        /// success resets the count. Unavailable servers only set the unable flag.
        /// </summary>
        void SendPendingGameData()
        {
            if (playersWithDataToSend.Count > 0 && playerDataSendFailedCount < MAX_TEXTLINE_CHARS)
            {
                // A change from unreachable to reachable cancels the remaining back-off.
                if (CheckConnection.InternetReachable && !internetReachableLastTime)
                {
                    waitSecondsBeforeSendingMore = 0f;
                }
                internetReachableLastTime = CheckConnection.InternetReachable;

                if (waitSecondsBeforeSendingMore <= 0)
                {
                    if (!sendingPlayerDataNow)
                    {
                        if (AuthServer.ConnectionAvailable && GameServer.ConnectionAvailable && !UserHandler.Instance.CurrentUser.isLocal)
                        {
                            try
                            {
                                // The queued player is reloaded from disk so the newest local data
                                // is sent.
                                Player playerToSend = playersWithDataToSend[0];
                                playerToSend.LoadLocalData();
                                Debug.Log("Sending player data for " + playerToSend.playerName);
                                PlayerHandler.SendPlayerData(playerToSend, false, PlayerDataSentCallback);
                                sendingPlayerDataNow = true;
                            }
                            catch (Exception e)
                            {
                                Debug.LogError(e);
                                // A player whose send throws is dropped from the queue so the next
                                // one can go.
                                playersWithDataToSend.RemoveAt(0);
                                sendingPlayerDataNow = false;
                                return;
                            }
                        }
                        else
                        {
                            UnableToSendPlayerDataToServer = true;
                        }
                    }
                }
                else
                {
                    // Counted in unscaled time, so the back-off still runs when the time scale is
                    // zero.
                    waitSecondsBeforeSendingMore -= Time.unscaledDeltaTime;
                }
            }
            else
            {
                UnableToSendPlayerDataToServer = false;
            }
        }
        /// <summary>
        /// Sends the first queued player's logs through the log server's call queue, one at a time,
        /// with the same back-off and failure count as data uploads. Only an available log server
        /// is needed.
        /// </summary>
        void SendPendingLogData()
        {
            if (playersWithLogsToSend.Count > 0 && playerDataSendFailedCount < MAX_TEXTLINE_CHARS)
            {
                if (CheckConnection.InternetReachable && !internetReachableLastTime)
                {
                    waitSecondsBeforeSendingMore = 0f;
                }
                internetReachableLastTime = CheckConnection.InternetReachable;

                if (waitSecondsBeforeSendingMore <= 0)
                {
                    if (!sendingLogDataNow)
                    {
                        if (LogServer.ConnectionAvailable && !UserHandler.Instance.CurrentUser.isLocal)
                        {
                            try
                            {
                                Player playerToSend = playersWithLogsToSend[0];
                                Debug.Log("Sending log data for " + playerToSend.playerName);
                                LogServer.Instance.QueueNetworkCall(() =>
                                {
                                    try
                                    {
                                        LogServer.Instance.SendLogs(UserHandler.Instance.CurrentUser, playerToSend, (result, b, c) =>
                                        {
                                            if (result != GraphoStatusCode.Success)
                                            {
                                                serverErrorText = result.ToString();
                                            }
                                        }, true);
                                        // LogDataSentCallback runs right after the SendLogs call,
                                        // not from its result callback, which only records error
                                        // text.
                                        LogDataSentCallback(playerToSend);
                                    }
                                    catch (Exception e)
                                    {
                                        Debug.LogException(e);
                                        LogDataSentCallback(playerToSend);
                                    }
                                }, 10);
                                // Set after queueing the call.
                                sendingLogDataNow = true;

                            }
                            catch (Exception e)
                            {
                                Debug.LogError(e);
                                playersWithLogsToSend.RemoveAt(0);
                                sendingLogDataNow = false;
                                return;
                            }
                        }
                        else
                        {
                            UnableToSendLogDataToServer = true;
                        }
                    }
                }
                else
                {
                    waitSecondsBeforeSendingMore -= Time.unscaledDeltaTime;
                }
            }
            else
            {
                UnableToSendLogDataToServer = false;
            }
        }

        public void PlayerDataSentCallback(Player player)
        {
            // Done when no unsynced data is left or the player is read-only. Otherwise the wait
            // becomes 2 + n squared seconds for the current failure count n, so 2, 3, then 6
            // seconds, and the shared failure counter goes up. The in-flight flag is always
            // cleared.
            if (!player.HasUnsynchedGameData() || player.readOnly)
            {
                Debug.Log(player.playerName + " data successfully sent to server");
                playersWithDataToSend.Remove(player);
                UnableToSendPlayerDataToServer = false;
                playerDataSendFailedCount = 0;
            }
            else
            {
                UnableToSendPlayerDataToServer = true;
                waitSecondsBeforeSendingMore = 2 + (playerDataSendFailedCount * playerDataSendFailedCount);
                playerDataSendFailedCount++;
                if (serverErrorText == null)
                {
                    serverErrorText = Language.Get("notAllPlayerDataSent", "Servers");
                }
            }
            sendingPlayerDataNow = false;
        }

        public void LogDataSentCallback(Player player)
        {
            // Same rule as PlayerDataSentCallback but for logs. The failure counter and back-off
            // timer are the ones shared with data uploads.
            if (!player.HasUnSynchedLogs() || player.readOnly)
            {
                Debug.Log(player.playerName + " logs successfully sent to server");
                playersWithLogsToSend.Remove(player);
                UnableToSendLogDataToServer = false;
                playerDataSendFailedCount = 0;
            }
            else
            {
                UnableToSendLogDataToServer = true;
                waitSecondsBeforeSendingMore = 2 + (playerDataSendFailedCount * playerDataSendFailedCount);
                playerDataSendFailedCount++;
                if (serverErrorText == null)
                {
                    serverErrorText = Language.Get("notAllLogDataSent", "Servers");
                }
            }
            sendingLogDataNow = false;
        }

        private void EnableTestPlayerButton()
        {
            // Takes the test-player button out of the cheat toggle's object list and turns off its
            // DebugOnly component, so it stays visible outside cheat mode.
            ToggleWithCheats toggle = buttonsCanvas.transform.Find("ButtonsPanel").GetComponent<ToggleWithCheats>();
            GameObject testPlayerButton = buttonsCanvas.transform.Find("ButtonsPanel/TestPlayerButton").gameObject;
            List<GameObject> withCheats = new List<GameObject>(toggle.toggleObjects);
            withCheats.Remove(testPlayerButton);
            testPlayerButton.GetComponent<DebugOnly>().enabled = false;
            toggle.toggleObjects = withCheats.ToArray();
            testPlayerButton.SetActive(true);
        }

        public override void ProcessModuleCheat()
        {
            // The module cheat starts the test-player prompt.
            StartTestPlayer();
        }

        public void StartTestPlayer()
        {
            // The prompt is not shown while the EULA screen is still active.
            if (eulaScreen == null || !eulaScreen.activeInHierarchy)
            {
                MenuManager.Instance.ShowConfirmDialog(Language.Get("game_testPlayerButton"), Language.Get("game_confirmTestPlayerUse"), ConfirmTestPlayer);
            }
        }

        private void ConfirmTestPlayer(bool result)
        {
            // Only a confirmed dialog sets up the test player and goes straight to the level
            // selector.
            if (result)
            {
                PlayerAvatar.restoreScalerEffect = true;
                PlayerHandler.SetTestPlayer();
                BaseLevelSelector.StartLevelSelector();
            }
        }


        public void CreateCheatPlayer()
        {
            // Makes a player with a temporary unique ID, names it "N " plus that ID, excludes it
            // from analysis and registers it with no extra IDs.
            Player np = new Player(PlayerHandler.GetUniqueTempPlayerID());
            np.playerName = "N " + np.playerID;
            np.excludedFromAnalysis = true;
            PlayerHandler.RegisterNewPlayer(np, new List<long>(), RegisterCheatPlayerCallback);

        }
        public void RegisterCheatPlayerCallback(GraphoStatusCode result, Player player, long oldPlayerID, long newPlayerID)
        {
            // Gender is set from a coin flip, since Range(0, 2) on ints returns 0 or 1. The
            // inventory gets every filtered card, and the player is saved and added to the panel.
            // Its avatar then wears the items of every wearable card in shuffled order before a
            // second save.
            player.gender = Gender.boy;
            if (UnityEngine.Random.Range(0, 2) == 0)
                player.gender = Gender.girl;
            player.avatarSettings.Gender = player.gender;
            PlayerInventory pI = new PlayerInventory();

            List<CardInfo> cards = new List<CardInfo>();
            CardsMap.Instance.GetFilteredCardInfoList(ref cards);
            for (int i = 0; i < cards.Count; i++)
            {
                pI.AddCard(cards[i]);
            }

            player.progress.SetSetting(ProgressID.playerInventory, pI);

            PlayerDataSaver.Instance.SaveToDisk();

            AddToPlayersPanel(player, false);
            PlayersAdded(false);
            // Finds the avatar through the same index in playersList and playerAvatars. Nothing is
            // worn if the player is not in the list.
            int index = playersList.IndexOf(player);
            if (index >= 0)
            {
                PlayerAvatar avatar = playerAvatars[index];

                cards.Shuffle();
                for (int i = 0; i < cards.Count; i++)
                {
                    if (cards[i].cardCategory == CardCategory.WEARABLE)
                    {
                        Card card = CardsMap.Instance.GetCard(cards[i]);
                        WearableItemCard wearableCard = card.GetComponent<WearableItemCard>();
                        foreach (WearableItem itemDefinition in wearableCard.itemDefinitions)
                        {
                            avatar.WearItem(itemDefinition.gameObject, true, true);
                        }
                    }
                }
            }
            PlayerDataSaver.Instance.SaveToDisk();
        }


        /// <summary>
        /// Hides the three canvases while any menu is open and tints the background grey. On return
        /// the canvases are shown, the layout is rebuilt and the background goes back to white.
        /// </summary>
        private void OnEnterOrLeaveMenus(GameObject menu)
        {
            bool inmenus = MenuManager.Instance.InMenus();
            playersCanvas.gameObject.SetActive(!inmenus);
            buttonsCanvas.gameObject.SetActive(!inmenus);
            searchFieldCanvas.gameObject.SetActive(!inmenus);
            if (!inmenus)
            {
                ResolutionChanged();
                background.material.color = new Color(1f, 1f, 1f);
            }
            else
            {
                background.material.color = new Color(0.8f, 0.8f, 0.8f);
            }
        }

        private void OnTakeFeedbackScreenshot(bool takingShot)
        {
            // All canvases are shown for the screenshot and the layout is rebuilt. Afterwards the
            // menu state decides visibility again.
            if (takingShot)
            {
                playersCanvas.gameObject.SetActive(true);
                buttonsCanvas.gameObject.SetActive(true);
                searchFieldCanvas.gameObject.SetActive(true);
                ResolutionChanged();
            }
            else
            {
                OnEnterOrLeaveMenus(null);
            }
        }

        private void ShowNewPlayerHint()
        {
            // Shows the manager button, and adds the tutorial hint to the fixed new-player button
            // when playerIDs is empty.
            ShowPlayerManagerButton();
            if (playerIDs.Count <= 0)
            {
                AddTutorialHint(newPlayerButton);
            }
        }

        /// <summary>
        /// Puts a tooltip under the target without changing its local layout. Returns null when no
        /// prefab is assigned.
        /// </summary>
        private GameObject AddTutorialHint(RectTransform targetTrans)
        {
            if (newPlayerTooltipPrefab != null)
            {
                GameObject go = Instantiate(newPlayerTooltipPrefab);
                RectTransform rt = (RectTransform)go.transform;
                rt.SetParent(targetTrans, false);
                return go;
            }
            return null;
        }

        /// <summary>
        /// Ensures proper object deletion/movement from user interface after proper deletions/adding of new player
        /// </summary>
        private void DeletePlayer(Player player)
        {
            // index + 1 skips the new-player button at the front of allSelectablePlayers. The
            // three lists are trimmed together, then the search is cleared with a layout reset.
            int index = playersList.IndexOf(player);
            if (index >= 0)
            {
                GameObject go = allSelectablePlayers[index + 1].gameObject;
                Destroy(go);
                allSelectablePlayers.RemoveAt(index + 1);
                playersList.RemoveAt(index);
                playerAvatars.RemoveAt(index);
                UpdateSearchTerm(null, true); // Must call also with true, after deleting an avatar from list
            }
        }

        /// <summary>
        /// Re-pads the layout for the new viewport width and then snaps buttons to the layout
        /// group's positions.
        /// </summary>
        public void ResolutionChanged()
        {
            UpdateScrollBarElementWidth();
            ForceRelayoutPlayers();
        }

        private void ForceRelayoutPlayers()
        {
            // Turns the layout components on, rebuilds right away and turns them off again, so the
            // hand-placed positions are replaced by the layout group's result.
            playersHolder.GetComponent<ContentSizeFitter>().enabled = true;
            playersHolder.GetComponent<LayoutGroup>().enabled = true;

            LayoutRebuilder.ForceRebuildLayoutImmediate(playersHolder);
            playersHolder.GetComponent<ContentSizeFitter>().enabled = false;
            playersHolder.GetComponent<LayoutGroup>().enabled = false;
        }

        /// <summary>
        /// One buffer shared by every SplitName call. Each call clears it at the start and again
        /// before returning.
        /// </summary>
        static StringBuilder splitBuf = new StringBuilder();

        /// <summary>
        /// Works through a line's characters. From the fifth character on, underscores become
        /// spaces and a space is put between a letter and a non-letter, so "Player12" becomes
        /// "Player 12". At a newline or the last character, a line longer than 20 characters gets
        /// newlines at roughly equal parts. Twenty-five plain letters are split after the twelfth.
        /// </summary>
        private static string SplitName(string name)
        {
            StringBuilder sb = splitBuf;
            sb.Length = 0;
            sb.Append(name);
            int charCount = 0;
            for (int i = 0; i < sb.Length; i++)
            {
                char c = sb[i];
                charCount++;
                if (c == '\n' || i >= sb.Length - 1) // newline
                {
                    if (charCount > MAX_TEXTLINE_CHARS)
                    {
                        // splitCount is how many newlines to add and partLen the length of each
                        // part. For 25 characters, splitCount = 24 / 20 = 1 and partLen = 25 / 2 =
                        // 12, so one newline is inserted after the twelfth character.
                        int splitCount = (charCount - 1) / MAX_TEXTLINE_CHARS;
                        int tStartIndex = i - charCount;
                        int partLen = charCount / (splitCount + 1);
                        for (int t = 0; t < splitCount; t++)
                        {
                            sb.Insert(tStartIndex + (t + 1) * partLen + (t + 1), '\n');
                        }
                    }
                    charCount = 0;
                }
                else if (charCount >= 5)
                {
                    if (c != ' ' && c != '\n')
                    {
                        // Underscores within the first four characters of a line stay as they are;
                        // later ones become spaces and start a new count.
                        if (c == '_')
                        {
                            sb[i] = ' ';
                            charCount = 0;
                        }
                        else if (i < sb.Length - 1)
                        {
                            char next = sb[i + 1];
                            // No space is added when the next character is already a space,
                            // newline or underscore.
                            if (next == '\n' || next == ' ' || next == '_')
                            {
                                continue;
                            }
                            bool wasLetter = char.IsLetter(c);
                            bool nowLetter = char.IsLetter(next);
                            if (wasLetter != nowLetter)
                            {
                                sb.Insert(i + 1, ' ');
                                // The index skips past the inserted space, and the character count
                                // starts over.
                                i += 2;
                                charCount = 0;
                            }
                        }
                    }
                }
            }
            string retVal = sb.ToString();
            sb.Length = 0;
            return retVal;
        }
    }
}
