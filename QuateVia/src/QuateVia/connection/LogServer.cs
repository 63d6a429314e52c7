using System.Collections.Generic;
using System.IO;
using QuateVia.files;
using QuateVia.game.Logging;
using QuateVia.player;
using QuateVia.user;
using UnityEngine;

namespace QuateVia.connection
{
    /// <summary>
    /// A handler to the log server, which keeps the players' full game logs (GameLog files).
    /// Logs go up from the player's GameLogger.UnsynchedLogDir folder and move to
    /// GameLogger.SynchedLogDir once sent; downloads land in the synched folder too.
    /// </summary>
    public class LogServer : GraphoServerConnection.ILogServer
    {
        /// <summary>
        /// Set by CreateNewInstance, cleared by ShutDown.
        /// </summary>
        private static LogServer connection;

        /// <summary>
        /// Upload batches end after the file that passes this many bytes.
        /// </summary>
        private const int MAX_BATCH_SIZE = 100000;

        protected override int ProtocolVersion
        {
            get { return 2; }
        }

        public static LogServer Instance
        {
            get { return connection; }
        }

        public static bool hasInstance
        {
            get { return connection != null; }
        }

        public static bool ConnectionAvailable
        {
            get { return connection != null && connection.ServerConnectionAvailable; }
        }

        public static bool InstanceProcessing
        {
            get { return connection != null && connection.IsProcessing; }
        }

        /// <summary>
        /// The old instance finishes its calls before the new one replaces it.
        /// </summary>
        public static void CreateNewInstance(LaunchConfig config)
        {
            if (connection != null)
                connection.ShutDownAndWaitToFinish();
            Debug.Log("Creating log server instance to " + config.LogServerSettings.ServerURL + ", server game ID " + config.gameID);
            connection = new LogServer();
            connection.config = config;
            connection.serverSettings = config.LogServerSettings;
            SetupConnection(connection);
        }

        /// <summary>
        /// Sends the player's unsent game logs. Unless final, the log that GameLogger is still
        /// writing stays back for a later call. Runs on the calling (network) thread; the callback
        /// is queued on the main thread.
        /// </summary>
        public void SendLogs(User user, Player player, SendLogsCallback callback, bool final)
        {
            HashSet<FileInfo> logs = new HashSet<FileInfo>();
            DirectoryInfo dir = DataStorage.Instance.GetPlayerGameDir(player.playerID, GameLogger.UnsynchedLogDir);
            if (dir.Exists)
            {
                string open = null;
                if (!final && GameLogger.instance != null && GameLogger.instance.CurrentLog != null)
                    open = GameLogger.instance.CurrentLog.FilePath;
                foreach (FileInfo file in dir.GetFiles("*" + GameLog.FILE_EXTENSION))
                {
                    if (open == null || Path.GetFullPath(file.FullName) != Path.GetFullPath(open))
                        logs.Add(file);
                }
            }
            SendLogs(GraphoServerCommands.AddLogs, logs, callback, player, GameLogger.UnsynchedLogDir, GameLogger.SynchedLogDir,
                false, user, user.playerToken, MAX_BATCH_SIZE);
        }

        /// <summary>
        /// Downloads the player's game logs that the server has and this device has not.
        /// </summary>
        public override void GetLogs(Player player, string cursor, GetLogsCallback callback, BoolDelegate logDownloadUpdate = null)
        {
            if (player.LatestDownloadedLog >= player.LatestLogOnServer && player.LatestLogOnServer.Ticks > 0)
            {
                Loom.QueueOnMainThread(() => { callback(GraphoStatusCode.success_nologstoget, player, null); });
                return;
            }
            DirectoryInfo targetDir = DataStorage.Instance.GetPlayerGameDir(player.playerID, GameLogger.SynchedLogDir);
            GetLogsInternal(player, new List<FileInfo>(), cursor, callback, logDownloadUpdate, 100, GraphoServerCommands.GetLogs,
                false, targetDir, UserHandler.Instance.CurrentUser.playerToken, 0, 500);
        }

        /// <summary>
        /// Only clears the static reference.
        /// </summary>
        public override void ShutDown()
        {
            connection = null;
        }
    }
}
