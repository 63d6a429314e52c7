using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.player
{
    /// <summary>
    /// Collects the changed player data (ChangeablePlayerData parts and player profiles) and
    /// writes it on SaveToDisk, which the game calls at safe moments (module changes, exiting the
    /// player). A Critical change is written at once. Critical and Normal changes also raise the
    /// player's local grapho points by one per save, which is how the game knows the player has
    /// data the server does not have; after a Critical change the data is sent to the server.
    /// Test player data is never saved.
    /// </summary>
    public class PlayerDataSaver
    {
        private static PlayerDataSaver _instance;
        private static readonly object saveLock = new object();

        private readonly HashSet<ChangeablePlayerData> changedData = new HashSet<ChangeablePlayerData>();
        private readonly HashSet<ChangeablePlayerData> dataWithServerChanges = new HashSet<ChangeablePlayerData>();
        private readonly HashSet<Player> changedProfiles = new HashSet<Player>();
        private bool criticalChange;

        public static PlayerDataSaver Instance
        {
            get
            {
                if (_instance == null)
                {
                    CreateInstance();
                }
                return _instance;
            }
        }

        public static void CreateInstance()
        {
            lock (saveLock)
            {
                if (_instance == null)
                {
                    _instance = new PlayerDataSaver();
                }
            }
        }

        /// <summary>
        /// Called by ChangeablePlayerData after every change.
        /// </summary>
        internal static void DataChanged(ChangeablePlayerData data, DataChangeImportance importance)
        {
            if (data.PlayerID == PlayerHandler.TEST_PLAYER_ID)
            {
                return;
            }
            PlayerDataSaver saver = Instance;
            lock (saveLock)
            {
                saver.changedData.Add(data);
                if (importance != DataChangeImportance.DoesNotTriggerSaveToServer)
                {
                    saver.dataWithServerChanges.Add(data);
                }
                if (importance == DataChangeImportance.Critical)
                {
                    saver.criticalChange = true;
                }
            }
            if (importance == DataChangeImportance.Critical)
            {
                saver.SaveToDisk();
            }
        }

        /// <summary>
        /// Called when the saved profile of a player (name, sync state, ...) has changed.
        /// </summary>
        internal static void ProfileChanged(Player player)
        {
            if (player.playerID == PlayerHandler.TEST_PLAYER_ID)
            {
                return;
            }
            lock (saveLock)
            {
                Instance.changedProfiles.Add(player);
            }
        }

        /// <summary>
        /// Writes everything changed since the last save.
        /// </summary>
        public void SaveToDisk()
        {
            List<ChangeablePlayerData> data;
            List<ChangeablePlayerData> serverChanges;
            bool sendToServer;
            lock (saveLock)
            {
                data = new List<ChangeablePlayerData>(changedData);
                serverChanges = new List<ChangeablePlayerData>(dataWithServerChanges);
                sendToServer = criticalChange;
                changedData.Clear();
                dataWithServerChanges.Clear();
                criticalChange = false;
            }

            foreach (ChangeablePlayerData part in data)
            {
                try
                {
                    part.SaveToDisk(part.Serialize());
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            // Each player with changes worth sending gets one grapho point per save; this also
            // marks its profile as changed. The ID is read now, as the player may have been given
            // a new one since the change.
            HashSet<long> playersWithServerChanges = new HashSet<long>();
            foreach (ChangeablePlayerData part in serverChanges)
            {
                if (playersWithServerChanges.Add(part.PlayerID))
                {
                    Player player = part.GetPlayer();
                    if (player != null)
                    {
                        player.ChangeGraphoPointsCount(1);
                    }
                }
            }

            List<Player> profiles;
            lock (saveLock)
            {
                profiles = new List<Player>(changedProfiles);
                changedProfiles.Clear();
            }
            foreach (Player player in profiles)
            {
                try
                {
                    PlayerHandler.SavePlayerToDisk(player);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            if (sendToServer && PlayerHandler.CurrentPlayer != null)
            {
                PlayerHandler.SendPlayerDataToServer(PlayerHandler.CurrentPlayer);
            }
        }
    }
}
