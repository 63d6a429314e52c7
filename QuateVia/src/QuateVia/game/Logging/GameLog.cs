using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using QuateVia.adaptation;
using QuateVia.files;
using QuateVia.ingame;
using QuateVia.levels;

namespace QuateVia.game.Logging {
    /// <summary>
    /// The full log of one session or level of a player: timed events written as text, one event
    /// a line ("milliseconds from start", tab, event type, then tab-separated key=value
    /// parameters) under a header line naming the log type, game, user, player, research code
    /// and start time. The file in the player's GameLogger.UnsynchedLogDir is rewritten at each
    /// level end and at EndLog; LogServer sends it from there.
    /// </summary>
    public class GameLog {
        public const string FILE_EXTENSION = ".txt";

        public readonly GameLogType type;
        public readonly long userID;
        public readonly long playerID;
        public readonly DateTime startTime;

        private readonly StringBuilder text = new StringBuilder();
        private int trialNumber;
        private string levelName;

        /// <summary>
        /// Where the log is written.
        /// </summary>
        public string FilePath { get; private set; }

        public bool Ended { get; private set; }

        private GameLog(GameLogType type, GameID gameID, long userID, long playerID, string researchCode) {
            this.type = type;
            this.userID = userID;
            this.playerID = playerID;
            startTime = DateTime.UtcNow;
            text.Append("GameLog\t").Append(type).Append('\t').Append(gameID).Append('\t').Append(userID).Append('\t')
                .Append(playerID).Append('\t').Append(Clean(researchCode)).Append('\t')
                .Append(startTime.ToString("o", CultureInfo.InvariantCulture)).Append('\n');
            DirectoryInfo dir = DataStorage.Instance.GetPlayerGameDir(playerID, GameLogger.UnsynchedLogDir);
            FilePath = Path.Combine(dir.FullName, type.ToString().ToLowerInvariant() + "_" + startTime.Ticks + FILE_EXTENSION);
        }

        /// <summary>
        /// Opens a new log; nothing is written to disk before the first level end or EndLog.
        /// </summary>
        public static GameLog StartLog(GameLogType type, GameID gameID, long userID, long playerID, string researchCode) {
            return new GameLog(type, gameID, userID, playerID, researchCode);
        }

        public void LogEvent(GameLogEventType eventType, params LogEventParameter[] parameters) {
            lock (text) {
                if (Ended)
                    return;
                long ms = (long)(DateTime.UtcNow - startTime).TotalMilliseconds;
                text.Append(ms.ToString(CultureInfo.InvariantCulture)).Append('\t').Append(eventType);
                if (parameters != null) {
                    foreach (LogEventParameter p in parameters) {
                        if (p != null)
                            text.Append('\t').Append(Clean(p.key)).Append('=').Append(Clean(p.value));
                    }
                }
                text.Append('\n');
            }
        }

        /// <summary>
        /// An event of the running level, tagged with the level's name.
        /// </summary>
        public void LogLevelEvent(GameLogEventType eventType, params LogEventParameter[] parameters) {
            LogEvent(eventType, Prepend(new LogEventParameter("level", levelName), parameters));
        }

        /// <summary>
        /// An event of the running trial, tagged with the trial's number in the level.
        /// </summary>
        public void LogTrialEvent(GameLogEventType eventType, params LogEventParameter[] parameters) {
            LogEvent(eventType, Prepend(new LogEventParameter("trial", trialNumber.ToString(CultureInfo.InvariantCulture)), parameters));
        }

        public void StartLevel(GameLevel level) {
            levelName = level.FullName;
            trialNumber = 0;
            LogEvent(GameLogEventType.LevelStart, new LogEventParameter("level", levelName));
        }

        public void StartTrial() {
            trialNumber++;
            LogTrialEvent(GameLogEventType.TrialStart);
        }

        /// <summary>
        /// The trial's target and items, in the order shown.
        /// </summary>
        public void LogTrialValues(Trial trial, List<TrialItem> items) {
            List<string> names = new List<string>(items.Count);
            foreach (TrialItem item in items)
                names.Add(item.loggingName);
            LogTrialEvent(GameLogEventType.Trial,
                new LogEventParameter("target", trial.firstTarget != null ? trial.firstTarget.loggingName : null),
                new LogEventParameter("items", string.Join(",", names)));
        }

        public void ItemSelected(string itemName, bool correct) {
            LogTrialEvent(GameLogEventType.TrialSelection, new LogEventParameter("item", itemName),
                new LogEventParameter("correct", correct ? "true" : "false"));
        }

        public void EndTrial(TrialResult result, int score) {
            LogTrialEvent(GameLogEventType.TrialEnd, new LogEventParameter("result", result.ToString()),
                new LogEventParameter("score", score.ToString(CultureInfo.InvariantCulture)));
        }

        public void TrialFinished() {
            LogTrialEvent(GameLogEventType.TrialFinished);
        }

        /// <summary>
        /// Logs the level's end with its result parameters and saves the log so far.
        /// </summary>
        public void EndLevel(List<LogEventParameter> parameters) {
            LogLevelEvent(GameLogEventType.LevelEnd, parameters != null ? parameters.ToArray() : null);
            levelName = null;
            Save();
        }

        /// <summary>
        /// Closes the log and writes it; later events are ignored.
        /// </summary>
        public void EndLog() {
            Save();
            Ended = true;
        }

        /// <summary>
        /// Writes the whole log, replacing the earlier copy of the same log.
        /// </summary>
        public void Save() {
            string content;
            lock (text) {
                if (Ended)
                    return;
                content = text.ToString();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, content, Encoding.UTF8);
        }

        private static LogEventParameter[] Prepend(LogEventParameter first, LogEventParameter[] rest) {
            int n = rest == null ? 0 : rest.Length;
            LogEventParameter[] all = new LogEventParameter[n + 1];
            all[0] = first;
            for (int i = 0; i < n; i++)
                all[i + 1] = rest[i];
            return all;
        }

        /// <summary>
        /// Tabs and line breaks would break the line format.
        /// </summary>
        private static string Clean(string s) {
            return s == null ? string.Empty : s.Replace('\t', ' ').Replace('\n', ' ').Replace('\r', ' ');
        }
    }
}
