using QuateVia.adaptation;
using QuateVia.game;
using TMPro;
using UnityEngine;

namespace QuateVia.ingame.scorebar {
    /// <summary>
    /// The level's score meter (ScoreMeterType.RADIAL) in its plainest form: the trials done and
    /// the trials right, each out of the trials done and left (a trial cancelled as the level ends
    /// is not counted). A level whose meter type is NONE (or GAME_DEFAULT in a game whose
    /// uiSettings.ScoreMeterType is NONE) shows none.
    /// </summary>
    public class RadialScoreBar : MonoBehaviour, ScoreBarSystem {
        [SerializeField] private TMP_Text doneText;
        [SerializeField] private TMP_Text rightText;

        private int trialCount;
        private int trialsDone;
        private int trialsRight;

        public void Initialize(ScoreMeterType scoreMeterType, int trialCount, ScoreMeterProgressType progressType) {
            if (scoreMeterType == ScoreMeterType.GAME_DEFAULT) {
                scoreMeterType = GameSettings.uiSettings.ScoreMeterType;
            }
            gameObject.SetActive(scoreMeterType == ScoreMeterType.RADIAL);
            this.trialCount = trialCount;
            trialsDone = 0;
            trialsRight = 0;
            Show();
        }

        public void EndTrial(TrialResult result, bool isMultipleChoiseTrial, TrialCorrectFeedback correctFeedback, TrialWrongFeedback wrongFeedback, int trialsLeft) {
            if (result == TrialResult.Canceled) {
                return;
            }
            trialsDone++;
            if (result == TrialResult.CorrectOnFirst) {
                trialsRight++;
            }
            trialCount = trialsDone + trialsLeft;
            Show();
        }

        public void CorrectClick(TrialResult trialResultBefore, TrialResult trialResultAfter, bool isMultipleChoiseTrial) {
        }

        public void WrongClick(TrialResult trialResultBefore, TrialResult trialResultAfter, bool isMultipleChoiseTrial) {
        }

        public void UndeterminedTrial() {
        }

        public void LevelFinished() {
        }

        public bool scoreBarActsAsReplayButton {
            get { return false; }
        }

        public void PlayVictorySequence() {
        }

        private void Show() {
            doneText.text = trialsDone + "/" + trialCount;
            rightText.text = trialsRight + "/" + trialCount;
        }
    }
}
