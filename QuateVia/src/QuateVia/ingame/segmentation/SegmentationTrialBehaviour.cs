/*
 * Plays a segmentation trial's end animation, skipping it on cancel, then holds in
 * HideTrialItemsAfterDelay until the task's continue step.
 */
using System.Collections;

namespace QuateVia.ingame.segmentation
{
    public class SegmentationTrialBehaviour : TextClickingTrialBehaviour
    {
        protected override IEnumerator PlayTrialEndAnimationRoutine()
        {
            if (baseModule.trialResult == TrialResult.Canceled)
                yield break;

            // Spaces are revealed only for a first-try success with correct-trial feedback
            // enabled.
            var showCorrect = baseModule.trialResult == TrialResult.CorrectOnFirst
                ? feedback.HasCorrectTrialFeedback
                : false;
            if (showCorrect)
            {
                ((SegmentationTask) baseModule).ShowSmokePuffs();
            }

            yield return StartCoroutine(baseModule.HideTrialItemsAfterDelay(showCorrect, 0.66f));
        }
    }
}
