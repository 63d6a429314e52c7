/*
 * Manages which player is active and keeps player data in step between local disk and the game and
 * log servers. The current player lives in a static field. Changing it resets per-session play
 * times, raises PlayerChangedEvent and queues analytics on the main thread. Players are loaded
 * from per-id directories through a weak-reference cache, and saved, renamed, deleted and
 * registered either locally or through queued GameServer calls. Server results reach callers
 * through callbacks, which on most local paths are posted to the main thread with Loom.
 * Conflicting game states are settled by comparing point totals in PlayerGameStateUpdated.
 */
using QuateVia;
using QuateVia.adaptation;
using QuateVia.connection;
using static QuateVia.connection.GraphoServerConnection;
using QuateVia.files;
using QuateVia.game;
using QuateVia.levelselector.map;
using QuateVia.playerselector;
using QuateVia.ui.menus;
using QuateVia.user;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Random = UnityEngine.Random;

namespace QuateVia.player
{
    public class PlayerHandler
    {
        /// <summary>
        /// Id 0 marks the test player: IsPlayerSelected, IsTestPlayerSelected and SavePlayerToDisk
        /// all compare against it, and GetAllPlayerIDs treats a directory whose name parses to 0 as
        /// invalid.
        /// </summary>
        public const int TEST_PLAYER_ID = 0;
        /// <summary>
        /// Backing field for CurrentPlayer; ExitPlayer clears it directly instead of going through
        /// the setter.
        /// </summary>
        private static Player _currentPlayer;
        /// <summary>
        /// Raised by DeletePlayer only when the player's directory existed and has been removed.
        /// </summary>
        public static PlayerDeletedListener PlayerDeletedEvent;
        /// <summary>
        /// Raised by OnPlayerChanged after the session play times have been replaced, so handlers
        /// already see the new CurrentPlayerSessionTimes.
        /// </summary>
        public static DefaultDelegate PlayerChangedEvent;

        /// <summary>
        /// Created lazily by GetTestPlayer and then reused, so every call returns the same
        /// instance.
        /// </summary>
        private static Player testPlayer;

        /// <summary>
        /// A fresh instance is made on each player change and set to null when no player is
        /// selected.
        /// </summary>
        private static SessionPlayTimes _currentPlayerSessionTimes;

        public static SessionPlayTimes CurrentPlayerSessionTimes
        {
            get { return _currentPlayerSessionTimes; }
        }

        public static Player CurrentPlayer
        {
            get { return _currentPlayer; }
            // Acts only when the reference differs, so assigning the current instance again keeps
            // the session times and fires no event. The analytics part is posted to the main
            // thread because it uses Unity's Time and PlayerPrefs, which Unity expects to be used
            // from the main thread.
            set
            {
                if (value != _currentPlayer)
                {
                    _currentPlayer = value;
                    ErrorLog.currentPlayerID = value.playerID;

                    Loom.QueueOnMainThread(() =>
                    {
                        SetAnalyticsPlayer(value);
                    });

                    OnPlayerChanged();
                }
            }
        }

        /// <summary>
        /// Value of realtimeSinceStartup in seconds when the current analytics play-time window
        /// began; both SetAnalyticsPlayer and ReportAnalyticsGameTime reset it.
        /// </summary>
        public static float CurrentPlayerAnalyticsStartTime;

        /// <summary>
        /// Starts a new play-time window and sends sessionStarted. The first time the firstInstall
        /// preference is missing, it also sends an install event that says whether the current user
        /// is local, so UserHandler must already have a current user.
        /// </summary>
        public static void SetAnalyticsPlayer(Player player)
        {
            CurrentPlayerAnalyticsStartTime = UnityEngine.Time.realtimeSinceStartup;
            AnalyticsHelper.CustomEvent("sessionStarted");

            string firstPlayKey = "firstInstall";

            // The preference key is not per player, so install is reported once per preference
            // store, not once per player.
            if (!UnityEngine.PlayerPrefs.HasKey(firstPlayKey))
            {
                UnityEngine.PlayerPrefs.SetInt(firstPlayKey, 1);

                AnalyticsHelper.CustomEvent("install", new Dictionary<string, object>
            {
                {"local", UserHandler.Instance.CurrentUser.isLocal}
            });
            }
        }

        /// <summary>
        /// Reports the time since the window began and starts a new window. For example, a start of
        /// 100.0 and a current time of 105.5 report 5.5 and set the start to 105.5. A gap of 2
        /// seconds or less is not reported but still resets the start.
        /// </summary>
        public static void ReportAnalyticsGameTime()
        {
            float playTime = UnityEngine.Time.realtimeSinceStartup - CurrentPlayerAnalyticsStartTime;
            CurrentPlayerAnalyticsStartTime = UnityEngine.Time.realtimeSinceStartup;
            if (playTime > 2)
                AnalyticsHelper.CustomEvent("playTime", new Dictionary<string, object>
            {
                {"time", playTime}
            });
        }

