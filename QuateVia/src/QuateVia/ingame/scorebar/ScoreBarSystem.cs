/*
 * Contract for a trial score bar. Initialize takes the meter type, trial count and progress type.
 * Further calls report each correct or wrong click, each trial end, an undetermined trial and the
 * end of the level, and play a victory sequence.
 */
using QuateVia.adaptation;
using QuateVia.levels;

namespace QuateVia.ingame.scorebar {
    public interface ScoreBarSystem {
        void Initialize(ScoreMeterType scoreMeterType, int trialCount, ScoreMeterProgressType progressType);
        void EndTrial(TrialResult result, bool isMultipleChoiseTrial, TrialCorrectFeedback correctFeedback, TrialWrongFeedback wrongFeedback, int trialsLeft);
        void CorrectClick(TrialResult trialResultBefore, TrialResult trialResultAfter, bool isMultipleChoiseTrial);
        void WrongClick(TrialResult trialResultBefore, TrialResult trialResultAfter, bool isMultipleChoiseTrial);
        void UndeterminedTrial();
        void LevelFinished();

        bool scoreBarActsAsReplayButton { get; }
        void PlayVictorySequence();
    }
}
