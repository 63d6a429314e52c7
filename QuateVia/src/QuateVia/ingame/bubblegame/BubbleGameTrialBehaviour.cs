/*
 * Scores a bubble trial from the click counters, rates it correct when at least 70% of correct,
 * wrong and missed events are correct clicks, and raises gravity for the next trial after a pass.
 * The end routine waits until the remaining bubbles in BubbleGame have been popped.
 */
using QuateVia.adaptation;
using UnityEngine;

namespace QuateVia.ingame.bubblegame
{
	public class BubbleGameTrialBehaviour : BaseTrialBehaviour
	{
		/// <summary>
		/// Gravity saved after the last passed trial; a pass restarts from this value rather than
		/// from gravity changed by clicks during the trial.
		/// </summary>
		internal Vector2 LastTrialGravity { get; set; }

		private BubbleGameItemBehaviour bubbleItemBehaviour;
		private WaitForSeconds trialEndWait;

		protected override void Start()
		{
			base.Start();

			bubbleItemBehaviour = baseModule.itemBehaviour as BubbleGameItemBehaviour;
			trialEndWait = new WaitForSeconds(defaultTrialDelay);
		}

		protected internal override void EndTrial()
		{
			int totalClicks = bubbleItemBehaviour.CorrectClicks + bubbleItemBehaviour.WrongClicks + bubbleItemBehaviour.MissedTargets;
			// For example, 7 correct, 2 wrong and 1 missed give 7/10 = 0.7, which passes; with no
			// events the share is 0.
			float click_percentage = totalClicks > 0 ? (float) bubbleItemBehaviour.CorrectClicks / totalClicks : 0f;

			int maxMistakesPerItem = baseModule.currentLevel.settings.passSettings.maxMistakesPerItem;
			if (maxMistakesPerItem > 0)
			{
				// If current target has already had too many mistakes, discard this trial
				TrialItem target = baseModule.activeTrial.firstTarget;
				if (target != null)
				{
					int itemMistakesBefore;
					baseModule.itemMistakes.TryGetValue(target.loggingName, out itemMistakesBefore);
					if (itemMistakesBefore > maxMistakesPerItem)
					{
						// A negative share forces a Wrong result whatever the clicks were.
						click_percentage = -1f;
						Debug.Log(" - too many mistakes on " + target.name
						          + ", " + itemMistakesBefore + " > " + maxMistakesPerItem);
					}
				}
			}
			
			if (click_percentage >= 0.7f)
			{
				Physics2D.gravity = LastTrialGravity;
				// Adds 10% of the current gravity, for example 0.2 to 0.22, still clamped by
				// ChangeGravity.
				BubbleGame.ChangeGravity(Physics2D.gravity.y * 0.1f);
				LastTrialGravity = Physics2D.gravity;
			}

			baseModule.trialResult = click_percentage >= 0.7f ? TrialResult.CorrectOnFirst : TrialResult.Wrong;
			if (baseModule.trialResult == TrialResult.CorrectOnFirst)
			{
				baseModule.scoreBar.CorrectClick(TrialResult.Undetermined, TrialResult.CorrectOnFirst);
			}
			else
			{
				baseModule.scoreBar.WrongClick(TrialResult.Undetermined, TrialResult.Wrong);
			}

			print("CORRECT PERCENTAGE: " + click_percentage + ", trial -> " + baseModule.trialResult + ", trial result before: " + baseModule.trialResultBefore
			      + "\nCorrect: " + bubbleItemBehaviour.CorrectClicks
			      + ", wrong: " + bubbleItemBehaviour.WrongClicks
			      + ", missed: " + bubbleItemBehaviour.MissedTargets);

			baseModule.trialSoundEngine.ClearQueue(true);
			base.EndTrial();
			// Counters are cleared after base.EndTrial, so they still hold this trial's values
			// while it runs.
			bubbleItemBehaviour.ResetCounters();
		}

		protected override System.Collections.IEnumerator PlayTrialEndAnimationRoutine()
		{
			// trialAnimPlaying is held by BubbleGame's remove routine until every bubble has been
			// popped.
			while (trialAnimPlaying)
			{
				yield return null;
			}

			yield return trialEndWait;

			// Final cleanup
			if (baseModule.trialResult == TrialResult.Canceled)
			{
				yield return StartCoroutine(baseModule.HideTrialItemsAfterDelay(true, 0.66f));
			}
		}
	}
}