        /// <summary>
        /// Goes through the CurrentPlayer setter, so the change events and analytics run unless the
        /// test player is already current.
        /// </summary>
        public static void SetTestPlayer()
        {
            CurrentPlayer = PlayerHandler.GetTestPlayer();
        }

        /// <summary>
        /// The test player has id 0, is read-only (so RenamePlayer refuses it) and is excluded from
        /// analysis.
        /// </summary>
        public static Player GetTestPlayer()
        {
            if (testPlayer == null)
            {
                testPlayer = new Player(TEST_PLAYER_ID);
                testPlayer.playerName = "test";
                testPlayer.readOnly = true;
                testPlayer.excludedFromAnalysis = true;
            }

            return testPlayer;
        }

        /// <summary>
        /// Does nothing if no player is selected. The order matters: play time is reported and data
        /// saved while the player is still current, then the field is cleared and listeners and the
        /// map screen are told, and only then is the captured player sent to the server.
        /// </summary>
        public static void ExitPlayer()
        {
            if (_currentPlayer == null)
            {
                return;
            }

            ReportAnalyticsGameTime();
            PlayerDataSaver.Instance.SaveToDisk();

            // Kept in a local because the field is null by the time SendPlayerDataToServer runs.
            Player player = _currentPlayer;

            if (_currentPlayer != null)
            {
                _currentPlayer = null;
            }

            OnPlayerChanged();

            MapScreen.PlayerChanged();

            SendPlayerDataToServer(player);
        }

        /// <summary>
        /// Uploads only for a registered, non-test player of an online user when servers are
        /// enabled. Game state is sent only when GameServer is reachable, and logs are sent
        /// separately only when logging is enabled and LogServer is reachable, so either can go
        /// without the other.
        /// </summary>
        public static void SendPlayerDataToServer(Player player)
        {
            if (player != null &&
                !player.IsTestPlayer &&
                UserHandler.Instance.CurrentUser != null &&
                !UserHandler.Instance.CurrentUser.isLocal &&
                player.IsRegistered &&
                GameSettings.onlineSettings.useServers)
            {
                if (GameServer.ConnectionAvailable)
                {
                    SendPlayerData(player, false, null);
                }

                bool sendLogs = GameSettings.logging.sendLogs;
                if (sendLogs && LogServer.ConnectionAvailable && !UserHandler.Instance.CurrentUser.isLocal)
                {
                    LogServer.Instance.QueueNetworkCall(() =>
                    {
                        // Read inside the queued call, so it reflects the logger state when the
                        // call runs, not when it was queued; the negation is passed as SendLogs'
                        // last argument.
                        var isSessionActive = QuateVia.game.Logging.GameLogger.instance.IsSessionActive();

                        LogServer.Instance.SendLogs(UserHandler.Instance.CurrentUser,
                        player,
                        null,
                        !isSessionActive);

                    }, 10);
                }
            }
        }

        public delegate void SendPlayerDataCallback(Player player);

        /// <summary>
        /// Returns silently when there is no current user or the user is local. Once the queued
        /// call runs, the callback is invoked exactly once, whether SetGameState and SendMinilogs
        /// complete or throw. The callback is invoked directly on the queue's thread, not posted
        /// through Loom.
        /// </summary>
        public static void SendPlayerData(Player player, bool forceUpdate = false,
            SendPlayerDataCallback callback = null)
        {

            if (UserHandler.Instance.CurrentUser == null || UserHandler.Instance.CurrentUser.isLocal)
            {
                return;
            }

            GameServer.Instance.QueueNetworkCall(() =>
            {
                try
                {
                    // PlayerGameStateUpdated is passed as the result handler, so conflicts found
                    // by this upload are settled there.
                    GameServer.Instance.SetGameState(player, PlayerGameStateUpdated, forceUpdate);
                    GameServer.Instance.SendMinilogs(player, null);

                    if (callback != null)
                    {
                        callback(player);
                    }
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                    if (callback != null)
                    {
                        callback(player);
                    }
                }
            }, 20.0);
        }

