using System.Collections.Generic;
using QuateVia.Protobuf.Logging;

namespace QuateVia.player.alerts {
    /// <summary>
    /// Alerts when the player's levels take long: the level time per trial, averaged over the
    /// last WINDOW levels (at least MIN_LEVELS of them), of 15 seconds or more is a high alert,
    /// 10 medium and 6 low.
    /// </summary>
    public class LevelTimeAlertProcessor : BaseAlertProcessor {
        public const int WINDOW = 10;
        public const int MIN_LEVELS = 3;
        private const string TIMES = "secondsPerTrial";

        public override string AlertName {
            get { return "LevelTime"; }
        }

        public override void ProcessMiniLog(Player player, ProtoMiniLog miniLog) {
            if (miniLog.trials == null || miniLog.trials.Count == 0) {
                return;
            }
            Dictionary<string, List<float>> windows = LoadWindows(player);
            Push(windows, TIMES, miniLog.GetLevelTime() / miniLog.trials.Count, WINDOW);
            SaveWindows(player, windows);
        }

        public override PlayerAlertLevel GetAlertLevel(Player player) {
            List<float> times = GetWindow(LoadWindows(player), TIMES);
            if (times.Count < MIN_LEVELS) {
                return PlayerAlertLevel.NoAlert;
            }
            return LevelOf(Average(times), 15f, 10f, 6f, true);
        }
    }
}
