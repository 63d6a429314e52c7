/*
 * Runs grouped-set trials as a letter-sound test and, when the level sets storeKnowledge, reports
 * each trial's target answer to the current player's letter knowledge.
 */
using System.Collections.Generic;
using QuateVia.ingame;

namespace QuateVia.adaptation
{
    /// <summary>
    /// The letter-sound test: each line "letter | distractors" is one trial, shuffled when
    /// shuffle is set. With storeKnowledge each answer updates the player's known letters.
    /// </summary>
    public class LetterSoundTestAdaptation : GroupedSetsAdaptation
    {
        public new enum AdaptationParams
        {
            [Template(typeof(bool))] shuffle,
            [Template(typeof(bool))] storeKnowledge,
        }

        private bool storeKnowledge;

        public override void SetupAdaptation()
        {
            base.SetupAdaptation();
            // Both options default to false, so without shuffle the sets keep their written order.
            fixedOrder = !levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.shuffle, false);
            storeKnowledge = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.storeKnowledge, false);
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            // Only a right first answer or a wrong one is recorded; any other result leaves the
            // knowledge unchanged.
            if (storeKnowledge && currentTrial != null && currentTrial.firstTarget != null &&
                (trialResult == TrialResult.CorrectOnFirst || trialResult == TrialResult.Wrong))
            {
                // The target's plain text, without rich-text tags, is the item recorded.
                CurrentPlayerKnowledge.SetItemKnown(currentTrial.firstTarget.PlainText, trialResult == TrialResult.CorrectOnFirst);
            }
            base.TrialFinished(trialResult, answerClickedTimes);
        }
    }
}
