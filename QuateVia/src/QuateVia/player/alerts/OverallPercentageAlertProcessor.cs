using System.Collections.Generic;
using QuateVia.Protobuf.Logging;

namespace QuateVia.player.alerts {
    /// <summary>
    /// Alerts when the player answers too few of its recent trials correctly: of the last
    /// WINDOW answers (at least MIN_TRIALS of them), under 50 % correct is a high alert, under
    /// 65 % medium and under 80 % low.
    /// </summary>
    public class OverallPercentageAlertProcessor : BaseAlertProcessor {
        public const int WINDOW = 100;
        public const int MIN_TRIALS = 20;
        private const string ANSWERS = "answers";

        public override string AlertName {
            get { return "OverallPercentage"; }
        }

        public override void ProcessMiniLog(Player player, ProtoMiniLog miniLog) {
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
            return LevelOf(Average(answers), 0.5f, 0.65f, 0.8f, false);
        }
    }
}