        /// <summary>
        /// Result handler for SetGameState; it only acts on GameStateOverWritten. Points decide the
        /// winner and ties go to local: local 120 vs server 100 forces the local state up again,
        /// while local 80 vs server 100 downloads the server state. If the local side wins but its
        /// reloaded progress is empty, it falls through and takes the server state instead.
        /// </summary>
        private static void PlayerGameStateUpdated(GraphoStatusCode result, Player player,
            int localDataVersion, DateTime localDataTimeStamp, long localGraphoPoints,
            int serverDataVersion, DateTime serverDataTimeStamp, long serverGraphopoints)
        {
            UnityEngine.Debug.Log("Set game state " + player.playerID + " result: " + result);
            if (result == GraphoStatusCode.GameStateOverWritten) // the other data overwrote the data we were sending, so there was a conflict that we need to resolve
            {
                if (localGraphoPoints >= serverGraphopoints)
                {
                    // local data is better
                    UnityEngine.Debug.Log("Local data is better, send it to server.");
                    // Reloads the player's local data from disk so the forced resend carries the
                    // local state, and so the emptiness check below tests that state.
                    player.LoadLocalData();
                    if (!player.progress.isEmpty())
                    {
                        GameServer.Instance.QueueNetworkCall(() =>
                        {
                            // forceUpdate is true and this handler is the callback again, so
                            // another overwrite result would re-enter this same resolution.
                            GameServer.Instance.SetGameState(player, PlayerGameStateUpdated, true);
                        }, 20.0);
                        return;
                    }
                }

                // server data is better
                UnityEngine.Debug.Log("Server data is better, load it from server.");
                GameServer.Instance.QueueNetworkCall(() =>
                {
                    GameServer.Instance.GetGameState(player, (gameStateResult, updatedPlayer) =>
                    {
                        // nothing to see here, move along, just waiting for the minilogs to be loaded in.
                    });
                }, 20.0);
                // Blocks until the queued download has finished, so the check below runs after the
                // server state has been fetched.
                GameServer.Instance.WaitUntilAllCallsFinish();

                // The player is sent back to the selector only when the app is playing, the
                // affected player is the current one and no level scene is running; otherwise the
                // downloaded state is just kept.
                bool shouldCloseCurrentPlayer = UnityEngine.Application.isPlaying && CurrentPlayer != null &&
                                                CurrentPlayer.playerID == player.playerID &&
                                                Game.Instance.CurrentSceneName != SceneName.level;
                if (shouldCloseCurrentPlayer)
                {
                    UnityEngine.Debug.Log(
                        "We've found out that there's newer data for this player on the server, we're quitting and letting the player start over");
                    PlayerSelector.StartPlayerSelector();
                }
            }
        }

        /// <summary>
        /// Runs on every player switch and on exit. It is the only place the session times are
        /// replaced, so they always match the presence of a current player.
        /// </summary>
        private static void OnPlayerChanged()
        {
            if (_currentPlayer != null)
            {
                _currentPlayerSessionTimes = new SessionPlayTimes();
            }
            else
            {
                _currentPlayerSessionTimes = null;
            }

            if (PlayerChangedEvent != null)
            {
                PlayerChangedEvent();
            }
        }

        /// <summary>
        /// The test player does not count as a selected player here.
        /// </summary>
        public static bool IsPlayerSelected
        {
            get { return _currentPlayer != null && _currentPlayer.playerID != TEST_PLAYER_ID; }
        }

        public static bool IsTestPlayerSelected
        {
            get { return _currentPlayer != null && _currentPlayer.playerID == TEST_PLAYER_ID; }
        }

        /// <summary>
        /// Scans the players directory, where each subdirectory is named by a player id and holds
        /// that id's player file. Broken directories are renamed with a .bak name so later scans
        /// skip them. With Onlylocal only negative ids are returned, and when the directory is
        /// missing the result is null, not an empty list.
        /// </summary>
        public static IList<long> GetAllPlayerIDs(bool Onlylocal)
        {
            DirectoryInfo playersDir = DataStorage.Instance.GetPlayersDir();

            if (playersDir == null || !playersDir.Exists)
            {
                return null;
            }

            DirectoryInfo[] playerDirs = playersDir.GetDirectories();
            List<long> playerIDs = new List<long>();

            if (playerDirs != null && playerDirs.Length > 0)
            {

                for (int i = 0; i < playerDirs.Length; i++)
                {
                    DirectoryInfo playerIDDir = playerDirs[i];

                    if (playerIDDir.Name.EndsWith(".bak"))
                    {
                        //Ignoring the deleted folders
                        continue;
                    }

                    // A name that parses to 0 is treated as invalid, since 0 is reserved for the
                    // test player.
                    long playerID = StringParser.GetLong(playerIDDir.Name);

                    if (playerID == 0)
                    {

                        try
                        {
                            // Renaming moves the directory out of the way for later scans; if the
                            // move throws, the error is only logged and the directory is skipped
                            // for this scan.
                            string newDirNameStr = FileOperations.GetBakFileName(playerIDDir.FullName);
                            UnityEngine.Debug.LogError("Invalid player directory name, renaming player directory " + playerIDDir.FullName + " to " +
                                             newDirNameStr);
                            playerIDDir.MoveTo(newDirNameStr);
                            playerIDDir.Refresh();
                        }
                        catch (Exception e)
                        {
                            UnityEngine.Debug.LogException(e);
                        }
                    }
                    else
                    {
                        FileInfo playerFile = GetPlayerFile(playerID);

                        if (!playerFile.Exists)
                        {
                            //Some servers don't properly notify the client of file system changes
                            //therefore sleep for a while and check again
                            Thread.Sleep(200);
                            // The wait adds 200 ms to the scan for each directory whose file is
                            // missing on the first check.
                            playerFile.Refresh();
                        }

                        if (!playerFile.Exists)
                        {
                            try
                            {
                                // A directory with no player file after the second check is
                                // renamed the same way as an invalid one, and its id is not
                                // returned.
                                string newDirNameStr = FileOperations.GetBakFileName(playerIDDir.FullName);
                                UnityEngine.Debug.LogWarning("Could not find player file " + playerFile.Name + " in player directory " +
                                                 playerIDDir.FullName + ", renaming to " + newDirNameStr);
                                playerIDDir.MoveTo(newDirNameStr);
                                playerIDDir.Refresh();
                            }
                            catch (Exception e)
                            {
                                UnityEngine.Debug.LogException(e);
                            }
                        }
                        else
                        {
                            // When Onlylocal is false, every id that has a player file is added.
                            if (!Onlylocal || playerID < 0) // negative player id means its local player)
                                playerIDs.Add(playerID);
                        }
                    }
                }
            }

            return playerIDs;
        }

