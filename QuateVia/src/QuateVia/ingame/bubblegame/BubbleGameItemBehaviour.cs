/*
 * Counts correct clicks, wrong clicks and missed targets for the current bubble trial, passes each
 * click on to BubbleGame for its effects, and keeps the trial open for as long as the player keeps
 * clicking. BubbleGameTrialBehaviour reads the counters when the trial ends and then resets them.
 */
using QuateVia.game;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame.bubblegame
{
	public class BubbleGameItemBehaviour : BaseItemBehaviour
	{
		public int CorrectClicks { get; set; }
		public int WrongClicks { get; set; }
		/// <summary>
		/// Incremented by BubbleGame.Update when a target bubble leaves the top of the screen.
		/// </summary>
		public int MissedTargets { get; set; }

		private BubbleGame game;

		protected override void Awake()
		{
			base.Awake();
			game = (BubbleGame) baseModule;
		}

		internal void ResetCounters()
		{
			MissedTargets = WrongClicks = CorrectClicks = 0;
		}

		protected internal override void CorrectItemClicked(GameObject item)
		{
			BaseTrialObject trialObject = item.GetComponent<BaseTrialObject>();
			// Clicking is disabled before the game reacts, so a bubble on its way to the funnel
			// cannot be counted twice.
			SetCanClickItem(trialObject, false);
			item.SetClickable(false);

			game.ItemClicked(item, true);
			HandleCorrectAnswer(trialObject);
			CorrectClicks++;
		}

		protected override void MarkSelectedItem(BaseTrialObject trialObject)
		{
			BubbleTrialObject bubble = trialObject as BubbleTrialObject;
			// Recolours the selected bubble with the highlight sprite and the correct colour, and
			// turns off any gradient so the white text shows.
			bubble.IgnoreDisabledGreyout = true;
			bubble.BackSprite = game.highlightedBubbleSprite;
			bubble.BackSpriteColor = game.correctBubbleColor;
			bubble.text.color = Color.white;
			bubble.text.enableVertexGradient = false;
		}

		protected internal override void WrongItemClicked(GameObject item)
		{
			game.ItemClicked(item, false);
			HandleWrongAnswer(item);
			WrongClicks++;
		}

		/// <summary>
		/// Left empty because BubbleGame.ItemClicked already bursts and removes the wrong bubble.
		/// </summary>
		protected override void HandleWrongAnswer(GameObject clickedObject)
		{
			// Do nothing, the wrong object is removed automatically
		}

		public override bool HasMoreCorrectAnswers()
		{
			// NOTE: Always return true, because the user may click bubbles as long as they try
			return true;
		}
	}
}
