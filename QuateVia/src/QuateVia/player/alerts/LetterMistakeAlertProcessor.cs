using System.Collections.Generic;
using QuateVia.Protobuf.Logging;

namespace QuateVia.player.alerts {
    /// <summary>
    /// Alerts when the player keeps mistaking letters of the letter screen: a letter is a
    /// problem when at least half of its last WINDOW answers (at least MIN_TRIALS of them) were
    /// wrong. Three or more problem letters is a high alert, two medium and one low.
    /// </summary>
    public class LetterMistakeAlertProcessor : BaseAlertProcessor {
        public const int WINDOW = 10;
        public const int MIN_TRIALS = 5;

        private readonly HashSet<string> letters = new HashSet<string>();

        public LetterMistakeAlertProcessor(string[] letters) {
            if (letters != null) {
                foreach (string letter in letters) {
                    this.letters.Add(letter.Trim().ToLowerInvariant());
                }
            }
        }

        public override string AlertName {
            get { return "LetterMistake"; }
        }

        public override void ProcessMiniLog(Player player, ProtoMiniLog miniLog) {
            Dictionary<string, List<float>> windows = LoadWindows(player);
            foreach (ProtoMiniLogTrial trial in miniLog.trials) {
                string target = trial.target == null ? null : trial.target.Trim().ToLowerInvariant();
                if (target != null && letters.Contains(target)) {
                    Push(windows, target, trial.answerWasCorrect ? 0f : 1f, WINDOW);
                }
            }
            SaveWindows(player, windows);
        }

        public override PlayerAlertLevel GetAlertLevel(Player player) {
            int problemLetters = 0;
            foreach (List<float> mistakes in LoadWindows(player).Values) {
                if (mistakes.Count >= MIN_TRIALS && Average(mistakes) >= 0.5f) {
                    problemLetters++;
                }
            }
            return LevelOf(problemLetters, 3f, 2f, 1f, true);
        }
    }
}