        public static IList<long> GetAllLocalPlayerIDs()
        {
            return GetAllPlayerIDs(Onlylocal: true);
        }

        /// <summary>
        /// Builds a negative id from the current ticks, matching the negative-means-local rule in
        /// GetAllPlayerIDs, and retries while a file for that id already exists. The counter is
        /// checked before the loop condition, so if the first 50 candidates all exist, the 51st
        /// pass throws.
        /// </summary>
        public static long GetUniqueTempPlayerID()
        {
            long tempPlayerID = 0;
            var tries = 0;
            FileInfo uniquePlayerFileInfo;
            do
            {
                tempPlayerID = -DateTime.Now.Ticks;
                uniquePlayerFileInfo = DataStorage.Instance.GetPlayerFile(tempPlayerID, tempPlayerID.ToString());
                if (++tries > 50)
                    throw new Exception("Could not get temp ID");
            } while (uniquePlayerFileInfo.Exists);
            return tempPlayerID;
        }

        /// <summary>
        /// After this, LoadPlayer reads each player from disk again, even if an older instance is
        /// still referenced elsewhere.
        /// </summary>
        public static void ClearLoadedPlayerCache()
        {
            loadedPlayers.Clear();
        }

        /// <summary>
        /// Weak references let loaded players be garbage-collected while still giving back the same
        /// instance for an id as long as it is alive elsewhere.
        /// </summary>
        private static Dictionary<long, WeakReference> loadedPlayers = new Dictionary<long, WeakReference>();

        /// <summary>
        /// Returns the cached instance if it is still alive, and drops dead entries. Otherwise it
        /// reads and deserializes the player file and caches the result. A missing or zero-length
        /// file returns null.
        /// </summary>
        internal static Player LoadPlayer(long playerID, int tryCount = 0)
        {
            WeakReference playerReference = null;
            if (loadedPlayers.TryGetValue(playerID, out playerReference))
            {
                if (playerReference.IsAlive)
                {
                    return (Player)playerReference.Target;
                }
                else
                {
                    loadedPlayers.Remove(playerID);
                }
            }

            FileInfo playerFile = GetPlayerFile(playerID);
            try
            {
                if (playerFile.Exists && playerFile.Length > 0)
                {
                    byte[] data = FileOperations.ReadBinaryFileBytesAuto(playerFile);
                    var player = new Player();
                    player.Deserialize(data);
                    CachePlayer(player);
                    return player;
                }

                if (Game.IsDebugBuild)
                {
                    UnityEngine.Debug.LogWarning(playerFile.FullName + " not found");
                }

                return null;
            }
            catch (Exception e)
            {
                // A failed read is retried with a 100 ms pause: tryCount values 0, 1 and 2 retry,
                // and the attempt with tryCount 3 logs the exception and returns null, so there
                // are at most four reads.
                if (tryCount < 3)
                {
                    UnityEngine.Debug.Log("Error loading " + playerFile.FullName + ". Retry " + tryCount);
                    Thread.Sleep(100);
                    return LoadPlayer(playerID, tryCount + 1);
                }

                UnityEngine.Debug.LogException(e);

                return null;
            }
        }

        public static void CachePlayer(Player player)
        {
            // Replaces any existing entry for the same id, so the latest instance wins.
            loadedPlayers[player.playerID] = new WeakReference(player);
        }

