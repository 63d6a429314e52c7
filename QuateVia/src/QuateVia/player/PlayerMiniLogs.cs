using System;
using System.Collections.Generic;
using System.IO;
using QuateVia.files;
using QuateVia.GraphoTools.serialization;
using QuateVia.Protobuf.Logging;
using UnityEngine;

namespace QuateVia.player
{
    /// <summary>
    /// The mini logs (one ProtoMiniLog per played level) of a player. A new log is written to the
    /// "minilogs" folder; once sent, the server connection moves it to "minilogs_synched", where
    /// the logs downloaded from the server also go. Each file holds one log as protobuf bytes.
    /// </summary>
    public class PlayerMiniLogs
    {
        public const string UNSYNCHED_DIR = "minilogs";
        public const string SYNCHED_DIR = "minilogs_synched";
        private const string FILE_EXTENSION = ".mlog";

        private readonly Player player;
        private readonly HashSet<string> loadedFiles = new HashSet<string>();

        /// <summary>
        /// Every log of the player known on this device, in no particular order.
        /// </summary>
        public readonly List<ProtoMiniLog> miniLogs = new List<ProtoMiniLog>();

        internal PlayerMiniLogs(Player player)
        {
            this.player = player;
            if (player.playerID != PlayerHandler.TEST_PLAYER_ID)
            {
                LoadDir(UNSYNCHED_DIR);
                LoadDir(SYNCHED_DIR);
            }
        }

        /// <summary>
        /// Adds the files of the logs not yet sent to the server.
        /// </summary>
        public void GetUnsynchedMiniLogFiles(HashSet<FileInfo> files)
        {
            DirectoryInfo dir = GetDir(UNSYNCHED_DIR);
            if (!dir.Exists)
            {
                return;
            }
            lock (files)
            {
                foreach (FileInfo file in dir.GetFiles())
                {
                    files.Add(file);
                }
            }
        }

        public bool HasUnsynchedLogs()
        {
            DirectoryInfo dir = GetDir(UNSYNCHED_DIR);
            return dir.Exists && dir.GetFiles().Length > 0;
        }

        /// <summary>
        /// Reads the log files just downloaded from the server into the list.
        /// </summary>
        public void NewLogsLoaded(List<FileInfo> files)
        {
            if (files != null)
            {
                LoadFiles(files.ToArray());
            }
        }

        /// <summary>
        /// Saves a new log of a played level, to be sent to the server.
        /// </summary>
        public void AddMiniLog(ProtoMiniLog miniLog)
        {
            lock (miniLogs)
            {
                miniLogs.Add(miniLog);
            }
            if (player.playerID == PlayerHandler.TEST_PLAYER_ID)
            {
                return;
            }
            try
            {
                DirectoryInfo dir = GetDir(UNSYNCHED_DIR);
                if (!dir.Exists)
                {
                    dir.Create();
                }
                FileInfo file = new FileInfo(Path.Combine(dir.FullName, miniLog.startDate + "_" + miniLogs.Count + FILE_EXTENSION));
                File.WriteAllBytes(file.FullName, miniLog.SerializeProtoObject());
                loadedFiles.Add(file.Name);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void LoadDir(string name)
        {
            DirectoryInfo dir = GetDir(name);
            if (dir.Exists)
            {
                LoadFiles(dir.GetFiles());
            }
        }

        private void LoadFiles(FileInfo[] files)
        {
            foreach (FileInfo file in files)
            {
                // A log moved from the unsynched to the synched folder keeps its name, so it is
                // read only once.
                if (!file.Exists || file.Length == 0 || loadedFiles.Contains(file.Name))
                {
                    continue;
                }
                try
                {
                    ProtoMiniLog log = FileOperations.ReadBinaryFileRaw(file).DeserializeProtoObject<ProtoMiniLog>();
                    if (log != null)
                    {
                        lock (miniLogs)
                        {
                            miniLogs.Add(log);
                        }
                        loadedFiles.Add(file.Name);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogWarning("Could not read mini log " + file.FullName + ": " + e.Message);
                }
            }
        }

        private DirectoryInfo GetDir(string name)
        {
            return DataStorage.Instance.GetPlayerGameDir(player.playerID, name);
        }
    }
}
