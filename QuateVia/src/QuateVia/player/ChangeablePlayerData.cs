using System;
using System.IO;
using QuateVia.files;
using SaveDataSerializer;
using UnityEngine;

namespace QuateVia.player
{
    /// <summary>
    /// A part of a player's data that lives in a file of its own (progress, avatar settings,
    /// analysis data). A subclass calls Changed after every edit; PlayerDataSaver then writes it on
    /// its next save, and the importance decides whether the change is worth sending to the server.
    /// </summary>
    public abstract class ChangeablePlayerData : ISaveablePlayerData, ISaveDataSerializer
    {
        /// <summary>
        /// ID of the player owning this data; it names the folder the data is saved in.
        /// </summary>
        public abstract long PlayerID { get; set; }

        public abstract byte[] Serialize();

        public abstract void SaveToDisk(byte[] data);

        /// <summary>
        /// The player owning this data: the current player when the IDs match, else the player
        /// loaded (or cached) under PlayerID. ID 0 is the test player.
        /// </summary>
        public Player GetPlayer()
        {
            Player current = PlayerHandler.CurrentPlayer;
            if (current != null && current.playerID == PlayerID)
            {
                return current;
            }
            if (PlayerID == PlayerHandler.TEST_PLAYER_ID)
            {
                return PlayerHandler.GetTestPlayer();
            }
            return PlayerHandler.LoadPlayer(PlayerID);
        }

        /// <summary>
        /// Records that this data has changed and must be saved.
        /// </summary>
        protected void Changed(DataChangeImportance importance)
        {
            PlayerDataSaver.DataChanged(this, importance);
        }

        /// <summary>
        /// Writes the bytes to the file, or deletes the file when there are no bytes. A full disk
        /// is reported, as the other player files do, instead of thrown.
        /// </summary>
        protected static void WriteDataFile(FileInfo file, byte[] bytes, string description)
        {
            try
            {
                if (bytes == null || bytes.Length == 0)
                {
                    if (file.Exists)
                    {
                        file.Delete();
                        file.Refresh();
                    }
                    return;
                }
                FileOperations.WriteBinaryFileAuto(bytes, file, FileOperations.DefaultFileFlags);
            }
            catch (DiskFullException e)
            {
                if (e.handled)
                {
                    Debug.LogWarning("Disk full - failed to save " + description);
                }
                else
                {
                    Debug.LogException(e);
                    Ekapeli.EkapeliInstance.DiskSpaceWarning();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// The bytes of the file, or null when it is missing, empty or unreadable.
        /// </summary>
        protected static byte[] ReadDataFile(FileInfo file)
        {
            try
            {
                if (file.Exists && file.Length > 0)
                {
                    return FileOperations.ReadBinaryFileBytesAuto(file);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }
    }
}