        /// <summary>
        /// Does nothing for null or when the player's directory does not exist; in that case no
        /// groups change and no event fires. Otherwise it deletes the directory and then removes
        /// the id from all of the current user's groups plus the default and archived groups,
        /// saving only the groups that changed. Finally it evicts the cache entry and raises
        /// PlayerDeletedEvent.
        /// </summary>
        internal static void DeletePlayer(Player player)
        {
            if (player == null)
            {
                return;
            }

            DirectoryInfo playerDir = DataStorage.Instance.GetPlayerDir(player.playerID);
            if (playerDir.Exists)
            {
                FileOperations.DelTree(true, playerDir);

                var currentUser = UserHandler.Instance.CurrentUser;
                if (currentUser != null)
                {
                    UnityEngine.Debug.Log("Deleting player " + player.playerName + " from user " + currentUser.UserName);

                    List<PlayerGroup> groups = currentUser.GetAllPlayerGroups();
                    foreach (PlayerGroup group in groups)
                    {
                        if (group.RemovePlayer(player.playerID))
                        {
                            group.SaveToFile();
                        }
                    }

                    PlayerGroup defaultGroup = currentUser.LoadDefaultGroup();
                    if (defaultGroup != null && defaultGroup.RemovePlayer(player.playerID))
                    {
                        defaultGroup.SaveToFile();
                    }

                    PlayerGroup archivedGroup = currentUser.LoadArchivedGroup();
                    if (archivedGroup != null && archivedGroup.RemovePlayer(player.playerID))
                    {
                        archivedGroup.SaveToFile();
                    }
                }

                loadedPlayers.Remove(player.playerID);

                if (PlayerDeletedEvent != null)
                {
                    PlayerDeletedEvent(player);
                }
            }
        }

        /// <summary>
        /// Read-only, test and null players get NotAuthorized without any change. For local users,
        /// or when servers are off, the name is changed and saved at once. Otherwise the rename is
        /// left to GameServer, which receives the caller's callback. On both local paths the
        /// callback is posted to the main thread.
        /// </summary>
        public static void RenamePlayer(Player player, string newName, GameServer.RenamePlayerCallback callback)
        {
            if (player == null || player.readOnly || player.IsTestPlayer)
            {
                Loom.QueueOnMainThread(() => callback(GraphoStatusCode.NotAuthorized, player));

                return;
            }

            if (Game.IsDebugBuild)
            {
                UnityEngine.Debug.Log("Renaming player (" + player.playerID + ") " + player.playerName + " to " + newName);
            }

            if (UserHandler.Instance.CurrentUser == null ||
                UserHandler.Instance.CurrentUser.isLocal ||
                !GameSettings.onlineSettings.useServers)
            {
                player.playerName = newName;
                SavePlayerToDisk(player);

                Loom.QueueOnMainThread(() => callback(GraphoStatusCode.Success, player));

                return;
            }

            GameServer.Instance.QueueNetworkCall(() =>
            {
                GameServer.Instance.RenamePlayer(player, newName, callback);
            }, 10.0);
        }

        public static string GetPlayerFileName(long playerID)
        {
            // For example, id -42 gives "-42.player".
            return playerID + ".player";
        }

        public static FileInfo GetPlayerFile(long playerID)
        {
            return DataStorage.Instance.GetPlayerFile(playerID, GetPlayerFileName(playerID));
        }

