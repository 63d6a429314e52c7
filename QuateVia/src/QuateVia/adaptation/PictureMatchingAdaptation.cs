/*
 * Runs a picture-matching round: each content line becomes a TrialItem, and every trial shows all
 * items, shuffled, with one target the player must pick. An item stops being asked once it has
 * been answered right on the first try correctPerItemNeeded times, and the round ends when no item
 * remains. SetContent uses the letter case and per-item count that SetupAdaptation reads, so those
 * take effect only if SetupAdaptation runs first.
 */
using System;

using System.Collections;
using System.Collections.Generic;
using QuateVia.ingame;
using UnityEngine;
using UnityEngine.UI;
using QuateVia;

namespace QuateVia.adaptation
{
	public class PictureMatchingAdaptation : AdaptationBase
	{
		public enum AdaptationParams
		{
			[Template(typeof(int))] correctPerItemNeeded,
		}

		protected List<TrialItem> items = new List<TrialItem>();
		/// <summary>
		/// Counts first-try correct answers per item name; items that share a name share a count.
		/// </summary>
		protected Dictionary<string, int> correctCounts = new Dictionary<string, int>();
		protected int correctPerItemNeeded = 3;
		private TrialItem target;
		private TargetSelector targetSelector = new TargetSelector();
		ItemCase trialItemCase;

		System.Random rand = new MersenneTwister();
		private int trialsLeft = 0;

		public PictureMatchingAdaptation()
		{
		}

		public override Trial GetNextTrialInternal()
		{
			// create list of possible answers. If item answer count is ready, remove it from this list.
			List<TrialItem> stillCanAsk = new List<TrialItem>(items);
			// Walks backwards so that RemoveAt doesn't shift entries still to be checked.
			for (int i = stillCanAsk.Count - 1; i >= 0; i--)
			{
				TrialItem item = stillCanAsk[i];
				if (correctCounts[item.name] >= correctPerItemNeeded)
				{
					stillCanAsk.RemoveAt(i);
				}
			}
			// check if game is finished.
			if (stillCanAsk.Count <= 0)
			{
				// no trials - finish game.
				return null;
			}
			// start a new trial
			Trial trial = new Trial();

			target = targetSelector.GetTarget(stillCanAsk, this.rand).Clone();
			target.InitItemSound();
			target.isTarget = true;
			trial.AddItem(target);

			// Every other item is added as a clone, so each trial gets fresh copies; items with
			// the target's name are left out.
			for (int i = 0; i < items.Count; i++)
			{
				if (items[i].name.Equals(target.name))
					continue;
				trial.AddItem(items[i].Clone());
			}

			trial.Items.Shuffle();

			return trial;
		}

		public override int GetTrialsLeft(bool includePracticeTrials = true)
		{
			return trialsLeft;
		}

		public override void SetContent(IList<string> content)
		{
			correctCounts.Clear();
			items.Clear();
			
			if(content!=null)
				items = (List<TrialItem>)ParseItemList(content);

			foreach (TrialItem item in items)
			{
				correctCounts[item.name] = 0;
			}
			// The lowest number of trials, reached if every answer is right the first time: 4
			// items needing 3 each give 12.
			trialsLeft= items.Count*correctPerItemNeeded;
		}

		public override void SetupAdaptation()
		{
			correctPerItemNeeded = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.correctPerItemNeeded, correctPerItemNeeded);
			trialItemCase = player.PlayerHandler.CurrentPlayer.progress.GetLetterCase();
		}

		public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
		{
			// Only first-try correct answers count, so a missed item keeps coming back and the
			// round grows longer.
			if (trialResult == TrialResult.CorrectOnFirst)
			{
				correctCounts[target.name]++;
				trialsLeft--;
			}
		}

		internal protected override IList<TrialItem> ParseItemList(IList<string> content)
		{
			if (content == null)
				return null;

			List<TrialItem> ret = new List<TrialItem>(content.Count);
			ItemCase currentItemCase = trialItemCase;
			
				for (int i = 0; i < content.Count; i++)
				{
					TrialItem ti = ParsePictureMatchingItem(content[i], currentItemCase, levelSettings.trialSettings.soundFolder);
					if (ti != null)
					{
						ret.Add(ti);
					}
				}
			return ret;
		}

		private TrialItem ParsePictureMatchingItem(string s, ItemCase itemCase, string soundFolder)
		{
			s = s.Trim();
			// Blank lines and lines starting with ';' or '//' are skipped. Text ends at a closing
			// quote or at the first space or tab: "scissors image=scissors.png" gives the text
			// scissors and takes the image from its image= tag.
			if (s.StartsWith(";") || s.StartsWith("//") || s.Length == 0)
				return null;

			// item may have text and sometimes image attached.

			// example: scissors image=scissors.png

			// if you need to call text with more than one word, quote it: "quoted text" image=quox.png
			// unquoted text: text and image is separated by tab or whitespace.

			int nameIndex = 0;
			int textEnd = -1;
			if (s.StartsWith("\""))
			{
				nameIndex = 1;
				textEnd = s.IndexOf('"', 1);
			}
			else
			{
				textEnd = s.IndexOf(' ');
				int tabIndex = s.IndexOf('\t');
				if (tabIndex >= 0 && (textEnd < 0 || tabIndex < textEnd))
				{
					textEnd = tabIndex;
				}
			}
			if (textEnd < 0)
			{
				textEnd = s.Length;
			}

			string text = s.Substring(nameIndex, textEnd - nameIndex);
			string soundText = text;
			// Only the displayed text changes case; the sound name and the default image name keep
			// the line's own spelling.
			switch (itemCase)
			{
				case ItemCase.Normal:
				case ItemCase.SecondaryNormal:
					break;
				case ItemCase.Lowercase:
					text = text.ToLower();
					break;
				case ItemCase.Uppercase:
					text = text.ToUpper();
					break;
			}

			PictureMatchingGame.MatchingItemType itemType = levelSettings.moduleSettings.GetModuleParam<PictureMatchingGame.MatchingItemType>
					(PictureMatchingGame.ModuleParams.ItemType, PictureMatchingGame.MatchingItemType.TextAndImage);

			string folder = GetFolder(levelSettings.trialSettings.imageFolder);

			// The soundFolder argument is replaced by the level setting here, and the default
			// "sound/" folder gets a picturematching subfolder.
			soundFolder = GetFolder(levelSettings.trialSettings.soundFolder);
			if (soundFolder.EqualsIgnoreCase("sound/"))
			{
				soundFolder += "picturematching/";
			}

			string itemImage;
			if (s.Contains("image="))
			{
				itemImage = folder + GetTag("image", ref s);
			}
			else
			{
				itemImage = itemType!= PictureMatchingGame.MatchingItemType.Text ? folder + soundText : null;
			}

			string presetSound = soundFolder + soundText;

			return new TrialItem(text, text, itemImage) { SoundFolder = soundFolder, presetSoundName= presetSound };
		}

		/// <summary>
		/// Ensures one trailing slash: "img" becomes "img/", and "img/" is unchanged.
		/// </summary>
		private static string GetFolder(string folder)
		{
			if (!folder.EndsWith("/"))
			{
				folder += "/";
			}
			return folder;
		}
	}
}
