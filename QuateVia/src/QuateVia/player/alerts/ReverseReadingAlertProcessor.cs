using System.Collections.Generic;
using QuateVia.Protobuf.Logging;

namespace QuateVia.player.alerts {
    /// <summary>
    /// Alerts when the player reads items backwards: an answer that is its target reversed
    /// ("ak" for "ka") is a reversal. Of the last WINDOW trials with a target of two or more
    /// letters, five or more reversals is a high alert, three medium and two low.
    /// </summary>
    public class ReverseReadingAlertProcessor : BaseAlertProcessor {
        public const int WINDOW = 30;
        private const string REVERSALS = "reversals";

        public override string AlertName {
            get { return "ReverseReading"; }
        }

        public override void ProcessMiniLog(Player player, ProtoMiniLog miniLog) {
            Dictionary<string, List<float>> windows = LoadWindows(player);
            foreach (ProtoMiniLogTrial trial in miniLog.trials) {
                if (trial.target != null && trial.target.Trim().Length >= 2) {
                    Push(windows, REVERSALS, IsReversal(trial.target, trial.answer) ? 1f : 0f, WINDOW);
                }
            }
            SaveWindows(player, windows);
        }

        public override PlayerAlertLevel GetAlertLevel(Player player) {
            List<float> reversals = GetWindow(LoadWindows(player), REVERSALS);
            float count = Average(reversals) * reversals.Count;
            return LevelOf(count, 5f, 3f, 2f, true);
        }

        /// <summary>
        /// True when the answer is the target written backwards (letter case ignored), and not
        /// the target itself.
        /// </summary>
        public static bool IsReversal(string target, string answer) {
            if (string.IsNullOrEmpty(answer)) {
                return false;
            }
            string t = target.Trim().ToLowerInvariant();
            string a = answer.Trim().ToLowerInvariant();
            char[] reversed = t.ToCharArray();
            System.Array.Reverse(reversed);
            return a != t && a == new string(reversed);
        }
    }
}