        /// <summary>
        /// Without a working online path (local user, servers off, or either server unreachable),
        /// the player is added to the current group and saved with its progress, avatar settings
        /// and progress overview. The callback then gets the unchanged id as both old and new id.
        /// Online, GameServer registers the player and the callback runs after the local group
        /// files are updated. The current user must be non-null.
        /// </summary>
        public static void RegisterNewPlayer(Player player, List<long> playerGroupsToAddTo,
            GameServer.RegisterPlayerCallback callback)
        {
            player.readOnly = false;

            if (UserHandler.Instance.CurrentUser.isLocal ||
                !GameSettings.onlineSettings.useServers ||
                !AuthServer.ConnectionAvailable ||
                !GameServer.ConnectionAvailable)
            {
                UnityEngine.Debug.Log("Creating local player");
                UserHandler.Instance.CurrentUser.CurrentGroup.AddPlayer(player);
                UserHandler.Instance.CurrentUser.CurrentGroup.SaveToFile();
                SavePlayerToDisk(player);

                // A letter case that is LowerCase, or absent and so defaulting to LowerCase, is
                // replaced by the game-wide letter case setting; any other stored case is kept.
                if (player.progress.GetSetting(ProgressID.letterCase, ItemCase.LowerCase) ==
                    ItemCase.LowerCase)
                {
                    player.progress.SetSetting(ProgressID.letterCase, GameSettings.textSettings.letterCase);
                }

                player.progress.SaveToDisk(player.progress.Serialize());

                player.avatarSettings.SaveToDisk(player.avatarSettings.Serialize());

                // The content language chosen in the form is kept in the progress overview, as
                // the player settings keep it.
                player.LoadLocalProgressOverview(false);
                player.progressOverview.SetString("immigrantContentLang", player.ImmigrantContentLanguage);
                player.progressOverview.SaveToDisk(player.playerID);

                // do this async to be consistent with what we do on the server-call above
                Loom.QueueOnMainThread(() => callback(GraphoStatusCode.Success,
                    player, player.playerID, player.playerID));

                return;
            }

            // This dialog is closed inside the registration callback on both the success and the
            // failure branch.
            ProgressDialogUI.ShowProgressDialog(Language.Get("playerCreationWait", "Servers"), true, false);
            GameServer.Instance.QueueNetworkCall(() =>
                GameServer.Instance.RegisterPlayer(player, playerGroupsToAddTo,
                    (result, registeredPlayer, oldPlayerID, newPlayerID) =>
                    {
                        if (result == GraphoStatusCode.Success)
                        {
                            UnityEngine.Debug.Log("Registered online player");
                            // Moves the player from its current id to the id assigned by the
                            // server.
                            player.ChangePlayerID(player.playerID, newPlayerID, null, null);

                            // Each requested group id is matched against all of the user's groups;
                            // ids with no matching group are ignored.
                            if (playerGroupsToAddTo != null)
                            {
                                List<PlayerGroup> groups = UserHandler.Instance.CurrentUser.GetAllPlayerGroups();

                                foreach (long groupID in playerGroupsToAddTo)
                                {
                                    foreach (PlayerGroup group in groups)
                                    {
                                        if (group.groupID == groupID)
                                        {
                                            group.AddPlayer(registeredPlayer);
                                            group.SaveToFile();
                                        }
                                    }
                                }
                            }

                            // The default group is loaded and dereferenced without a null check,
                            // and the player is added only if it is not already in it.
                            PlayerGroup defaultGroup = UserHandler.Instance.CurrentUser.LoadDefaultGroup();
                            if (!defaultGroup.ContainsPlayerID(registeredPlayer.playerID))
                            {
                                defaultGroup.AddPlayer(registeredPlayer);
                                defaultGroup.SaveToFile();
                            }

                            if (player.progress.GetSetting(ProgressID.letterCase, ItemCase.LowerCase) ==
                                ItemCase.LowerCase)
                            {
                                player.progress.SetSetting(ProgressID.letterCase, GameSettings.textSettings.letterCase);
                            }

                            player.progress.SaveToDisk(player.progress.Serialize());
                            player.avatarSettings.SaveToDisk(player.avatarSettings.Serialize());
                        }
                        else
                        {
                            UnityEngine.Debug.LogWarning("Failed to register online player");
                            // On failure the player returned by the server call is deleted
                            // locally, which also raises PlayerDeletedEvent if its directory
                            // existed.
                            DeletePlayer(registeredPlayer);
                        }

                        ProgressDialogUI.CloseProgressDialog();
                        callback(result, registeredPlayer, oldPlayerID, newPlayerID);
                    }), 10.0);
        }

        public delegate void LocalCodeValidationResult(bool result, Player player, string newResearchCode);

        /// <summary>
        /// Asks GameServer to validate the code. Success reports true with the same code.
        /// IncorrectResearchID prompts for a new code and calls this method again with it, so this
        /// can repeat until it succeeds, the user cancels, or another error reports false with a
        /// null code. A progress dialog that was visible is hidden during the prompt and restored
        /// afterwards.
        /// </summary>
        public static void ValidateLocalPlayerCode(User user, Player player, string oldResearchCode,
            LocalCodeValidationResult callback)
        {
            if (Game.IsDebugBuild)
            {
                UnityEngine.Debug.Log("Validating local player code: " + oldResearchCode + "..");
            }
            GameServer.Instance.QueueNetworkCall(() =>
            {
                GameServer.Instance.ValidatePlayerCode(user, oldResearchCode, validationResult =>
                {
                    if (Game.IsDebugBuild)
                    {
                        UnityEngine.Debug.Log("Player code validation: " + validationResult);
                    }
                    if (validationResult == GraphoStatusCode.Success)
                    {
                        Loom.QueueOnMainThread(() => callback(true, player, oldResearchCode));
                    }
                    else if (validationResult == GraphoStatusCode.IncorrectResearchID)
                    {
                        bool registerProgressDialogVisible = ProgressDialogUI.progressDialogVisible;
                        if (registerProgressDialogVisible)
                        {
                            ProgressDialogUI.HideDialog();
                        }

                        MenuManager.Instance.ShowTextFieldDialog(
                            "Failed to verify player research code '" + oldResearchCode + "' for player <b>" + player.playerName +
                            "</b>.",
                            "Research code", (canceled, newResearchCode) =>
                            {
                                if (registerProgressDialogVisible)
                                {
                                    ProgressDialogUI.RestoreDialog();
                                }
                                if (canceled)
                                {
                                    Loom.QueueOnMainThread(() => callback(false, player, null));
                                }
                                else
                                {
                                    ValidateLocalPlayerCode(user, player, newResearchCode, callback);
                                }
                            }, string.Empty);
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning("Player code validation failed: " + validationResult);
                        Loom.QueueOnMainThread(() => callback(false, player, null));
                    }
                });
            }, 10.0);
        }

