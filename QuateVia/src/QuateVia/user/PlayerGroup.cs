using System;
using System.Collections.Generic;
using System.IO;
using QuateVia.files;
using QuateVia.GraphoTools.serialization;
using QuateVia.player;
using QuateVia.Protobuf.Player;
using UnityEngine;

namespace QuateVia.user
{
    /// <summary>
    /// A named group of players of a user (a class, for example). Every user also has a default
    /// group holding all its players and an archived group of players put aside. Saved as a
    /// ProtoPlayerGroup in the user's folder; a user keeps one instance per group.
    /// </summary>
    public class PlayerGroup
    {
        private const string FILE_PREFIX = "group_";
        private const string FILE_EXTENSION = ".group";

        public long groupID;
        public string groupName;
        public bool isShared;
        public List<long> playerIDs = new List<long>();

        /// <summary>
        /// ID of the user in whose folder the group is saved.
        /// </summary>
        public readonly long userID;

        public PlayerGroup(long userID, long groupID, string groupName)
        {
            this.userID = userID;
            this.groupID = groupID;
            this.groupName = groupName;
        }

        public int count
        {
            get { return playerIDs.Count; }
        }

        public bool isDefault
        {
            get { return groupID == User.DEFAULT_GROUP_ID || groupName == User.GetDefaultPlayerGroupName(); }
        }

        public bool isArchived
        {
            get { return groupID == User.ARCHIVED_GROUP_ID || groupName == User.GetArchivedPlayerGroupName(); }
        }

        public bool isDefaultOrArchived
        {
            get { return isDefault || isArchived; }
        }

        /// <summary>
        /// The players of the group that can be loaded.
        /// </summary>
        public IEnumerable<Player> iterablePlayers
        {
            get
            {
                foreach (long playerID in playerIDs.ToArray())
                {
                    Player player = PlayerHandler.LoadPlayer(playerID);
                    if (player != null)
                    {
                        yield return player;
                    }
                }
            }
        }

        public bool ContainsPlayerID(long playerID)
        {
            return playerIDs.Contains(playerID);
        }

        /// <summary>
        /// The player when it belongs to the group, else null.
        /// </summary>
        public Player GetPlayer(long playerID)
        {
            return ContainsPlayerID(playerID) ? PlayerHandler.LoadPlayer(playerID) : null;
        }

        public void AddPlayer(Player player)
        {
            if (player != null && !playerIDs.Contains(player.playerID))
            {
                playerIDs.Add(player.playerID);
            }
        }

        /// <summary>
        /// Removes the player; false when it was not in the group.
        /// </summary>
        public bool RemovePlayer(long playerID)
        {
            return playerIDs.Remove(playerID);
        }

        /// <summary>
        /// Replaces the player's old ID with its new one; false when the old ID was not listed.
        /// </summary>
        internal bool ReplacePlayerID(long oldPlayerID, long newPlayerID)
        {
            int index = playerIDs.IndexOf(oldPlayerID);
            if (index < 0)
            {
                return false;
            }
            if (playerIDs.Contains(newPlayerID))
            {
                playerIDs.RemoveAt(index);
            }
            else
            {
                playerIDs[index] = newPlayerID;
            }
            return true;
        }

        /// <summary>
        /// True when the group has local players that the server does not know.
        /// </summary>
        public bool HasUnregisteredPlayers()
        {
            foreach (long playerID in playerIDs)
            {
                if (playerID < 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds the group's unregistered players to the dictionary, so that setting the players
        /// from a server list keeps them.
        /// </summary>
        public void GetUnregisteredPlayers(ref Dictionary<long, Player> players)
        {
            foreach (long playerID in playerIDs)
            {
                if (playerID < 0 && !players.ContainsKey(playerID))
                {
                    Player player = PlayerHandler.LoadPlayer(playerID);
                    if (player != null)
                    {
                        players[playerID] = player;
                    }
                }
            }
        }

        /// <summary>
        /// Makes the group hold exactly the given players.
        /// </summary>
        public void SetPlayers(Dictionary<long, Player> players)
        {
            playerIDs = new List<long>(players.Keys);
        }

        public void SaveToFile()
        {
            ProtoPlayerGroup proto = new ProtoPlayerGroup();
            proto.groupID = groupID;
            proto.groupName = groupName ?? string.Empty;
            proto.isShared = isShared;
            proto.playerIDs = new List<long>(playerIDs);
            try
            {
                FileOperations.WriteBinaryFileAuto(proto.SerializeProtoObject(), GetFile(userID, groupID), FileOperations.DefaultFileFlags);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Deletes the saved group.
        /// </summary>
        internal void DeleteFile()
        {
            FileInfo file = GetFile(userID, groupID);
            if (file.Exists)
            {
                file.Delete();
            }
        }

        /// <summary>
        /// The saved group, or null when it is not saved or cannot be read.
        /// </summary>
        internal static PlayerGroup LoadFromFile(long userID, long groupID)
        {
            FileInfo file = GetFile(userID, groupID);
            if (!file.Exists || file.Length == 0)
            {
                return null;
            }
            try
            {
                ProtoPlayerGroup proto = FileOperations.ReadBinaryFileBytesAuto(file).DeserializeProtoObject<ProtoPlayerGroup>();
                PlayerGroup group = new PlayerGroup(userID, proto.groupID, proto.groupName);
                group.isShared = proto.isShared;
                if (proto.playerIDs != null)
                {
                    group.playerIDs = proto.playerIDs;
                }
                return group;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        /// <summary>
        /// The IDs of the groups saved for the user.
        /// </summary>
        internal static List<long> GetSavedGroupIDs(long userID)
        {
            List<long> ids = new List<long>();
            DirectoryInfo dir = GetFile(userID, 0).Directory;
            if (dir != null && dir.Exists)
            {
                foreach (FileInfo file in dir.GetFiles(FILE_PREFIX + "*" + FILE_EXTENSION))
                {
                    string idText = file.Name.Substring(FILE_PREFIX.Length, file.Name.Length - FILE_PREFIX.Length - FILE_EXTENSION.Length);
                    long id;
                    if (long.TryParse(idText, out id))
                    {
                        ids.Add(id);
                    }
                }
            }
            return ids;
        }

        /// <summary>
        /// The current user's group of that name, or null.
        /// </summary>
        public static PlayerGroup LoadPlayerGroupByName(string name)
        {
            User user = UserHandler.Instance.CurrentUser;
            if (user == null)
            {
                return null;
            }
            if (name == User.GetArchivedPlayerGroupName())
            {
                return user.LoadArchivedGroup();
            }
            if (name == User.GetDefaultPlayerGroupName())
            {
                return user.LoadDefaultGroup();
            }
            foreach (PlayerGroup group in user.GetAllPlayerGroups())
            {
                if (group.groupName == name)
                {
                    return group;
                }
            }
            return null;
        }

        /// <summary>
        /// IDs of all the players in the groups of all users on this device.
        /// </summary>
        public static List<long> GetAllPlayerIDsInGroups()
        {
            List<long> ids = new List<long>();
            foreach (User user in UserHandler.Instance.Users)
            {
                foreach (PlayerGroup group in user.GetAllPlayerGroups())
                {
                    foreach (long playerID in group.playerIDs)
                    {
                        if (!ids.Contains(playerID))
                        {
                            ids.Add(playerID);
                        }
                    }
                }
            }
            return ids;
        }

        private static FileInfo GetFile(long userID, long groupID)
        {
            return DataStorage.Instance.GetUserGameFile(userID, FILE_PREFIX + groupID + FILE_EXTENSION);
        }
    }
}
