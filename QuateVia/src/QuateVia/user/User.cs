using System;
using System.Collections.Generic;
using QuateVia.player;
using QuateVia.Protobuf.User;

namespace QuateVia.user
{
    /// <summary>
    /// A user of the game (a teacher or parent account, or the local user with ID 0 who plays
    /// without servers) with its player groups and rights to them. Saved as a ProtoUser by
    /// UserHandler; the groups are saved in the user's folder.
    /// </summary>
    public class User
    {
        public const long LOCAL_USER_ID = 0;

        /// <summary>
        /// IDs of the default and archived group when they are kept on this device only (always
        /// for the local user). Server groups have positive IDs.
        /// </summary>
        public const long DEFAULT_GROUP_ID = -1;
        public const long ARCHIVED_GROUP_ID = -2;

        private const string DEFAULT_GROUP_NAME = "#default";
        private const string ARCHIVED_GROUP_NAME = "#archived";
        private const byte USER_TYPE_LOCAL = 0;
        private const byte USER_TYPE_ONLINE = 1;

        private readonly Dictionary<long, PlayerGroup> loadedGroups = new Dictionary<long, PlayerGroup>();
        private long currentPlayerGroupID;
        private PlayerGroup currentGroup;

        public long UserID { get; private set; }
        public string UserName { get; set; }
        public string RefreshToken { get; set; }

        /// <summary>
        /// Token of the current server session; not saved.
        /// </summary>
        public string AuthToken { get; set; }

        public string deviceName;
        public PlayerToken playerToken;
        public List<ProtoPlayerGroupRights> playerGroupRights = new List<ProtoPlayerGroupRights>();
        public readonly UserSettings settings;

        public User(long userID, string userName)
        {
            UserID = userID;
            UserName = userName;
            settings = new UserSettings(this);
        }

        public bool isLocal
        {
            get { return UserID == LOCAL_USER_ID; }
        }

        public static string GetDefaultPlayerGroupName()
        {
            return DEFAULT_GROUP_NAME;
        }

        public static string GetArchivedPlayerGroupName()
        {
            return ARCHIVED_GROUP_NAME;
        }

        /// <summary>
        /// The default group of the local user, which holds all local players.
        /// </summary>
        public static PlayerGroup LoadLocalUserPlayerGroup()
        {
            return UserHandler.Instance.GetUser(LOCAL_USER_ID).LoadDefaultGroup();
        }

        /// <summary>
        /// The group being played, by default the default group.
        /// </summary>
        public PlayerGroup CurrentGroup
        {
            get
            {
                if (currentGroup == null)
                {
                    if (currentPlayerGroupID != 0)
                    {
                        currentGroup = LoadPlayerGroup(currentPlayerGroupID);
                    }
                    if (currentGroup == null)
                    {
                        currentGroup = LoadDefaultGroup();
                    }
                }
                return currentGroup;
            }
            set
            {
                currentGroup = value;
                currentPlayerGroupID = value != null ? value.groupID : 0;
            }
        }

        /// <summary>
        /// Makes CurrentGroup load again (the groups have changed).
        /// </summary>
        public void ResetCurrentPlayerGroup()
        {
            currentGroup = null;
            lock (loadedGroups)
            {
                loadedGroups.Clear();
            }
        }

        /// <summary>
        /// The group the user has rights to (the default and archived groups always), or null.
        /// </summary>
        public PlayerGroup LoadPlayerGroup(long groupID)
        {
            if (groupID == DEFAULT_GROUP_ID)
            {
                return LoadDefaultGroup();
            }
            if (groupID == ARCHIVED_GROUP_ID)
            {
                return LoadArchivedGroup();
            }
            if (!HasRightsTo(groupID))
            {
                return null;
            }
            return LoadGroup(groupID);
        }

        /// <summary>
        /// A new group of the user, not yet saved; the caller adds the rights to it.
        /// </summary>
        public PlayerGroup CreatePlayerGroup(long groupID, string groupName)
        {
            PlayerGroup group = new PlayerGroup(UserID, groupID, groupName);
            lock (loadedGroups)
            {
                loadedGroups[groupID] = group;
            }
            return group;
        }

        public PlayerGroup LoadDefaultGroup()
        {
            return LoadStandardGroup(DEFAULT_GROUP_ID, DEFAULT_GROUP_NAME, true);
        }

        public PlayerGroup LoadArchivedGroup()
        {
            return LoadStandardGroup(ARCHIVED_GROUP_ID, ARCHIVED_GROUP_NAME, false);
        }

        /// <summary>
        /// Every group the user has rights to, with the default and archived groups.
        /// </summary>
        public List<PlayerGroup> GetAllPlayerGroups()
        {
            List<PlayerGroup> groups = new List<PlayerGroup>();
            foreach (ProtoPlayerGroupRights rights in playerGroupRights.ToArray())
            {
                PlayerGroup group = LoadPlayerGroup(rights.groupID);
                if (group != null && !groups.Contains(group))
                {
                    groups.Add(group);
                }
            }
            PlayerGroup defaultGroup = LoadDefaultGroup();
            if (!groups.Contains(defaultGroup))
            {
                groups.Add(defaultGroup);
            }
            PlayerGroup archivedGroup = LoadArchivedGroup();
            if (!groups.Contains(archivedGroup))
            {
                groups.Add(archivedGroup);
            }
            return groups;
        }