        /// <summary>
        /// Turns an unregistered (local) player into a server-registered one. It refuses registered
        /// players with NotAuthorized and returns NoConnection when there is no online path. On
        /// success the player is moved to the new id and taken out of the local user's group. It is
        /// then reloaded and added to the requested groups and the default group.
        /// </summary>
        public static void RegisterLocalPlayer(Player player, long oldPlayerID, string oldResearchCode,
            GameServer.RegisterPlayerCallback callback, List<long> playerGroupsToAddTo = null)
        {
            if (player.IsRegistered)
            {
                UnityEngine.Debug.LogError("Player " + player.playerID + " is not local");
                Loom.QueueOnMainThread(() => callback(GraphoStatusCode.NotAuthorized, player, oldPlayerID, player.playerID));
                return;
            }
            if (UserHandler.Instance.CurrentUser.isLocal ||
                !GameSettings.onlineSettings.useServers ||
                !AuthServer.ConnectionAvailable ||
                !GameServer.ConnectionAvailable)
            {
                UnityEngine.Debug.LogWarning("Cannot register player - no server connection");
                Loom.QueueOnMainThread(() => callback(GraphoStatusCode.NoConnection, player, oldPlayerID, player.playerID));
                return;
            }
            player.readOnly = false;
            GameServer.Instance.QueueNetworkCall(() =>
           GameServer.Instance.RegisterPlayer(player, playerGroupsToAddTo ?? new List<long>(),
                (registrationResult, registeredPlayer, resultOldPlayerID, resultNewPlayerID) =>
                {
                    if (registrationResult == GraphoStatusCode.Success)
                    {
                        UnityEngine.Debug.Log("Registered online player");
                        // The code is compared with the one known before registration, so
                        // ChangePlayerID also receives the code change only when the two differ.
                        if (player.ResearchCode != null && player.ResearchCode != oldResearchCode)
                        {
                            //Use the code that was changed to by the server
                            player.ChangePlayerID(oldPlayerID, resultNewPlayerID, oldResearchCode, player.ResearchCode);
                        }
                        else
                        {
                            player.ChangePlayerID(oldPlayerID, resultNewPlayerID, null, null);
                        }

                        // The player is removed from the local user's group, and when that
                        // succeeds the local user, fetched with id 0, has its current group reset
                        // so the player no longer appears there.
                        PlayerGroup localUserPlayerGroup = User.LoadLocalUserPlayerGroup();
                        if (localUserPlayerGroup.RemovePlayer(player.playerID))
                        {
                            localUserPlayerGroup.SaveToFile();
                            var localUser = UserHandler.Instance.GetUser(0);
                            if (localUser != null)
                            {
                                localUser.ResetCurrentPlayerGroup();
                            }
                        }

                        // Loaded under the new id, so it may be a cached instance or a fresh read
                        // of the file ChangePlayerID is expected to have written.
                        Player newPlayer = LoadPlayer(resultNewPlayerID);

                        if (playerGroupsToAddTo != null)
                        {
                            List<PlayerGroup> groups = UserHandler.Instance.CurrentUser.GetAllPlayerGroups();

                            foreach (long groupID in playerGroupsToAddTo)
                            {
                                foreach (PlayerGroup group in groups)
                                {
                                    if (group.groupID == groupID)
                                    {
                                        group.AddPlayer(newPlayer);
                                        group.SaveToFile();
                                    }
                                }
                            }
                        }

                        //Put the player in default Group
                        PlayerGroup defaultGroup = UserHandler.Instance.CurrentUser.LoadDefaultGroup();

                        if (!defaultGroup.ContainsPlayerID(newPlayer.playerID))
                        {
                            defaultGroup.AddPlayer(newPlayer);
                            defaultGroup.SaveToFile();
                        }


                        // The success branch closes no progress dialog, so the caller must close
                        // it; the failure branch below closes it before showing the error.
                        callback(registrationResult, newPlayer, oldPlayerID, resultNewPlayerID);
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning("Failed to register online player");
                        ProgressDialogUI.CloseProgressDialog();
                        MenuManager.Instance.ShowErrorDialog(null,
                            Language.Get("playerCreationFailed", "Servers") + registrationResult, () =>
                            {
                                // The callback runs only after the error dialog has been
                                // dismissed.
                                callback(registrationResult, registeredPlayer, oldPlayerID, resultNewPlayerID);
                            });
                    }
                }), 10.0);
        }

        /// <summary>
        /// A player still on id 0 is first moved to a fresh temporary negative id, so the test
        /// player's id is never written to disk. The file is written with directory creation and a
        /// flush to disk.
        /// </summary>
        public static void SavePlayerToDisk(Player player)
        {
            if (player.playerID == TEST_PLAYER_ID)
            {
                UnityEngine.Debug.LogWarning("Trying to save a  player with ID 0 - changing to a temp ID.");
                player.ChangePlayerID(player.playerID, GetUniqueTempPlayerID());
            }

            FileInfo playerFile = GetPlayerFile(player.playerID);

            FileOperations.WriteBinaryFileAuto(player.Serialize(), playerFile,
                FileFlags.CreateDirs | FileFlags.FlushToDisk);
        }

