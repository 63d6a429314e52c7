using System;
using System.Collections.Generic;
using QuateVia.Protobuf.Logging;

namespace QuateVia.player.alerts {
    /// <summary>
    /// Alerts when the player cannot tell sound durations apart: of the last WINDOW answers in
    /// auditory duration levels (levels whose name has "duration" in it), at least MIN_TRIALS
    /// of them, under 60 % correct is a high alert, under 70 % medium and under 80 % low.
    /// </summary>
    public class AuditoryDurationAlertProcessor : BaseAlertProcessor {
        public const int WINDOW = 20;
        public const int MIN_TRIALS = 8;
        private const string ANSWERS = "answers";

        public override string AlertName {
            get { return "AuditoryDuration"; }
        }

        public override void ProcessMiniLog(Player player, ProtoMiniLog miniLog) {
            if (miniLog.levelName == null || miniLog.levelName.IndexOf("duration", StringComparison.OrdinalIgnoreCase) < 0) {
                return;
            }
            Dictionary<string, List<float>> windows = LoadWindows(player);
            foreach (ProtoMiniLogTrial trial in miniLog.trials) {
                Push(windows, ANSWERS, trial.answerWasCorrect ? 1f : 0f, WINDOW);
            }
            SaveWindows(player, windows);
        }

        public override PlayerAlertLevel GetAlertLevel(Player player) {
            List<float> answers = GetWindow(LoadWindows(player), ANSWERS);
            if (answers.Count < MIN_TRIALS) {
                return PlayerAlertLevel.NoAlert;
            }
            return LevelOf(Average(answers), 0.6f, 0.7f, 0.8f, false);
        }
    }
}