        /// <summary>
        /// True when any group of the user has players.
        /// </summary>
        public bool HasPlayer()
        {
            foreach (PlayerGroup group in GetAllPlayerGroups())
            {
                if (group.count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The player when it is in a group of the user, else null.
        /// </summary>
        public Player GetPlayer(long playerID)
        {
            foreach (PlayerGroup group in GetAllPlayerGroups())
            {
                if (group.ContainsPlayerID(playerID))
                {
                    return PlayerHandler.LoadPlayer(playerID);
                }
            }
            return null;
        }

        /// <summary>
        /// The user's player of that name (letter case ignored), else null.
        /// </summary>
        public Player GetPlayer(string playerName)
        {
            foreach (PlayerGroup group in GetAllPlayerGroups())
            {
                foreach (Player player in group.iterablePlayers)
                {
                    if (string.Equals(player.playerName, playerName, StringComparison.OrdinalIgnoreCase))
                    {
                        return player;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces a player's old ID with the new one in every saved group of the user.
        /// </summary>
        internal void ReplacePlayerID(long oldPlayerID, long newPlayerID)
        {
            foreach (long groupID in PlayerGroup.GetSavedGroupIDs(UserID))
            {
                PlayerGroup group = LoadGroup(groupID);
                if (group != null && group.ReplacePlayerID(oldPlayerID, newPlayerID))
                {
                    group.SaveToFile();
                }
            }
        }

        /// <summary>
        /// Deletes the user's saved groups.
        /// </summary>
        internal void DeleteGroups()
        {
            foreach (long groupID in PlayerGroup.GetSavedGroupIDs(UserID))
            {
                PlayerGroup group = LoadGroup(groupID);
                if (group != null)
                {
                    group.DeleteFile();
                }
            }
            ResetCurrentPlayerGroup();
        }

        private bool HasRightsTo(long groupID)
        {
            foreach (ProtoPlayerGroupRights rights in playerGroupRights.ToArray())
            {
                if (rights.groupID == groupID)
                {
                    return true;
                }
            }
            return false;
        }

        private PlayerGroup LoadGroup(long groupID)
        {
            lock (loadedGroups)
            {
                PlayerGroup group;
                if (!loadedGroups.TryGetValue(groupID, out group))
                {
                    group = PlayerGroup.LoadFromFile(UserID, groupID);
                    if (group != null)
                    {
                        loadedGroups[groupID] = group;
                    }
                }
                return group;
            }
        }

        /// <summary>
        /// The default or archived group: the server's group of that kind when the user has one,
        /// else the one kept on this device, made and saved when missing.
        /// </summary>
        private PlayerGroup LoadStandardGroup(long localID, string name, bool isDefault)
        {
            foreach (ProtoPlayerGroupRights rights in playerGroupRights.ToArray())
            {
                if (rights.groupID == localID)
                {
                    continue;
                }
                PlayerGroup serverGroup = LoadGroup(rights.groupID);
                if (serverGroup != null && (isDefault ? serverGroup.isDefault : serverGroup.isArchived))
                {
                    return serverGroup;
                }
            }

            PlayerGroup group = LoadGroup(localID);
            if (group == null)
            {
                group = CreatePlayerGroup(localID, name);
                group.SaveToFile();
            }
            if (isLocal && !HasRightsTo(localID))
            {
                ProtoPlayerGroupRights rights = new ProtoPlayerGroupRights();
                rights.userID = UserID;
                rights.groupID = localID;
                rights.rightsType = (int)GroupRightsType.OWNER;
                playerGroupRights.Add(rights);
            }
            return group;
        }

        internal ProtoUser ToProto()
        {
            ProtoUser proto = new ProtoUser();
            proto.userID = UserID;
            proto.userName = UserName ?? string.Empty;
            proto.refreshToken = RefreshToken;
            proto.userType = isLocal ? USER_TYPE_LOCAL : USER_TYPE_ONLINE;
            proto.timeStamp = DateTime.UtcNow.Ticks;
            proto.deviceName = deviceName;
            proto.currentPlayerGroupID = currentPlayerGroupID;
            proto.playerGroupRights = new List<ProtoPlayerGroupRights>(playerGroupRights);
            return proto;
        }

        internal static User FromProto(ProtoUser proto)
        {
            User user = new User(proto.userID, proto.userName);
            user.RefreshToken = proto.refreshToken;
            user.deviceName = proto.deviceName;
            user.currentPlayerGroupID = proto.currentPlayerGroupID;
            if (proto.playerGroupRights != null)
            {
                user.playerGroupRights = proto.playerGroupRights;
            }
            return user;
        }

        /// <summary>
        /// A token from the server that gives access to the logs of the listed players.
        /// </summary>
        public class PlayerToken
        {
            private readonly string token;
            private readonly long[] playerIDs;

            public PlayerToken(string token, long[] playerIDs)
            {
                this.token = token;
                this.playerIDs = playerIDs ?? new long[0];
            }

            public string GetToken()
            {
                return token;
            }

            public bool HasPlayerIDs
            {
                get { return playerIDs.Length > 0; }
            }
        }
    }
}