        /// <summary>
        /// Reports true without doing anything when the player is not registered, servers are off
        /// or GameServer is unreachable.
        /// </summary>
        public static void LoadPlayerLogsFromServer(Player player, BoolDelegate logDownloadUpdate,
            BoolDelegate callback)

        {
            if (!player.IsRegistered || !GameSettings.onlineSettings.useServers || !GameServer.ConnectionAvailable)
            {
                callback(true);
                return;
            }

            // This fetches mini logs from the server starting from the point left off at. 
            // If the there is no cursor found it requests from the default cursor (empty)
            UpdateLogs(player, logDownloadUpdate, callback, LogServer.Instance, "logscursor");
        }

        /// <summary>
        /// Downloads logs newer than the cursor stored in the named file in the player's game
        /// folder. LogServer uses "logscursor" and GameServer uses "minilogscursor", so the two
        /// streams keep separate cursors. With no cursor file, null is sent as the cursor.
        /// </summary>
        private static void UpdateLogs(Player player, BoolDelegate logDownloadUpdate,
            BoolDelegate callback, ILogServer server, string cursorFileName)
        {
            string oldCursor = null;
            FileInfo cursorFile = DataStorage.Instance.GetPlayerGameFile(player.playerID, cursorFileName);
            if (cursorFile.Exists)
            {
                oldCursor = FileOperations.ReadTextFile(cursorFile);
            }

            server.QueueNetworkCall(() => { server.GetLogs(
                player,
                oldCursor,
                (miniLogsResult, resultPlayer, newCursor) =>
                {
                    if (miniLogsResult == GraphoStatusCode.Success)
                    {
                        // загрузились мини логи. и запомнили курсор на эти логи
                        try
                        {
                            if (!string.IsNullOrEmpty(newCursor))
                            {
                                // A new cursor replaces the old one; an empty cursor deletes the
                                // file so the next call starts again without a cursor. A failure
                                // here is logged but the call still reports success.
                                FileOperations.WriteTextFile(cursorFile, newCursor);
                            }
                            else
                            {
                                if (cursorFile.Exists)
                                {
                                    cursorFile.Delete();
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            UnityEngine.Debug.LogException(e);
                        }

                        callback(true);
                    }
                    else if (miniLogsResult == GraphoStatusCode.TooManyRequests)
                    {
                        // TooManyRequests counts as success; the cursor file is left alone, so the
                        // next call resumes from the same point.
                        callback(true);
                    }
                    else
                    {
                        UnityEngine.Debug.Log("Failed to download minilogs: " + miniLogsResult);
                        callback(false);
                    }
                },
                logDownloadUpdate
            );
            }, 10.0);
        }

        /// <summary>
        /// Offline or for unregistered players, it loads local data and reports true. Otherwise it
        /// fetches the server state and then that player's minilogs, reporting true even if the
        /// minilogs fail. A failed server fetch loads local data and reports false, and any
        /// exception reports false.
        /// </summary>
        public static void LoadGameStateFromServer(Player player, BoolDelegate minilogDownloadUpdate, BoolDelegate callback)
        {
            try
            {
                if (!player.IsRegistered || !GameSettings.onlineSettings.useServers ||
                    !GameServer.ConnectionAvailable)
                {
                    if (Game.IsDebugBuild)
                    {
                        UnityEngine.Debug.Log("Loading local player data.");
                    }
                    player.LoadLocalData();
                    callback(true);
                    return;
                }

                if (Game.IsDebugBuild)
                {
                    UnityEngine.Debug.Log("Loading player data from server.");
                }

                //start loading server data
                GameServer.Instance.QueueNetworkCall(() =>
                {
                    GameServer.Instance.GetGameState(player, (gameStateResult, updatedPlayer) =>
                    {
                        try
                        {
                            if (gameStateResult == GraphoStatusCode.Success)
                            {
                                // After a successful fetch only the avatar settings are reloaded
                                // from local files before the minilog download starts.
                                player.LoadLocalAvatarSettings();

                                try
                                {
                                    UpdateLogs(player, minilogDownloadUpdate, (result) =>
                                    {
                                        if (!result)
                                        {
                                            UnityEngine.Debug.LogError("Failed to load all minilogs of player " + player.playerID);
                                        }

                                        callback(true);
                                    }, GameServer.Instance, "minilogscursor");
                                }
                                catch (Exception e)
                                {
                                    UnityEngine.Debug.LogError("Failed to load minilogs of player " + player.playerID);
                                    UnityEngine.Debug.LogException(e);
                                    callback(true);
                                }
                            }
                            else
                            {
                                // Falls back to local data when the server state cannot be
                                // fetched, but still reports false so the caller can tell.
                                player.LoadLocalData();
                                callback(false);
                            }
                        }
                        catch (Exception e)
                        {
                            UnityEngine.Debug.LogError(e);
                            callback(false);
                        }

                    });
                }, 5.0);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
                callback(false);
            }
        }
    }
}
