/*
 * Client side of the game server protocol. Most request methods build a GraphoRequestPacket that
 * starts with the user's auth token, pass it to the inherited Send, and read the reply parameters
 * back in the exact order the server wrote them. A null response or status none means no server
 * answer was received. Handlers then update local players, groups, user rights or game state, save
 * them to disk, and usually report through Loom.QueueOnMainThread. One static instance is shared
 * through Instance; CreateNewInstance replaces it and ShutDown clears it, and ProtocolVersion
 * decides which optional fields appear on the wire.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using QuateVia.compression;
using QuateVia.user;
using UnityEngine;
using QuateVia.player;
using QuateVia.avatar;
using QuateVia.files;
using QuateVia.Protobuf.User;

namespace QuateVia.connection
{
    /// <summary>
    /// Adds game-specific requests on top of inherited members it relies on: Send, SendLogs,
    /// GetLogsInternal, ServerConnectionAvailable, IsProcessing and cancelCurrent.
    /// </summary>
    public class GameServer : GraphoServerConnection.ILogServer
    {
        public const byte PENDING_SHARES = 1;
        
        /// <summary>
        /// The single shared instance behind Instance, hasInstance, ConnectionAvailable and
        /// InstanceProcessing; CreateNewInstance replaces it and ShutDown sets it back to null.
        /// </summary>
        private static GameServer connection = null;

        /// <summary>
        /// Counts getPlayerToken replies with a status other than success or none. GetPlayerToken
        /// stops sending once this passes 3 and resets it to 0 after a success. Replies with status
        /// none do not change it.
        /// </summary>
        private int playerTokenRetries;

        public delegate void ValidateCallback(GraphoStatusCode result);

        public delegate void AddPlayerGroupCallback(GraphoStatusCode result, string groupName, long groupID);

        public delegate void RemovePlayerGroupCallback(GraphoStatusCode result, PlayerGroup group);

        public delegate void UpdatePlayerGroupCallback(GraphoStatusCode result, PlayerGroup group);

        public delegate void RenamePlayerGroupCallback(GraphoStatusCode result, PlayerGroup group);

        /// <summary>
        /// oldID is the player's ID at the time of the request; newPlayerID is the ID the server
        /// returned on success and equals oldID in every other outcome.
        /// </summary>
        public delegate void RegisterPlayerCallback(GraphoStatusCode result, Player player, long oldID, long newPlayerID);

        /// <summary>
        /// statusByte is the first parameter of a successful reply, passed through without
        /// interpretation; both lists are null unless the result is success.
        /// </summary>
        public delegate void GetGroupsAndPlayersCallback(GraphoStatusCode result, byte statusByte, List<Player> players, List<ProtoPlayerGroupRights> rights);

        /// <summary>
        /// serverTimeStamps is null unless timestamps were requested, and then holds one entry per
        /// ID at the same index.
        /// </summary>
        public delegate void GetPlayersCallback(GraphoStatusCode result, List<long> playerIDs,
            List<DateTime> serverTimeStamps);

        public delegate void GetResearchCodesCallback(GraphoStatusCode result, List<string> researchCodes);

        public delegate void RenamePlayerCallback(GraphoStatusCode result, Player player);

        public delegate void GetPlayerProfilesCallback(GraphoStatusCode result, List<Player> updatedPlayers);

        /// <summary>
        /// The local values describe what this client holds or sent. The server values are filled
        /// only when the server reports its own state; otherwise they are 0 and DateTime.MinValue.
        /// </summary>
        public delegate void SetGameStateCallback(GraphoStatusCode result, Player player, int localDataVersion,
            DateTime localDataTimeStamp, long localGraphoPoints, int serverDataVersion, DateTime serverDataTimeStamp,
            long serverGraphopoints);

        public delegate void getUserSettingsCallback(GraphoStatusCode result, byte[] data);

        public delegate void setUserSettingsCallback(GraphoStatusCode result);

        /// <summary>
        /// authCode is the code the server created for the share; it is null on every failure path.
        /// </summary>
        public delegate void SharePlayersCallback(GraphoStatusCode result, string authCode);
        
        /// <summary>
        /// accepted echoes the accept flag sent with ConfirmShare on success and is false on every
        /// other outcome.
        /// </summary>
        public delegate void ConfirmShareCallback(GraphoStatusCode result, bool accepted);

        public delegate void SetPINCallback(GraphoStatusCode result);

        /// <summary>
        /// fetchedUserOwnPlayersOnly is true when the full ID query was unauthorized and the list
        /// came from the user's own groups instead.
        /// </summary>
        public delegate void getPlayerIDsResearchCallback(GraphoStatusCode result, HashSet<long> players,
            bool fetchedUserOwnPlayersOnly);

        public delegate void GetPlayerTokenCallback(GraphoStatusCode result, User user);

        public delegate void GetGameStateCallback(GraphoStatusCode result, Player player);

        public delegate void ListPendingSharesCallback(GraphoStatusCode result, List<PendingShare> shares);

        public enum GetGameStateResult
        {
            succeeded,
            connectiondown,
            otherfailure
        }

        /// <summary>
        /// Optional fields are gated on this value. With 11 returned here, every &gt;= 9, &gt;= 10
        /// and &gt;= 11 branch takes the newer layout, in both requests and replies.
        /// </summary>
        protected override int ProtocolVersion => 11;

        public GameServer() : base()
        {
        }

        public static GameServer Instance
        {
            get { return connection; }
        }

        public static bool hasInstance
        {
            get { return connection != null; }
        }
        
        public static bool ConnectionAvailable
        {
            get
            { 
                // Requires both an instance and the base connection's ServerConnectionAvailable;
                // it is false right after ShutDown because the static field is null.
                return connection != null && connection.ServerConnectionAvailable;
            }
        }

        /// <summary>
        /// Replaces the shared instance. The old one is shut down first through
        /// ShutDownAndWaitToFinish, so only one instance is handed to SetupConnection at a time.
        /// </summary>
        public static void CreateNewInstance(LaunchConfig config)
        {
            if (connection != null)
                connection.ShutDownAndWaitToFinish();

            Debug.Log("Creating game server instance to " + config.GameServerSettings.ServerURL + ", server game ID " +
                      config.gameID);
            connection = new GameServer();
            // config and serverSettings are assigned before SetupConnection receives the instance,
            // so the setup already sees the server URL and game settings.
            connection.config = config;
            connection.serverSettings = config.GameServerSettings;
            GraphoServerConnection.SetupConnection(connection);
        }

        internal AnalysisData GetPlayerAnalysisData(long playerID, bool fetchFromServer)
        {
            // Returns whatever AnalysisData.LoadFromFile yields for the ID; no request is built
            // here.
            return AnalysisData.LoadFromFile(playerID);
        }

        internal void SendPlayerAnalysisData(AnalysisData analysisData, bool sendToServer)
        {
            //  data from master accounts and read-only players shouldn't be sent to server
            if (analysisData == null || analysisData.GetPlayer().readOnly)
                return;

            if (analysisData.PlayerID < 0 || !sendToServer)
                return;
        }

        /// <summary>
        /// Sends token and code. The callback gets none when there was no answer, and otherwise the
        /// server's status unchanged.
        /// </summary>
        public void ValidatePlayerCode(User user, string code,
            ValidateCallback callback)
        {
            GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.ValidatePlayerCode);
            request.AddParameter(user.AuthToken);
            request.AddParameter(code);

            Send(user, request, delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
            {
                // This null/none check opens every response handler below. It separates "no
                // answer" from a server refusal, so callers can retry later instead of treating it
                // as a rejection.
                if (response == null || serverResult == GraphoStatusCode.none)
                {
                    Loom.QueueOnMainThread((() => { callback(GraphoStatusCode.none); }));
                    return;
                }

                // Called for any answered request, including error statuses, because reaching this
                // point means the server processed the auth token.
                AuthServer.Instance.AuthSuccess();

                Loom.QueueOnMainThread((() => { callback(serverResult); }));
            });
        }

        /// <summary>
        /// Creates a group on the server and mirrors it locally on success, so the caller does not
        /// need to refetch groups.
        /// </summary>
        public void AddPlayerGroup(string groupName, AddPlayerGroupCallback callback)
        {
            if (Game.IsDebugBuild)
                Debug.Log("Adding player group " + groupName);

            GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.CreatePlayerGroup);
            request.AddParameter(UserHandler.Instance.CurrentUser.AuthToken);
            request.AddParameter(groupName);

            Send(UserHandler.Instance.CurrentUser, request,
                delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
                {
                    if (response == null || serverResult == GraphoStatusCode.none)
                    {
                        Loom.QueueOnMainThread((() => { callback(GraphoStatusCode.none, groupName, 0); }));
                        return;
                    }

                    AuthServer.Instance.AuthSuccess();

                    if (serverResult == GraphoStatusCode.success)
                    {
                        // The only reply parameter on success is the new group ID. The group file
                        // is created and saved under that ID before the user's rights list is
                        // touched.
                        var groupID = response.GetNextParameter<long>();
                        var group = UserHandler.Instance.CurrentUser.CreatePlayerGroup(groupID, groupName);
                        group.SaveToFile();

                        // The creator is recorded locally as OWNER of the new group. The user is
                        // saved so the right survives a restart even if GetGroupsAndPlayers is not
                        // called.
                        var groupRights = new ProtoPlayerGroupRights();
                        groupRights.groupID = groupID;
                        groupRights.rightsType = (int)GroupRightsType.OWNER;
                        UserHandler.Instance.CurrentUser.playerGroupRights.Add(groupRights);
                        UserHandler.Instance.SaveToFile();

                        Loom.QueueOnMainThread((() => { callback(serverResult, groupName, groupID); }));
                    }
                    else
                    {
                        // On any non-success status no local state changes, and the callback gets
                        // group ID 0.
                        Loom.QueueOnMainThread((() => { callback(serverResult, groupName, 0); }));
                    }
                });
        }

        /// <summary>
        /// Sends token, group ID, group.count and then each ID in group.playerIDs. The server reads
        /// the count before the IDs, so count must equal the number of IDs enumerated.
        /// </summary>
        public void UpdatePlayerGroup(PlayerGroup group, UpdatePlayerGroupCallback callback)
        {
            if (Game.IsDebugBuild)
                Debug.Log("Updating player group " + group.groupName);

            GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.UpdatePlayerGroup);
            request.AddParameter(UserHandler.Instance.CurrentUser.AuthToken);
            request.AddParameter(group.groupID);
            request.AddParameter(group.count);
            foreach (var pid in group.playerIDs)
                request.AddParameter(pid);

            Send(UserHandler.Instance.CurrentUser, request,
                delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
                {
                    if (response == null || serverResult == GraphoStatusCode.none)
                    {
                        Loom.QueueOnMainThread((() => { callback(GraphoStatusCode.none, group); }));
                        return;
                    }

                    AuthServer.Instance.AuthSuccess();

                    // The group object is handed back as passed in; this method changes nothing
                    // locally whatever the outcome.
                    Loom.QueueOnMainThread((() => { callback(serverResult, group); }));
                });
        }

        /// <summary>
        /// Renames on the server first; the local name changes only once the server reports
        /// success.
        /// </summary>
        public void RenamePlayerGroup(PlayerGroup group, string newName, RenamePlayerGroupCallback callback)
        {
            if (Game.IsDebugBuild)
                Debug.Log("Renaming player group " + group.groupName);

            GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.RenamePlayerGroup);
            request.AddParameter(UserHandler.Instance.CurrentUser.AuthToken);
            request.AddParameter(group.groupID);
            request.AddParameter(newName);

            Send(UserHandler.Instance.CurrentUser, request,
                delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
                {
                    if (response == null || serverResult == GraphoStatusCode.none)
                    {
                        Loom.QueueOnMainThread((() => { callback(GraphoStatusCode.none, group); }));
                        return;
                    }

                    AuthServer.Instance.AuthSuccess();

                    if (serverResult == GraphoStatusCode.success)
                    {
                        // Name and file are updated together after success. On failure the local
                        // group keeps its old name, and the callback still receives the group.
                        group.groupName = newName;
                        group.SaveToFile();
                    }

                    Loom.QueueOnMainThread((() => { callback(serverResult, group); }));
                });
        }

        /// <summary>
        /// Deletes the group on the server and, on success, drops the user's local rights entry for
        /// it.
        /// </summary>
        public void RemovePlayerGroup(PlayerGroup group, RemovePlayerGroupCallback callback)
        {
            if (Game.IsDebugBuild)
                Debug.Log("Removing player group " + group.groupName);

            GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.DeletePlayerGroup);
            request.AddParameter(UserHandler.Instance.CurrentUser.AuthToken);
            request.AddParameter(group.groupID);

            Send(UserHandler.Instance.CurrentUser, request,
                delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
                {
                    if (response == null || serverResult == GraphoStatusCode.none)
                    {
                        Loom.QueueOnMainThread((() => { callback(GraphoStatusCode.none, group); }));
                        return;
                    }

                    AuthServer.Instance.AuthSuccess();

                    if (serverResult == GraphoStatusCode.success)
                    {
                        var rights = UserHandler.Instance.CurrentUser.playerGroupRights;

                        // Searches from the end and removes only the last entry whose groupID
                        // matches, then stops.
                        for (int i = rights.Count - 1; i >= 0; i--)
                        {
                            if (rights[i].groupID == group.groupID)
                            {
                                rights.RemoveAt(i);
                                break;
                            }
                        }

                        // Only the user's rights are saved here; the group object is handed back
                        // to the caller unchanged.
                        UserHandler.Instance.SaveToFile();
                    }

                    Loom.QueueOnMainThread((() => { callback(serverResult, group); }));
                });
        }

        public void RegisterPlayer(Player player, List<long> groupsToAddTo, RegisterPlayerCallback callback)
        {
            Debug.Log("Registering player to server");

            //  1. parameter: auth token
            //  2. parameter: player name
            //  3. parameter gender
            //  4. parameter: player id 
            //  5: parameter: excluded from analysis
            //  6: parameter: research code
            //  7: parameter: avatar settings
            //  8 parameter: first played time stamp
            //  9: parameter: created time stamp
            // 10: parameter: created time stamp (ticks)
            // 11: parameter: pass code
            // 12: parameter: number of player groups
            // x parameters: player group IDs

            GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.RegisterPlayer);
            request.AddParameter(UserHandler.Instance.CurrentUser.AuthToken);
            request.AddParameter(player.playerName);
            request.AddParameter((byte) player.gender);
            request.AddParameter(player.playerID);
            request.AddParameter(player.excludedFromAnalysis);
            request.AddParameter(player.ResearchCode);
            request.AddParameter(player.avatarSettings.Serialize());

            //  First played time stamp is always sent as 0
            request.AddParameter(0L);

            request.AddParameter(player.createdTimeStamp);

            // With ProtocolVersion 11 the creation time goes out twice: as a DateTime and as raw
            // ticks. UpdatePlayerProfiles reads the ticks form back under the same version check.
            if (ProtocolVersion >= 11)
                request.AddParameter(player.createdTimeStamp.Ticks);

            request.AddParameter(player.passCode);

            // The group count precedes the group IDs so the server knows how many longs follow; an
            // empty list sends a 0 count and no IDs.
            request.AddParameter((byte) groupsToAddTo.Count);
            for (int i = 0; i < groupsToAddTo.Count; i++)
                request.AddParameter(groupsToAddTo[i]);


            Send(UserHandler.Instance.CurrentUser, request,
                delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
                {
                    if (response == null || serverResult == GraphoStatusCode.none)
                    {
                        // With no answer, the caller gets the unchanged ID as both old and new.
                        Loom.QueueOnMainThread((() =>
                            callback(GraphoStatusCode.none, player, player.playerID, player.playerID)));
                        return;
                    }

                    AuthServer.Instance.AuthSuccess();

                    if (serverResult == GraphoStatusCode.success)
                    {
                        // The server's ID for the player is the only reply parameter read. The
                        // Player object is not renumbered here; the caller gets both IDs and
                        // decides how to migrate local data.
                        long playerid = response.GetNextParameter<long>();

                        Loom.QueueOnMainThread((() => { callback(GraphoStatusCode.success, player, player.playerID, playerid); }));
                        
                    }
                    else
                    {
                        Loom.QueueOnMainThread((() =>
                        {
                            // A server refusal also reports the unchanged ID in both positions, so
                            // newPlayerID never differs from oldID except on success.
                            callback(serverResult, player, player.playerID, player.playerID);
                        }));
                    }
                });
        }

        /// <summary>
        /// Sends token, player ID and new name; the local name and saved player change only on
        /// success.
        /// </summary>
        public void RenamePlayer(Player player, string newName, RenamePlayerCallback callback)
        {
            GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.RenamePlayer);
            request.AddParameter(UserHandler.Instance.CurrentUser.AuthToken);
            request.AddParameter(player.playerID);
            request.AddParameter(newName);

            Send(UserHandler.Instance.CurrentUser, request,
                delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
                {
                    if (response == null || serverResult == GraphoStatusCode.none)
                    {
                        Loom.QueueOnMainThread((() => { callback(GraphoStatusCode.none, player); }));
                        return;
                    }

                    AuthServer.Instance.AuthSuccess();

                    if (serverResult == GraphoStatusCode.success)
                    {
                        // The player is written through PlayerHandler.SavePlayerToDisk, so the new
                        // name is stored locally as well as on the server.
                        player.playerName = newName;
                        PlayerHandler.SavePlayerToDisk(player);
                    }

                    Loom.QueueOnMainThread((() => { callback(serverResult, player); }));
                });
        }

        /// <summary>
        /// Fetches all groups visible to the current user and rebuilds local groups, players and
        /// the user's rights list from the reply.
        /// </summary>
        public void GetGroupsAndPlayers(GetGroupsAndPlayersCallback callback)
        {
            // parameter: authtoken
            GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.GetPlayerGroups);
            request.AddParameter(UserHandler.Instance.CurrentUser.AuthToken);

            Send(UserHandler.Instance.CurrentUser, request,
                delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
                {
                    if (response == null || serverResult == GraphoStatusCode.none)
                    {
                        Loom.QueueOnMainThread((() => { callback(GraphoStatusCode.none, 0, null, null); }));
                        return;
                    }

                    AuthServer.Instance.AuthSuccess();

                    if (serverResult != GraphoStatusCode.success)
                    {
                        Loom.QueueOnMainThread((() => { callback(serverResult, 0, null, null); }));
                        return;
                    }

                    // Reply layout: a status byte, the group count, then for each group its ID,
                    // name, rights int, shared flag (protocol >= 9), player count and that many
                    // player IDs.
                    byte statusByte = response.GetNextParameter<byte>();

                    List<ProtoPlayerGroupRights> rightsList = new List<ProtoPlayerGroupRights>();
                    List<Player> allPlayers = new List<Player>();
                    
                    int groupCount = response.GetNextParameter<int>();
                    for (int i = 0; i < groupCount; i++)
                    {
                        long groupID = response.GetNextParameter<long>();
                        string groupName = response.GetNextParameter<string>();
                        int groupRightsInt = response.GetNextParameter<int>();
                        bool isGroupShared = false;
                        if (ProtocolVersion >= 9)
                            isGroupShared = response.GetNextParameter<bool>();

                        // Each group yields one rights entry for the current user; these entries
                        // become the user's complete rights list at the end.
                        ProtoPlayerGroupRights groupRight = new ProtoPlayerGroupRights();
                        groupRight.userID = UserHandler.Instance.CurrentUser.UserID;
                        groupRight.groupID = groupID;
                        groupRight.rightsType = groupRightsInt;
                        rightsList.Add(groupRight);

                        int numPlayers = response.GetNextParameter<int>();

                        // An existing local group is reused, otherwise created. In both cases name
                        // and shared flag are overwritten with the server values, so a rename made
                        // elsewhere shows up locally.
                        var group = UserHandler.Instance.CurrentUser.LoadPlayerGroup(groupID);
                        if (group == null)
                        {
                            group = UserHandler.Instance.CurrentUser.CreatePlayerGroup(groupID, groupName);
                        }

                        group.isShared = isGroupShared;
                        group.groupName = groupName;

                        var playerDict = new Dictionary<long, Player>();
                        for (int j = 0; j < numPlayers; j++)
                        {
                            long pid = response.GetNextParameter<long>();

                            // A player ID with no local data gets a fresh Player, saved and
                            // cached, so later LoadPlayer calls for that ID find it.
                            var player = PlayerHandler.LoadPlayer(pid);
                            if (player == null)
                            {
                                player = new Player(pid);
                                PlayerHandler.SavePlayerToDisk(player); 
                                PlayerHandler.CachePlayer(player);
                            }

                            playerDict[pid] = player;
                            // The Contains check keeps one Player object from being listed twice
                            // when it belongs to several groups.
                            if (!allPlayers.Contains(player))
                                allPlayers.Add(player);
                        }

                        // The dictionary is passed by ref, so GetUnregisteredPlayers may change it
                        // before SetPlayers receives it.
                        group.GetUnregisteredPlayers(ref playerDict);

                        group.SetPlayers(playerDict);

                        group.SaveToFile();
                    }

                    if (Game.IsDebugBuild)
                        Debug.Log("Loaded " + groupCount + " player groups from server");

                    // The current group is reset after every group has been rewritten, so the user
                    // does not keep pointing at a group built from data that was just replaced.
                    UserHandler.Instance.CurrentUser.ResetCurrentPlayerGroup();

                    // The rights list is replaced, not merged: a group missing from this reply
                    // loses its local rights entry.
                    UserHandler.Instance.CurrentUser.playerGroupRights = rightsList;
                    UserHandler.Instance.SaveToFile();

                    // Reached only after a success reply has been parsed completely, so the status
                    // is always success here.
                    Loom.QueueOnMainThread((() => { callback(GraphoStatusCode.success, statusByte, allPlayers, rightsList); }));
                });
        }

        /// <summary>
        /// Asks for the player IDs of a named group, optionally with per-player server timestamps,
        /// and stores them in the user's current group.
        /// </summary>
        public void GetPlayersOfGroup(string groupName, bool getTimeStamps, GetPlayersCallback callback)
        {
            if (Game.IsDebugBuild)
                Debug.Log(string.Format("Fetching players from server (user {0}, group {1})",
                    UserHandler.Instance.CurrentUser.UserID, groupName));

            GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.GetPlayers);
            request.AddParameter(UserHandler.Instance.CurrentUser.AuthToken);
            request.AddParameter(groupName);
            request.AddParameter(getTimeStamps);

            Send(UserHandler.Instance.CurrentUser, request,
                delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
                {
                    if (response == null || serverResult == GraphoStatusCode.none)
                    {
                        Loom.QueueOnMainThread((() => { callback(GraphoStatusCode.none, null, null); }));
                        return;
                    }

                    AuthServer.Instance.AuthSuccess();

                    if (serverResult != GraphoStatusCode.success)
                    {
                        Loom.QueueOnMainThread((() => { callback(serverResult, null, null); }));
                        return;
                    }

                    List<long> serverPlayerIDs = new List<long>();
                    // Stays null when timestamps were not requested, and the callback passes that
                    // null on.
                    List<DateTime> serverUpdateDates = null;
                    if (getTimeStamps)
                        serverUpdateDates = new List<DateTime>();
                    // Reads until the reply is exhausted. With timestamps each ID is followed by
                    // its DateTime, so a reply of 7, t7, 9, t9 gives IDs [7, 9] and dates [t7,
                    // t9].
                    while (response.HasMoreParameters)
                    {
                        serverPlayerIDs.Add(response.GetNextParameter<long>());
                        if (getTimeStamps)
                            serverUpdateDates.Add(response.GetNextParameter<DateTime>());
                    }

                    if (Game.IsDebugBuild)
                        Debug.Log("Loaded player IDs from server: " + serverPlayerIDs.ListToString(","));

                    // Load local players for the server ids, create local players that don't exist yet
                    var playerDict = new Dictionary<long, Player>();
                    for (int i = 0; i < serverPlayerIDs.Count; i++)
                    {
                        long playerID = serverPlayerIDs[i];

                        // Same load-or-create step as in GetGroupsAndPlayers: unknown IDs become
                        // new players saved and cached on disk.
                        var player = PlayerHandler.LoadPlayer(playerID);
                        if (player == null)
                        {
                            player = new Player(playerID);
                            PlayerHandler.SavePlayerToDisk(player);
                            PlayerHandler.CachePlayer(player);
                        }

                        playerDict[playerID] = player;
                    }

                    // The result goes into CurrentGroup; groupName was only sent in the request,
                    // so the current group must be the one that was asked for.
                    UserHandler.Instance.CurrentUser.CurrentGroup.GetUnregisteredPlayers(ref playerDict);

                    UserHandler.Instance.CurrentUser.CurrentGroup.SetPlayers(playerDict);

                    UserHandler.Instance.CurrentUser.CurrentGroup.SaveToFile();

                    Loom.QueueOnMainThread((() => { callback(serverResult, serverPlayerIDs, serverUpdateDates); }));
                });
        }
        
        /// <summary>
        /// Requests research codes for the given players. The request is the token followed by the
        /// IDs, with no count parameter.
        /// </summary>
        public void GetResearchCodes(List<long> playerIDs, GetResearchCodesCallback callback)
        {
            if (Game.IsDebugBuild)
                Debug.Log(string.Format("Fetching research codes from server"));

            GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.getPlayersResearch);
            request.AddParameter(UserHandler.Instance.CurrentUser.AuthToken);

            for (int i = 0; i < playerIDs.Count; i++)
                request.AddParameter(playerIDs[i]);

            Send(UserHandler.Instance.CurrentUser, request,
                delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
                {
                    if (response == null || serverResult == GraphoStatusCode.none)
                    {
                        Loom.QueueOnMainThread((() => { callback(GraphoStatusCode.none, null); }));
                        return;
                    }

                    AuthServer.Instance.AuthSuccess();

                    if (serverResult != GraphoStatusCode.success)
                    {
                        // On failure the server may add a reason string; it is read only if
                        // present and only logged.
                        if (response.HasMoreParameters)
                        {
                            string reason = response.GetNextParameter<string>();
                            Debug.LogError("GetResearchCodes error: " + serverResult + ", " + reason);
                        }

                        Loom.QueueOnMainThread((() => { callback(serverResult, null); }));
                        return;
                    }

                    // Capacity comes from the request size. Codes are added in reply order until
                    // no parameters remain, so the list may be shorter or longer than playerIDs.
                    List<string> researchCodes = new List<string>(playerIDs.Count);

                    while (response.HasMoreParameters)
                    {
                        researchCodes.Add(response.GetNextParameter<string>());
                    }

                    Loom.QueueOnMainThread((() => { callback(serverResult, researchCodes); }));
                });
        }

        internal void DeleteMiniLogs(User user, long playerID, List<string> logsToDelete)
        {
            Debug.LogWarning("DeleteMiniLogs Not implemented");
        }

        /// <summary>
        /// Fetches newer profile data for the given players and applies it to the local copies and
        /// disk.
        /// </summary>
        public void UpdatePlayerProfiles(List<Player> playersToUpdate, GetPlayerProfilesCallback callback)
        {
            try
            {
                // If no-one to load, return empty list
                if (playersToUpdate.Count == 0)
                {
                    // An empty list is reported as success at once, without contacting the server,
                    // and the same empty list is passed back.
                    Loom.QueueOnMainThread((() => { callback(GraphoStatusCode.success, playersToUpdate); }));
                    return;
                }

                Debug.Log("Fetching player profiles from server");

                GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.getPlayersProfile);
                request.AddParameter(UserHandler.Instance.CurrentUser.AuthToken);

                foreach (var player in playersToUpdate)
                {
                    // Each player is sent as an ID followed by the server data timestamp this
                    // client last knew for it.
                    request.AddParameter(player.playerID);

                    request.AddParameter(player.CurrentKnownServerDataTimeStamp);
                }

                Send(UserHandler.Instance.CurrentUser, request,
                    delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
                    {
                        if (response == null || serverResult == GraphoStatusCode.none)
                        {
                            // On no answer or a server error the callback gets the original list
                            // unchanged.
                            Loom.QueueOnMainThread((() => { callback(GraphoStatusCode.none, playersToUpdate); }));
                            return;
                        }

                        AuthServer.Instance.AuthSuccess();

                        if (serverResult != GraphoStatusCode.success)
                        {
                            Loom.QueueOnMainThread((() => { callback(serverResult, playersToUpdate); }));
                            return;
                        }

                        List<Player> updatedPlayers = new List<Player>();

                        // Only players the server chooses to return are parsed. Per player: ID,
                        // research code, name, gender, data timestamp, avatar and overview bytes,
                        // latest minilog time, creation time, pass code, shared flag and data
                        // version.
                        while (response.HasMoreParameters)
                        {
                            long playerID = response.GetNextParameter<long>();
                            Player player = PlayerHandler.LoadPlayer(playerID);
                            player.ResearchCode = response.GetNextParameter<string>();
                            player.playerName = response.GetNextParameter<string>();
                            player.gender = response.GetNextParameter<Gender>();
                            player.CurrentKnownServerDataTimeStamp = response.GetNextParameter<DateTime>();

                            // Must be called at this point in the sequence: the avatar and
                            // overview byte arrays lie between the data timestamp and the latest
                            // minilog time.
                            LoadAvatarAndProgressData(response, player);

                            player.LatestMinilogOnServer = response.GetNextParameter<DateTime>();

                            // Creation time is read as raw ticks under protocol 11, matching the
                            // ticks RegisterPlayer sends; with 11 the DateTime branch is not
                            // taken.
                            if (ProtocolVersion >= 11)
                                player.createdTimeStamp = new DateTime(response.GetNextParameter<long>());
                            else player.createdTimeStamp = response.GetNextParameter<DateTime>();

                            // Local clock time of this load, not a value from the reply.
                            player.ProfileLoadedFromServerTimeStamp = DateTime.UtcNow;

                            player.passCode = response.GetNextParameter<string>();

                            player.isShared = response.GetNextParameter<bool>();

                            // The data version is the last field per player at protocol >= 10;
                            // reading it keeps the next player's ID aligned.
                            if (ProtocolVersion >= 10)
                                player.CurrentKnownServerDataVersion = response.GetNextParameter<int>();

                            PlayerHandler.SavePlayerToDisk(player);
                            updatedPlayers.Add(player);
                        }

                        // PlayerDataSaver is saved once after all players instead of once per
                        // player.
                        PlayerDataSaver.Instance.SaveToDisk();

                        Loom.QueueOnMainThread((() => { callback(GraphoStatusCode.success, updatedPlayers); }));
                    });
            }
            catch (Exception e)
            {
                // Covers exceptions thrown while building or sending the request; they are logged
                // and reported as none with the original list.
                Debug.LogException(e);
                Loom.QueueOnMainThread((() => { callback(GraphoStatusCode.none, playersToUpdate); }));
            }
        }

        /// <summary>
        /// Reads the avatar and progress overview byte arrays from the reply. Shared by
        /// UpdatePlayerProfiles and GetGameState, which both carry these two fields in this order.
        /// </summary>
        static void LoadAvatarAndProgressData(GraphoResponsePacket response, Player player)
        {
            // Both arrays are always read, even when empty, so the reply cursor stays in place for
            // the fields after them.
            byte[] avatarData = response.GetNextParameter<byte[]>(); // avatar data
            if (avatarData != null && avatarData.Length > 0)
            {
                // Avatar settings are created from the player's ID and gender only when none exist
                // yet, so Deserialize has a target.
                if (player.avatarSettings == null)
                    player.avatarSettings = new PlayerAvatarSettings(player.playerID, player.gender);
                player.avatarSettings.Deserialize(avatarData);
                // The player's own ID overrides any ID carried in the received avatar data, since
                // the avatar may come from another player.
                if (player.avatarSettings.PlayerID != player.playerID)
                    player.avatarSettings.PlayerID = player.playerID;
                player.avatarSettings.SaveToDisk(player.avatarSettings.Serialize());
            }

            byte[] progressOverviewData = response.GetNextParameter<byte[]>(); // progress overview data
            if (progressOverviewData != null && progressOverviewData.Length > 0)
            {
                // The local overview is loaded first when missing, so the server bytes are
                // deserialized into an existing object.
                if (player.progressOverview == null)
                    player.LoadLocalProgressOverview(false);
                player.progressOverview.Deserialize(progressOverviewData);
                // Alerts are reloaded after the overview changes and before it is saved.
                player.LoadAlerts();
                player.progressOverview.SaveToDisk(player.playerID);
            }
        }

        /// <summary>
        /// Uploads every minilog file of the player not yet synched, using the inherited SendLogs.
        /// </summary>
        public void SendMinilogs(Player player, GraphoServerConnection.SendLogsCallback callback)
        {
            Debug.Log("SendMinilogs " + player.playerID);

            // Get all minilogs what have not been sent to server
            HashSet<FileInfo> unsentLogs = new HashSet<FileInfo>();
            // The HashSet is filled by the MiniLogs helper; an empty set is still passed to
            // SendLogs.
            player.MiniLogs.GetUnsynchedMiniLogFiles(unsentLogs);

            // Starts asynchronous process which will  finish on a non Unity thread. Callback sent to SendLogs() 
            // will be queued on the Unity main thread when done.
            SendLogs(GraphoServerCommands.AddMiniLogs, unsentLogs, callback, player, "minilogs",
                "minilogs_synched", true, UserHandler.Instance.CurrentUser, null, 27000);
        }

        public override void GetLogs(Player player, string cursor, GraphoServerConnection.ILogServer.GetLogsCallback callback, BoolDelegate minilogDownloadUpdate = null)
        {
            // Skips the download when the newest downloaded log is not older than the newest on
            // the server. This applies only when the server time is set (Ticks > 0); a default
            // DateTime still queries the server.
            if (player.LatestDownloadedMinilog >= player.LatestMinilogOnServer )
            {
                // Example: LatestMinilogOnServer at its default has 0 ticks, so even a downloaded
                // time equal to it proceeds to GetLogsInternal.
                if(player.LatestMinilogOnServer.Ticks > 0 )
                {
                    Loom.QueueOnMainThread((() => { callback(GraphoStatusCode.success_nologstoget, player, null); }));
                    return;
                }
            }

            int maxFilesPerRequest = 100; // = max players times 10 minilogs + some buffer

            // Downloaded logs are written to the player's minilogs_synched folder, the same folder
            // name SendMinilogs uses as its synched target.
            DirectoryInfo targetDir = DataStorage.Instance.GetPlayerGameDir(player.playerID, "minilogs_synched");

            // newLogs is filled by GetLogsInternal. The wrapper callback passes it to
            // player.MiniLogs.NewLogsLoaded before calling the caller's callback directly, without
            // queuing it through Loom here.
            List<FileInfo> newLogs = new List<FileInfo>();

            // Starts asynchronous process which will  finish on a non Unity thread. Callback sent to GetLogsInternal() 
            // will be called when done.
            GetLogsInternal(player,
                newLogs,
                cursor,
                delegate(GraphoStatusCode result, Player player2, string cursor2)
                {
                    // add new logs to the minilogs list
                    player.MiniLogs.NewLogsLoaded( newLogs);

                    // then call the callback
                    callback(result, player2, cursor2);
                },
                minilogDownloadUpdate,
                maxFilesPerRequest,
                GraphoServerCommands.GetMiniLogs,
                true,
                targetDir,
                null,
                0,
                500);
        }

        /// <summary>
        /// Uploads the player's progress, analysis, avatar and overview, and reconciles points and
        /// timestamps with the server's answer.
        /// </summary>
        public void SetGameState(Player player, SetGameStateCallback callback, bool forceUpdate = false)
        {
            // Read-only players never upload. The result is success_nonewinfo with version 4 and
            // zeroed server fields.
            if (player.readOnly)
            {
                Loom.QueueOnMainThread((() =>
                {
                    callback(GraphoStatusCode.success_nonewinfo, player, 4,
                        player.LoadedServerDataTimeStamp, player.LocalGraphoPoints,
                        0, DateTime.MinValue, 0);
                }));
                return;
            }

            // Example: local 120, server 120 returns here without a request; local 130 continues.
            // forceUpdate skips this check and is also sent to the server as the last parameter.
            if (!forceUpdate && player.LocalGraphoPoints <= player.ServerGraphoPoints)
            {
                // No new information since data was last saved to the server
                Loom.QueueOnMainThread((() =>
                {
                    callback(GraphoStatusCode.success_nonewinfo, player, 4,
                        player.LoadedServerDataTimeStamp,
                        player.LocalGraphoPoints, 0, DateTime.MinValue, 0);
                }));
                return;
            }

            // All four parts go into the request, so any missing or empty one stops the upload. It
            // is reported as success_nonewinfo, not as an error.
            if (player.avatarSettings == null || player.analysisData == null ||
                player.progress == null || player.progress.isEmpty())
            {
                Debug.Log("Required data not loaded, not possible to send data to server " + player.playerID);
                Loom.QueueOnMainThread((() =>
                {
                    callback(GraphoStatusCode.success_nonewinfo, player, 4,
                        player.LoadedServerDataTimeStamp,
                        player.LocalGraphoPoints, 0, DateTime.MinValue, 0);
                }));

                return;
            }

            Debug.Log("Set game state of player " + player.playerID);

            //  type
            //  0 = None, Invalid Operation
            //  1 = Avatar only
            //  2 = Avatar + Progress
            //  3 = Avatar + Analysis
            //  4 = Avatar + Progress + Analysis
            GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.SetGameState);
            request.AddParameter(UserHandler.Instance.CurrentUser.AuthToken);
            request.AddParameter(player.playerID);
            request.AddParameter(4);
            // The server timestamp of the data this client last loaded; the replies below show the
            // server can decline the save based on its own copy.
            request.AddParameter(player.LoadedServerDataTimeStamp);
            // Progress and analysis are GZip-compressed; avatar and overview bytes go out
            // uncompressed.
            request.AddParameter(GZipTool.CompressGZip(player.progress.Serialize()));
            request.AddParameter(GZipTool.CompressGZip(player.analysisData.Serialize()));
            //  7. param: Player's updated grapho points
            //  8. param: avatar as byte
            // + 9. param: progress overview as byte
            // + 10. Boolean for forcing update
            request.AddParameter(player.LocalGraphoPoints);

            request.AddParameter(player.avatarSettings.Serialize());
            // A missing overview is sent as a null byte array, so the force flag still arrives as
            // the tenth parameter.
            if (player.progressOverview != null)
                request.AddParameter(player.progressOverview.Serialize());
            else
                request.AddParameter((byte[]) null);

            request.AddParameter(forceUpdate);

            Send(UserHandler.Instance.CurrentUser, request,
                delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
                {
                    if (response == null || serverResult == GraphoStatusCode.none)
                    {
                        Loom.QueueOnMainThread((() =>
                        {
                            callback(GraphoStatusCode.none, player, 4,
                                player.LoadedServerDataTimeStamp,
                                player.LocalGraphoPoints, 0, DateTime.MinValue, 0);
                        }));

                        return;
                    }

                    AuthServer.Instance.AuthSuccess();

                    // Server data is newer: version, modified time and points are read in that
                    // order and recorded as the known server state. LoadedServerDataTimeStamp
                    // stays as it was, so GetGameState will see the two timestamps differ and
                    // fetch.
                    if (serverResult == GraphoStatusCode.success_saveddataisnewer)
                    {
                        player.CurrentKnownServerDataVersion = response.GetNextParameter<int>();
                        DateTime serverModifiedTime = response.GetNextParameter<DateTime>();
                        long serverGraphoPoints = response.GetNextParameter<long>();

                        player.CurrentKnownServerDataTimeStamp = serverModifiedTime;

                        // Server replied but local game state is older than server game state, return
                        Loom.QueueOnMainThread((() =>
                        {
                            callback(serverResult, player, 4,
                                player.LoadedServerDataTimeStamp, player.LocalGraphoPoints,
                                player.CurrentKnownServerDataVersion, serverModifiedTime, serverGraphoPoints);
                        }));
                        return;
                    }

                    // Same reply layout and handling as the newer-data case, passed to the caller
                    // under its own status.
                    if (serverResult == GraphoStatusCode.success_savedatanotupdatedinserver)
                    {
                        player.CurrentKnownServerDataVersion = response.GetNextParameter<int>();
                        DateTime serverModifiedTime = response.GetNextParameter<DateTime>();
                        long serverGraphoPoints = response.GetNextParameter<long>();

                        player.CurrentKnownServerDataTimeStamp = serverModifiedTime;

                        // Server replied but local game state is older than server game state, return
                        Loom.QueueOnMainThread((() =>
                        {
                            callback(serverResult, player, 4,
                                player.LoadedServerDataTimeStamp, player.LocalGraphoPoints,
                                player.CurrentKnownServerDataVersion, serverModifiedTime, serverGraphoPoints);
                        }));
                        return;
                    }

                    // Losing write rights turns the player read-only, so later calls return at the
                    // first check without a request. The caller is told success with server
                    // version 4.
                    if (serverResult == GraphoStatusCode.unauthorized)
                    {
                        player.readOnly = true; // Make player readonly
                        Loom.QueueOnMainThread((() =>
                        {
                            callback(GraphoStatusCode.success, player,
                                4, player.LoadedServerDataTimeStamp, player.LocalGraphoPoints,
                                4, DateTime.MinValue, 0);
                        }));
                        return;
                    }

                    // Any other non-success status reports the local values with empty server
                    // fields and changes nothing locally.
                    if (serverResult != GraphoStatusCode.success )
                    {
                        Loom.QueueOnMainThread((() =>
                        {
                            callback(serverResult, player, 4,
                                player.LoadedServerDataTimeStamp, player.LocalGraphoPoints,
                                0, DateTime.MinValue, 0);
                        }));
                        return;
                    }

                    // Server points now equal local points, so the early return above holds until
                    // new points are earned.
                    player.ServerGraphoPoints = player.LocalGraphoPoints;

                    // The success reply carries only the new server timestamp. Storing it as both
                    // loaded and known makes the next GetGameState return without a request.
                    DateTime newServerTimeStamp = response.GetNextParameter<DateTime>();
                    player.LoadedServerDataTimeStamp = newServerTimeStamp;
                    player.CurrentKnownServerDataTimeStamp = newServerTimeStamp;

                    PlayerHandler.SavePlayerToDisk(player);

                    Loom.QueueOnMainThread((() =>
                    {
                        callback(GraphoStatusCode.success, player, 4,
                            player.LoadedServerDataTimeStamp, player.LocalGraphoPoints,
                            4, newServerTimeStamp, player.ServerGraphoPoints);
                    }));
                });
        }

        /// <summary>
        /// Loads the player's state from the server when the known server timestamp differs from
        /// the one last loaded, and adopts it when the server side wins.
        /// </summary>
        public void GetGameState(Player player, GetGameStateCallback callback)
        {
            // Progress and analysis are loaded from disk first, so server data below can be
            // deserialized into them.
            if (player.progress == null)
                player.LoadLocalPlayerProgress();

            if (player.analysisData == null)
                player.LoadLocalAnalysisData();

            // No need to query server if player's data haven't changed since last query
            // Note: Data may have changed in the server even though all above time stamps still match above if other PINs (or groups) using the same actual player 
            if(         player.LoadedServerDataTimeStamp == 
                        player.CurrentKnownServerDataTimeStamp )
            {
                Loom.QueueOnMainThread((() => { callback(GraphoStatusCode.success, player); }));
                return;
            }
            // Reached only when the two timestamps differ; the request is the token and the player
            // ID.
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.GetGameState);
            packet.AddParameter(UserHandler.Instance.CurrentUser.AuthToken);
            packet.AddParameter(player.playerID);

            Send(UserHandler.Instance.CurrentUser, packet,
                delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
                {
                    if (response == null || serverResult == GraphoStatusCode.none)
                    {
                        Loom.QueueOnMainThread((() => { callback(GraphoStatusCode.none, player); }));
                        return;
                    }

                    AuthServer.Instance.AuthSuccess();

                    if (serverResult != GraphoStatusCode.success)
                    {
                        // Server errors are passed through and local data stays as it was.
                        Loom.QueueOnMainThread((() => { callback(serverResult, player); }));

                        return;
                    }

                    /*[model2020-08-07]    Updated game state reply structure
                    Reply with following parameters:
                    // 1. parameter:  player's state data version
                    // 2. parameter:  player's modified time stamp
                    // 3. parameter:  player's player's points according to server
                    // 4. parameter:  player's progress data variable
                    // 5. parameter:  player's analysis data variable
                    // 6. parameter:  player's data in avatar format (avatar given by player to another player)
                    // 7. parameter:  player's progress data in progress overview format
                    */

                    if (response.HasMoreParameters)
                    {
                        player.CurrentKnownServerDataVersion = response.GetNextParameter<int>();

                        // A data version above 4 is not parsed: the rest of the reply is left
                        // unread, local data is kept, and the caller gets
                        // success_saveddataisnewer.
                        if (player.CurrentKnownServerDataVersion > 4)
                        {
                            // Don't know how to read the new information
                            Loom.QueueOnMainThread((() =>
                            {
                                callback(GraphoStatusCode.success_saveddataisnewer, player);
                            }));
                            return;
                        }

                        DateTime stateDataServerTimeStamp = response.GetNextParameter<DateTime>();
                        long serverGraphoPoints = response.GetNextParameter<long>();

                        // Server points are recorded whichever side wins, so SetGameState's points
                        // comparison uses the latest server figure.
                        if (serverGraphoPoints != player.ServerGraphoPoints)
                            player.ServerGraphoPoints = serverGraphoPoints;

                        // Example: server 150, local 140 takes the server data. Server 140, local
                        // 140 takes it only if the server timestamp is not older than the loaded
                        // one. Server 130, local 140 keeps local.
                        if (serverGraphoPoints > player.LocalGraphoPoints ||
                            ((stateDataServerTimeStamp >= player.LoadedServerDataTimeStamp) &&
                             serverGraphoPoints == player.LocalGraphoPoints))
                        {
                            if (Game.IsDebugBuild)
                                Debug.Log("Player " + player.playerID + " data updated from server.");

                            // Server has newer data
                            byte[] progressData = response.GetNextParameter<byte[]>();
                            if (progressData != null)
                            {
                                // Progress arrives GZip-compressed, the counterpart of what
                                // SetGameState sends. A null array leaves local progress as it
                                // was.
                                player.progress.Deserialize(GZipTool.UncompressBytesGZip(progressData));
                                // The local player's ID overrides the ID inside the received data.
                                if (player.progress.PlayerID != player.playerID)
                                    player.progress.PlayerID = player.playerID;
                                player.LoadAvatarColors(); // this needs to be done after the progress has been changed
                                player.progress.SaveToDisk(player.progress.Serialize());
                            }

                            byte[] analysisData = response.GetNextParameter<byte[]>();
                            if (analysisData != null)
                            {
                                // Analysis data gets the same decompress, ID-correct and save
                                // steps as progress.
                                player.analysisData.Deserialize(GZipTool.UncompressBytesGZip(analysisData));
                                if (player.analysisData.PlayerID != player.playerID)
                                    player.analysisData.PlayerID = player.playerID;
                                player.analysisData.SaveToDisk(player.analysisData.Serialize());
                            }

                            // Avatar and overview follow progress and analysis in the reply and
                            // are read by the shared helper.
                            LoadAvatarAndProgressData(response, player);

                            // Adopting the server timestamp as both loaded and known, and its
                            // points as local, makes the next GetGameState return early and
                            // SetGameState see no new points.
                            player.LoadedServerDataTimeStamp = stateDataServerTimeStamp;
                            player.CurrentKnownServerDataTimeStamp = stateDataServerTimeStamp;
                            player.LocalGraphoPoints = serverGraphoPoints;
                            
                            PlayerHandler.SavePlayerToDisk(player);
                            
                            PlayerDataSaver.Instance.SaveToDisk();
                        }
                        else if (Game.IsDebugBuild)
                        {
                            // Local data is kept and the timestamps are left unchanged, so the
                            // next GetGameState asks the server again.
                            Debug.Log("Player " + player.playerID + " has newer local data than server data.");
                        }
                    }
                    else
                    {
                        if (Game.IsDebugBuild)
                            Debug.Log("Player " + player.playerID + " has no state on server.");
                        // With no server state, loaded is set to known, so later calls return
                        // early until the known timestamp changes.
                        player.LoadedServerDataTimeStamp = player.CurrentKnownServerDataTimeStamp;
                    }

                    // Success is reported whether server data was applied, local data was kept or
                    // the server had nothing.
                    Loom.QueueOnMainThread((() =>
                    {
                        callback(GraphoStatusCode.success, player);
                    })); 
                });
        }

        /// <summary>
        /// Requests a token covering every positive player ID in the user's groups. Unlike most
        /// methods here, it invokes the callback directly instead of queuing it through Loom.
        /// </summary>
        public void GetPlayerToken(User user, GetPlayerTokenCallback callback)
        {
            // Example: after four failed replies in a row the counter is 4, so the next call fails
            // at once without sending anything.
            if (playerTokenRetries > 3)
            {
                callback(GraphoStatusCode.failure, user);
                return;
            }

            // No request is built when the base connection reports no server; the result is none
            // and the retry counter is unchanged.
            if (!ServerConnectionAvailable)
            {
                callback(GraphoStatusCode.none, user);
                return;
            }

            if (Game.IsDebugBuild)
                Debug.Log("Get player token");

            GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.getPlayerToken);
            request.AddParameter(user.AuthToken);

            // Requesting all accessible player IDs;
            HashSet<long> playerIDs = new HashSet<long>();
            // Null groups are skipped and IDs of 0 or below are left out; the HashSet keeps an ID
            // shared by several groups only once.
            var groups = user.GetAllPlayerGroups();
            for (int i = 0; i < groups.Count; i++)
            {
                var group = groups[i];
                if (group != null)
                {
                    foreach (var pid in group.playerIDs)
                    {
                        if (pid > 0 && !playerIDs.Contains(pid))
                            playerIDs.Add(pid);
                    }
                }
            }

            // With no IDs to ask for, the groups and their IDs are logged and failure is returned
            // without touching the retry counter.
            if(playerIDs.Count == 0 )
            {
                Debug.LogError("GetPlayerToken: Not requesting any players IDs!");
                Debug.Log("Group count: "+ groups.Count);
                for (int i = 0; i < groups.Count; i++)
                {
                    var group = groups[i];
                    if (group != null)
                    {
                        Debug.Log("group: " + group.groupName);
                        foreach (var pid in group.playerIDs)
                        {
                            Debug.Log("player id: "+pid);
                        }
                    }
                }
                callback(GraphoStatusCode.failure, user);
                return;
            }

            foreach (var pid in playerIDs)
                request.AddParameter(pid);

            Send(user, request, delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
            {
                if (response == null || serverResult == GraphoStatusCode.none)
                {
                    callback(GraphoStatusCode.none, user);
                    return;
                }

                // Only server refusals count toward the retry limit; a missing answer is reported
                // as none without counting.
                if (serverResult != GraphoStatusCode.success)
                {
                    playerTokenRetries++;
                    callback(serverResult, user);
                    return;
                }

                // Construct player tokens
                string token = response.GetNextParameter<string>();
                List<long> playerIDS = new List<long>();
                while (response.HasMoreParameters)
                {
                    playerIDS.Add(response.GetNextParameter<long>());
                }

                // The token replaces any earlier one on the user, and the retry counter goes back
                // to 0.
                user.playerToken = new User.PlayerToken(token, playerIDS.ToArray());
                Debug.Log("Player token fetched");
                playerTokenRetries = 0;
                callback(GraphoStatusCode.success, user);

            }, 100, 0, true);
        }

        // This method can get all the player ids in the server. It will send queries, asking for few ids at time, copying them at the local player file, until the server will return no new players. 
        public void getPlayerIDsResearch(getPlayerIDsResearchCallback callback, FileInfo playerIDDataFile = null)
        {
            // With no file given, a default file under a fixed temp directory named after the game
            // ID is used.
            if (playerIDDataFile == null)
                playerIDDataFile = new FileInfo("C:/temp/playerids_" + LaunchConfig.Instance.gameID + ".txt");

            string cursor = null;
            HashSet<long> knownIDs = new HashSet<long>();

            // check if we already have some ids saved
            if (playerIDDataFile.Exists)
            {
                try
                {
                    // File format: the first line is the cursor for the next query, then one
                    // player ID per line, as WritePlayerKnownIDsFile writes it.
                    using (StreamReader sr = new StreamReader(playerIDDataFile.OpenRead(), Encoding.UTF8))
                    {
                        // first line is the next cursor in query
                        cursor = sr.ReadLine();

                        // Load the already saved file ids, if there are any
                        while (!sr.EndOfStream)
                        {
                            string line = sr.ReadLine();
                            // Lines that do not parse as a long are skipped.
                            if (long.TryParse(line, out long pid))
                            {
                                knownIDs.Add(pid);
                            }
                        }
                    }

                    Debug.Log("Read " + knownIDs.Count + " known IDs");
                }
                catch (FileNotFoundException)
                {
                    // if the file has not yet been made, we can just continue
                }
                catch (Exception e)
                {
                    // Any other read error drops the cursor, so paging starts from the beginning;
                    // IDs read before the error stay in knownIDs.
                    cursor = null;
                    Debug.LogException(e);
                }
            }

            // The cursor and IDs from the file, or null and an empty set, seed the first page
            // request.
            getPlayerIDsResearch2(cursor, knownIDs, playerIDDataFile, callback);
        }

        /// <summary>
        /// Requests one page of player IDs after the cursor and calls itself for the next page
        /// until a page comes back empty. knownIDs is shared across all pages.
        /// </summary>
        void getPlayerIDsResearch2(string cursor,
            HashSet<long> knownIDs,
            FileInfo playerIDDataFile,
            getPlayerIDsResearchCallback callback)
        {
            int count = 0;

            GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.GetPlayerIDssForLogQueries);
            request.AddParameter(UserHandler.Instance.CurrentUser.AuthToken);
            request.AddParameter(cursor);

            Send(UserHandler.Instance.CurrentUser, request,
                delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
                {
                    if (serverResult == GraphoStatusCode.success)
                    {
                        // Reply layout: ID count, that many IDs, then the cursor for the following
                        // page.
                        count = response.GetNextParameter<int>();

                        // Add the received ids to the known ids
                        for (int i = 0; i < count; i++)
                        {
                            long playerID = response.GetNextParameter<long>();

                            knownIDs.Add(playerID);
                        }

                        cursor = response.GetNextParameter<string>();

                        // A pending cancel is consumed here. Setting count to 0 takes the same
                        // path as the last page, so the file is still written, and the status
                        // becomes userwascanceled.
                        if (cancelCurrent)
                        {
                            cancelCurrent = false;
                            Debug.Log("Canceled getPlayerIDsResearch2");
                            count = 0;
                            serverResult = GraphoStatusCode.userwascanceled;
                        }

                        // query for more ids, if this query did not yet get all
                        if (count > 0)
                        {
                            Debug.Log("Got " + count + " IDs");

                            // Example: pages of 50, 50 and 0 IDs make three requests, and the file
                            // is written once, after the empty page, with the cursor from that
                            // reply.
                            getPlayerIDsResearch2(cursor, knownIDs, playerIDDataFile, callback);
                        }
                        else
                        {
                            // writing known ids, so we can stop and resume this process, when we need to
                            WritePlayerKnownIDsFile(cursor, knownIDs, playerIDDataFile);

                            Loom.QueueOnMainThread((() => { callback(serverResult, knownIDs, false); }));
                        }
                    }
                    else if (serverResult == GraphoStatusCode.unauthorized)
                    {
                        Debug.Log("Trying to fetch own players..");
                        // Without rights to query all IDs, the fallback collects the IDs of the
                        // user's own groups and keeps the cursor it had.
                        ProcessUserOwnedPlayerIDs(knownIDs, cursor, playerIDDataFile,
                            UserHandler.Instance.CurrentUser, callback);
                    }
                    else
                    {
                        Debug.LogError("Could not fetch player ids: " + serverResult);
                        // On other errors the file is not written; IDs gathered since the last
                        // write exist only in the set passed to the callback.
                        Loom.QueueOnMainThread((() => { callback(serverResult, knownIDs, false); }));
                    }
                });
        }

        /// <summary>
        /// Writes the cursor line and then every known ID, in the format getPlayerIDsResearch
        /// reads. A null file writes nothing.
        /// </summary>
        private static void WritePlayerKnownIDsFile(string cursor, HashSet<long> knownIDs, FileInfo playerIDDataFile)
        {
            if (playerIDDataFile != null)
            {
                if (!playerIDDataFile.Directory.Exists)
                    playerIDDataFile.Directory.Create();

                // FileMode.Create truncates an existing file, so the file always holds the
                // complete current set and not an append.
                using (StreamWriter sw = new StreamWriter(playerIDDataFile.Open(FileMode.Create, FileAccess.Write), Encoding.UTF8))
                {
                    sw.WriteLine(cursor);
                    foreach (var pid in knownIDs)
                        sw.WriteLine(pid);
                }

                // Refresh updates the cached FileInfo state, so Exists reflects the file just
                // written.
                playerIDDataFile.Refresh();
                Debug.Log("playerIDDataFile written to " + playerIDDataFile.FullName);
            }
        }

        /// <summary>
        /// Fallback when the full ID query is unauthorized. It takes IDs from the user's own groups
        /// and makes sure a player token exists, always reporting fetchedUserOwnPlayersOnly as
        /// true.
        /// </summary>
        void ProcessUserOwnedPlayerIDs(HashSet<long> knownIDs,
            string cursor,
            FileInfo playerIDDataFile,
            User user,
            getPlayerIDsResearchCallback callback)
        {
            // GetGroupsAndPlayers also rewrites local groups, players and the user's rights list
            // as a side effect.
            GetGroupsAndPlayers(
                delegate(GraphoStatusCode result, byte statusByte, List<Player> players, List<ProtoPlayerGroupRights> rights)
                {
                    if(result != GraphoStatusCode.success)
                    {
                        Debug.LogError("Failed to fetch players: "+result);
                        Loom.QueueOnMainThread((() => { callback(result, knownIDs, true); }));
                        return;
                    }

                    foreach(var player in players)
                    {
                        knownIDs.Add(player.playerID);
                        Debug.Log(" - got player ID "+player.playerID+" / "+player.playerName);
                    }

                    // The cursor is written unchanged, so a later full query resumes where the
                    // unauthorized attempt stopped.
                    WritePlayerKnownIDsFile(cursor, knownIDs, playerIDDataFile);

                    // A token is requested only when missing or without player IDs. Its failure is
                    // passed on, but the IDs collected above are still returned.
                    if ( user.playerToken == null || !user.playerToken.HasPlayerIDs)
                    {
                        Debug.Log("Need to fetch player token..");
                        GetPlayerToken(user, delegate(GraphoStatusCode serverResult, User theUser)
                        {
                            if (serverResult != GraphoStatusCode.success)
                            {
                                Debug.LogError("Could not get user token, cannot get the logs: " + serverResult );
                                Loom.QueueOnMainThread((() => { callback(serverResult, knownIDs, true); }));
                                return;
                            }

                            Debug.Log("Player token fetched.");

                            Loom.QueueOnMainThread((() =>
                            {
                                callback(GraphoStatusCode.success, knownIDs, true);
                            }));

                        });

                    }
                    else
                    {
                        Loom.QueueOnMainThread((() => { callback(GraphoStatusCode.success, knownIDs, true); }));
                    }
                });
        }

        /// <summary>
        /// Fetches the user's settings as a single opaque byte array; null is passed on every
        /// failure.
        /// </summary>
        public void getUserSettings(User user, getUserSettingsCallback callback)
        {
            GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.GetUserSettings);
            request.AddParameter(user.AuthToken);
            Send(user, request,
                delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
                {
                    if (response == null || serverResult == GraphoStatusCode.none)
                    {
                        Loom.QueueOnMainThread((() => { callback(GraphoStatusCode.none, null); }));
                        return;
                    }

                    if (serverResult == GraphoStatusCode.success)
                    {
                        byte[] data = response.GetNextParameter<byte[]>();

                        Loom.QueueOnMainThread((() => { callback(GraphoStatusCode.success, data); }));
                    }
                    else
                    {
                        Debug.LogWarning("Could not fetch user settings: " + serverResult);
                        Loom.QueueOnMainThread((() => { callback(serverResult, null); }));
                    }
                });
        }

        /// <summary>
        /// Uploads the settings bytes. Unlike getUserSettings, every result goes to the callback
        /// directly, not through Loom.
        /// </summary>
        public void setUserSettings(User user, byte[] data, setUserSettingsCallback callback)
        {
            GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.SetUserSettings);
            request.AddParameter(user.AuthToken);
            request.AddParameter(data);
            Send(user, request,
                delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
                {
                    if (response == null || serverResult == GraphoStatusCode.none)
                    {
                        callback(GraphoStatusCode.none);
                        return;
                    }

                    if (serverResult == GraphoStatusCode.success)
                    {
                        callback(GraphoStatusCode.success);
                    }
                    else if (serverResult == GraphoStatusCode.toomuchdata)
                    {
                        // toomuchdata is logged with the byte length sent, then passed to the
                        // caller like other failures.
                        Debug.LogError("Too much user settings data! " + data.Length);
                        callback(serverResult);
                    }
                    else
                    {
                        Debug.LogWarning("Could not send user settings: " + serverResult);
                        callback(serverResult);
                    }
                });
        }

        /// <summary>
        /// Shares groups with given rights. groupIDs and rightsTypes are read by the same index, so
        /// rightsTypes needs at least as many entries as groupIDs.
        /// </summary>
        public void SharePlayerGroup(User user, string sharerName, List<long> groupIDs, List<GroupRightsType> rightsTypes, string targetEmail, SharePlayersCallback callback)
        {
            GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.SharePlayerGroup);
            request.AddParameter(user.AuthToken);
            request.AddParameter(sharerName);
            // A null target email is sent as an empty string, so the locale and counts keep their
            // positions.
            if (targetEmail == null)
                request.AddParameter(string.Empty);
            else request.AddParameter(targetEmail);
            request.AddParameter(LaunchConfig.Instance.Locale.ToString());
            // The count is sent as an int, then an ID and rights value for each group.
            request.AddParameter(groupIDs.Count);
            for (int i = 0; i < groupIDs.Count; i++)
            {
                request.AddParameter(groupIDs[i]);
                request.AddParameter((int)rightsTypes[i]);
            }

            Send(user, request,
                delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
                {
                    if (response == null || serverResult == GraphoStatusCode.none)
                    {
                        Loom.QueueOnMainThread((() => { callback(GraphoStatusCode.none, null); }));
                        return;
                    }

                    if (serverResult == GraphoStatusCode.success)
                    {
                        // A successful reply carries only the share's auth code.
                        string authCode = response.GetNextParameter<string>();

                        Loom.QueueOnMainThread((() => { callback(GraphoStatusCode.success, authCode); }));
                    }
                    else if (serverResult == GraphoStatusCode.unauthorized)
                    {
                        Debug.LogError("No rights to group!");
                        Loom.QueueOnMainThread((() => { callback(serverResult, null); }));
                    }
                    else if (serverResult == GraphoStatusCode.invalidformat)
                    {
                        Debug.LogError("Invalid email address!");
                        Loom.QueueOnMainThread((() => { callback(serverResult, null); }));
                    }
                    else
                    {
                        Debug.LogWarning("Could not share player group: " + serverResult);
                        Loom.QueueOnMainThread((() => { callback(serverResult, null); }));
                    }
                });
        }

        /// <summary>
        /// Shares individual players: token, sharer name, email or empty string, locale, player
        /// count as an int, then the IDs.
        /// </summary>
        public void SharePlayers(User user, string sharerName, List<long> playerIDs, string targetEmail, SharePlayersCallback callback)
        {
            GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.SharePlayers);
            request.AddParameter(user.AuthToken);
            request.AddParameter(sharerName);
            if (targetEmail == null)
                request.AddParameter(string.Empty);
            else request.AddParameter(targetEmail);
            request.AddParameter(LaunchConfig.Instance.Locale.ToString());
            request.AddParameter(playerIDs.Count);
            foreach (var pid in playerIDs)
                request.AddParameter(pid);

            Send(user, request,
                delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
                {
                    if (response == null || serverResult == GraphoStatusCode.none)
                    {
                        Loom.QueueOnMainThread((() => { callback(GraphoStatusCode.none, null); }));
                        return;
                    }

                    if (serverResult == GraphoStatusCode.success)
                    {
                        string authCode = response.GetNextParameter<string>();

                        Loom.QueueOnMainThread((() => { callback(GraphoStatusCode.success, authCode); }));
                    }
                    else if (serverResult == GraphoStatusCode.unauthorized)
                    {
                        Debug.LogError("No rights to player");
                        Loom.QueueOnMainThread((() => { callback(serverResult, null); }));
                    }
                    else if (serverResult == GraphoStatusCode.invalidformat)
                    {
                        Debug.LogError("Invalid email address!");
                        Loom.QueueOnMainThread((() => { callback(serverResult, null); }));
                    }
                    else
                    {
                        // Other failures may carry an error message, read only if present and only
                        // logged.
                        string errorMsg = null;
                        if (response.HasMoreParameters)
                            errorMsg = response.GetNextParameter<string>();
                        
                        Debug.LogWarning("Could not share players: " + serverResult + ", " + errorMsg);
                        Loom.QueueOnMainThread((() => { callback(serverResult, null); }));
                    }
                });
        }

        /// <summary>
        /// Lists pending shares for one auth code. Each share is sharer name, target email, auth
        /// code and a type byte: 1 is followed by group names, 2 by player names.
        /// </summary>
        public void ListPendingShares(User user, string authCode, ListPendingSharesCallback callback)
        {
            // Specific authcode, list only that
            GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.ListPendingShares);
            request.AddParameter(user.AuthToken);
            request.AddParameter(authCode);

            Send(user, request,
                delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
                {
                    if (response == null || serverResult == GraphoStatusCode.none)
                    {
                        Loom.QueueOnMainThread((() => { callback(GraphoStatusCode.none, null); }));
                        return;
                    }

                    if (serverResult == GraphoStatusCode.success)
                    {
                        int numShares = response.GetNextParameter<int>();
                        // Capacity comes from the announced count; the final list can be shorter
                        // because unknown types are skipped.
                        List<PendingShare> shares = new List<PendingShare>(numShares);
                        for (int i = 0; i < numShares; i++)
                        {
                            PendingShare ps = new PendingShare();
                            ps.sharerName = response.GetNextParameter<string>();
                            ps.targetEmail = response.GetNextParameter<string>();
                            ps.authCode = response.GetNextParameter<string>();
                            byte sharingtype = response.GetNextParameter<byte>();
                            if (sharingtype == 1) // groups
                            {
                                int numGroups = response.GetNextParameter<int>();
                                ps.groupNames = new List<string>(numGroups);
                                for (int j = 0; j < numGroups; j++)
                                {
                                    ps.groupNames.Add(response.GetNextParameter<string>());
                                }
                            }
                            else if (sharingtype == 2) // players
                            {
                                int numPlayers = response.GetNextParameter<int>();
                                ps.playerNames = new List<string>(numPlayers);
                                for(int j = 0; j < numPlayers; j ++)
                                {
                                    ps.playerNames.Add(response.GetNextParameter<string>());
                                }
                            }
                            else
                            {
                                // A share of any other type is not added to the list.
                                continue;
                            }
                            shares.Add(ps);
                        }

                        Loom.QueueOnMainThread((() => { callback(GraphoStatusCode.success, shares); }));
                    }
                    else if (serverResult == GraphoStatusCode.userforcode)
                    {
                        Debug.LogError("User ID mismatch!");
                        Loom.QueueOnMainThread((() => { callback(serverResult, null); }));
                    }
                    else
                    {
                        Debug.LogWarning("Could not fetch pending shares: " + serverResult);
                        Loom.QueueOnMainThread((() => { callback(serverResult, null); }));
                    }
                });
        }
        
        /// <summary>
        /// Lists shares the user created. The request is only the token; the reply uses the same
        /// per-share layout and type bytes as ListPendingShares.
        /// </summary>
        public void ListCreatedShares(User user, ListPendingSharesCallback callback)
        {
            GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.ListCreatedShares);
            request.AddParameter(user.AuthToken);

            Send(user, request,
                delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
                {
                    if (response == null || serverResult == GraphoStatusCode.none)
                    {
                        Loom.QueueOnMainThread((() => { callback(GraphoStatusCode.none, null); }));
                        return;
                    }

                    if (serverResult == GraphoStatusCode.success)
                    {
                        int numShares = response.GetNextParameter<int>();
                        List<PendingShare> shares = new List<PendingShare>(numShares);
                        for (int i = 0; i < numShares; i++)
                        {
                            PendingShare ps = new PendingShare();
                            ps.sharerName = response.GetNextParameter<string>();
                            ps.targetEmail = response.GetNextParameter<string>();
                            ps.authCode = response.GetNextParameter<string>();
                            byte sharingtype = response.GetNextParameter<byte>();
                            if (sharingtype == 1) // groups
                            {
                                int numGroups = response.GetNextParameter<int>();
                                ps.groupNames = new List<string>(numGroups);
                                for (int j = 0; j < numGroups; j++)
                                {
                                    ps.groupNames.Add(response.GetNextParameter<string>());
                                }
                            }
                            else if (sharingtype == 2) // players
                            {
                                int numPlayers = response.GetNextParameter<int>();
                                ps.playerNames = new List<string>(numPlayers);
                                for(int j = 0; j < numPlayers; j ++)
                                {
                                    ps.playerNames.Add(response.GetNextParameter<string>());
                                }
                            }
                            else
                            {
                                continue;
                            }
                            shares.Add(ps);
                        }

                        Loom.QueueOnMainThread((() => { callback(GraphoStatusCode.success, shares); }));
                    }
                    else if (serverResult == GraphoStatusCode.userforcode)
                    {
                        Debug.LogError("User ID mismatch!");
                        Loom.QueueOnMainThread((() => { callback(serverResult, null); }));
                    }
                    else
                    {
                        Debug.LogWarning("Could not fetch pending shares: " + serverResult);
                        Loom.QueueOnMainThread((() => { callback(serverResult, null); }));
                    }
                });
        }

        /// <summary>
        /// Accepts or declines the share behind authCode; on success the callback's flag is the
        /// accept value sent.
        /// </summary>
        public void ConfirmShare(User user, string authCode, bool accept, ConfirmShareCallback callback)
        {
            GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.ConfirmShare);
            request.AddParameter(user.AuthToken);
            request.AddParameter(authCode);
            request.AddParameter(accept);

            Send(user, request,
                delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
                {
                    if (response == null || serverResult == GraphoStatusCode.none)
                    {
                        Loom.QueueOnMainThread((() => { callback(GraphoStatusCode.none, false); }));
                        return;
                    }

                    if (serverResult == GraphoStatusCode.success)
                    {
                        Loom.QueueOnMainThread((() => { callback(GraphoStatusCode.success, accept); }));
                    }
                    else if (serverResult == GraphoStatusCode.authcodenotfound)
                    {
                        Debug.LogError("Invalid auth code!");
                        Loom.QueueOnMainThread((() => { callback(serverResult, false); }));
                    }
                    else if (serverResult == GraphoStatusCode.userforcode)
                    {
                        Debug.LogError("Invalid user ID!");
                        Loom.QueueOnMainThread((() => { callback(serverResult, false); }));
                    }
                    else
                    {
                        Debug.LogWarning("Could not confirm share: " + serverResult);
                        Loom.QueueOnMainThread((() => { callback(serverResult, false); }));
                    }
                });
        }

        /// <summary>
        /// Sets a player's PIN on the server. Nothing changes locally, and the status is passed
        /// through on every path.
        /// </summary>
        public void SetPlayerPIN(User user, long playerID, string playerPIN, SetPINCallback callback)
        {
            GraphoRequestPacket request = new GraphoRequestPacket(GraphoServerCommands.ChangePlayerPin);
            request.AddParameter(user.AuthToken);
            request.AddParameter(playerID);
            request.AddParameter(playerPIN);

            Send(user, request,
                delegate(GraphoResponsePacket response, GraphoStatusCode serverResult)
                {
                    if (response == null || serverResult == GraphoStatusCode.none)
                    {
                        Loom.QueueOnMainThread((() => { callback(GraphoStatusCode.none); }));
                        return;
                    }

                    if (serverResult == GraphoStatusCode.success)
                    {
                        Loom.QueueOnMainThread((() => { callback(GraphoStatusCode.success); }));
                    }
                    else
                    {
                        Debug.LogWarning("Could not change player PIN: " + serverResult);
                        Loom.QueueOnMainThread((() => { callback(serverResult); }));
                    }
                });
        }
        
        public static bool InstanceProcessing
        {
            // False with no instance; otherwise the inherited IsProcessing of the shared instance.
            get { return connection != null && connection.IsProcessing;}
        }

        /// <summary>
        /// Clears the static field, so Instance returns null and hasInstance, ConnectionAvailable
        /// and InstanceProcessing turn false until CreateNewInstance runs again.
        /// </summary>
        public override void ShutDown()
        {
            connection = null;
        }
    }
}
