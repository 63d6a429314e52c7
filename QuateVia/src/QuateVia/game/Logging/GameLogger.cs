using QuateVia.player;
using QuateVia.user;
using UnityEngine;

namespace QuateVia.game.Logging {
    /// <summary>
    /// Keeps the full log of the current player's session (created when logging.fullLogs is on):
    /// a session log opens at the first scene start with a player, gets each scene start and
    /// the events that the games log, and ends when the player changes or the game quits.
    /// </summary>
    public class GameLogger {
        /// <summary>
        /// Player folders of the logs not yet sent and of those sent or downloaded.
        /// </summary>
        public const string UnsynchedLogDir = "gamelogs";
        public const string SynchedLogDir = "gamelogs_synched";

        public static GameLogger instance { get; private set; }

        private GameLog sessionLog;
        private readonly object locker = new object();

        public static void CreateInstance() {
            instance = new GameLogger();
        }

        /// <summary>
        /// The session log being written, or null.
        /// </summary>
        public GameLog CurrentLog {
            get { return sessionLog; }
        }

        public void SubscribeEvents() {
            Game.Instance.SceneStartedEvent += OnSceneStarted;
            Application.quitting += EndSession;
        }

        private void OnSceneStarted(string sceneName) {
            lock (locker) {
                Player player = PlayerHandler.CurrentPlayer;
                User user = UserHandler.Instance != null ? UserHandler.Instance.CurrentUser : null;
                if (sessionLog != null && (player == null || sessionLog.playerID != player.playerID))
                    EndSession();
                if (player == null || user == null)
                    return;
                if (sessionLog == null)
                    sessionLog = GameLog.StartLog(GameLogType.Session, LaunchConfig.Instance.gameID, user.UserID, player.playerID, player.ResearchCode);
                sessionLog.LogEvent(GameLogEventType.SceneStart, new LogEventParameter("scene", sceneName));
            }
        }

        public bool IsSessionActive() {
            return sessionLog != null;
        }

        public void LogTrialEvent(GameLogEventType eventType, params LogEventParameter[] parameters) {
            GameLog log = sessionLog;
            if (log != null)
                log.LogTrialEvent(eventType, parameters);
        }

        public void LogLevelEvent(GameLogEventType eventType, params LogEventParameter[] parameters) {
            GameLog log = sessionLog;
            if (log != null)
                log.LogLevelEvent(eventType, parameters);
        }

        /// <summary>
        /// Writes and closes the session log, which LogServer then sends.
        /// </summary>
        public void EndSession() {
            lock (locker) {
                if (sessionLog == null)
                    return;
                sessionLog.LogEvent(GameLogEventType.SceneEnd);
                sessionLog.EndLog();
                sessionLog = null;
            }
        }
    }
}
