/*
 * Builds a picture-location game in which each trial names an item and the player must pick the
 * background whose hint text points to it. SetContent reads an item file and a background file
 * into lists, then CreateTrials picks the item targets and a pool of hinted backgrounds. Each
 * GetNextTrialInternal call then chooses a background for the next item and writes its hint into
 * the shared trial, with word forms, capitals and optional distractors filled in. Difficulty comes
 * from the player's saved progress value, which SetupAdaptation reads to size the round and
 * EndAdaptation moves up or down after it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using QuateVia;
using QuateVia.ingame;
using QuateVia.player;
using QuateVia.Protobuf.Logging;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace QuateVia.adaptation
{
	public class PictureLocationGameAdaptation : AdaptationBase
	{
		/// <summary>
		/// Starts at -1 until SetupAdaptation sets it. CreateTrials, called from SetContent, sizes
		/// the round from this value, so SetupAdaptation needs to run first; with -1 no backgrounds
		/// or trials are made.
		/// </summary>
		private int trialsLeft = -1;

		/// <summary>
		/// The trial being built: GetNextTrialInternal sets it and AddHint adds the background
		/// target and the text to it.
		/// </summary>
		private Trial trial;

		Dictionary<string, LocationItemCategory> categories = new Dictionary<string, LocationItemCategory>();
		List<LocationBackground> backgrounds = new List<LocationBackground>();

		private List<LocationItem> availableItems = new List<LocationItem>();
		private List<Trial> trials = new List<Trial>();
		private LocationBackground start;
		private LocationBackground distractors;

		/// <summary>
		/// Subsets chosen by CreateTrials for this round; both stay null until SetContent runs.
		/// </summary>
		private List<LocationItem>    usedItems;
		private List<LocationBackground> usedBackgrounds;

		private int trialIndex = 0;

		/// <summary>
		/// Saved per player, so it carries over between rounds; 0 marks a player who has not
		/// finished a round yet.
		/// </summary>
		public float ProgressIndex
		{
			get
			{
				return PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.PictureLocationGameIndex, 0.0f);
			}
			set
			{
				PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.PictureLocationGameIndex, value);
				Debug.Log("Progress at " + value);
			}
		}


		public LocationItem CurrentItem;
		public LocationBackground CurrentBack;


		public override Trial GetNextTrialInternal()
		{
			if (trialIndex >= trials.Count)
				return null;
			trial = trials[trialIndex];
			trialIndex++;

			string targetItem = trial.firstTarget.name;

			CurrentItem = null;
			// Looks the target up by name among all loaded items, since the trial only holds a
			// TrialItem carrying the name.
			foreach (LocationItem item in availableItems)
			{
				if (item.name == targetItem)
				{
					CurrentItem = item;
					break;
				}
			}

			// After shuffling, the loop keeps the last eligible background it passes but stops at
			// the first one with an empty slot. A free background therefore wins when one exists;
			// otherwise the last occupied one in shuffled order is used. The item's own current
			// background and usedUp backgrounds are never chosen.
			usedBackgrounds.Shuffle();
			LocationBackground needsBackground = null;
			foreach (var background in usedBackgrounds)
			{
				if (background.usedUp) continue;
				if (background.name == CurrentItem.CurrentlyOnBackground.name)
				{
					continue;
				}
				needsBackground = background;
				if (background.itemOnSlot == null)
					break;
			}
			if (needsBackground != null)
			{
				// At progress 0 or 1 an easy hint is used, with its OBJECT placeholder replaced by
				// the item's nominative form, unless the item is marked DONT_ALLOW_EASY.
				if (ProgressIndex <= 1.0f && CurrentItem.dontAllowEasy==false)
				{
					needsBackground.easyhints.Shuffle();
					string found = ProcessItemText(CurrentItem, needsBackground.easyhints[0], "OBJECT");
					string hint = needsBackground.easyhints[0].Replace("OBJECT", found);
					CurrentBack = needsBackground;
					return AddHint(needsBackground, hint);
				}
				else
				{
					needsBackground.hintLines.Shuffle();
					for (int i = 0; i < needsBackground.hintLines.Count; i++)
					{
						string line = needsBackground.hintLines[i];

						// Only lines that mention a category can describe an item. The first line
						// in shuffled order whose tag equals the item's category becomes the hint.
						int categoryIndex = line.IndexOf("CATEGORY_");
						if (categoryIndex < 0)
							continue;
						// The end scan starts ten characters past the tag start and stops at the
						// first character that is not a letter or digit: in "under CATEGORY_TOOL."
						// it reaches the dot, and the tag is CATEGORY_TOOL.
						int categoryEnd = categoryIndex + 10;
						for (int j = categoryEnd; j < line.Length; j++)
						{
							if (char.IsLetterOrDigit(line[j]) == false)
							{
								categoryEnd = j;
								break;
							}
						}
						string category = line.Substring(categoryIndex, categoryEnd - categoryIndex);
						if (CurrentItem.category == category)
						{
							// hint contains the category for item.
							WordForm form = WordForm.Nominative;
							// A form request is written as a letter and a colon right before the
							// tag, as in "G:CATEGORY_TOOL". The letter selects the word form, and
							// those two characters are cut from the line before the tag is
							// replaced.
							if (categoryIndex >= 2 && line[categoryIndex - 1] == ':')
							{
								// requested word form.
								char requestedForm = line[categoryIndex - 2];
								form = TempleGameAdaptation.ParseWordForm(requestedForm);
								if (form == WordForm.Unknown)
								{
									Debug.LogWarning("Unknown word form in " + line);
									form = WordForm.Nominative;
								}
								Debug.Log(" hintline: '" + line + "' -> ");
								line = line.Substring(0, categoryIndex - 2) + line.Substring(categoryIndex);
								Debug.Log(line);
							}
							string itemText = ProcessItemText(CurrentItem, line, category, form);
							Debug.Log("item text: " + itemText + ", word form: " + form);
							string hint = line.Replace(category, itemText);
							// The first character is capitalised in case the line opened with the
							// tag and the item text is lower case.
							hint = Char.ToUpperInvariant(hint[0]) + hint.Substring(1);

							// A distractor is only added to hints of at most one sentence, counted
							// by '.', '!' and '?' characters, so longer hints are left as they
							// are.
							int sentenceCount = 0;
							foreach (char c in hint)
							{
								if (c == '.' || c == '!' || c == '?')
									sentenceCount++;
							}

							if (sentenceCount <= 1)
							{
								hint = AddDistractor(CurrentItem, needsBackground, hint);
							}
							CurrentBack = needsBackground;
							return AddHint(needsBackground, hint);
						}
					}
				}
			}

			// Reached when no background is eligible or none of the chosen background's hint lines
			// names the item's category; the caller then gets null.
			Debug.LogError("Couldn't find a suitable place to locate " + targetItem);

			return null;
		}

		/// <summary>
		/// Returns the item's text in the requested form and capitalises it when a sentence ends
		/// just before the tag. The check looks two characters before the tag, expecting one space
		/// in between: in "Done. CATEGORY_TOOL is here" it finds '.', so the item text starts with
		/// a capital. If the tag is missing or sits within the first four characters, nothing
		/// changes.
		/// </summary>
		private static string ProcessItemText(LocationItem item, string hintline, string category_, WordForm form=WordForm.Nominative)
		{
			string itemText = item[form];
			// GetForm falls back to the nominative, so an equal result means the requested form
			// was never given.
			if (form != WordForm.Nominative && itemText.Equals(item[WordForm.Nominative]))
			{
				Debug.LogWarning("Word form " + form + " requested but item " + itemText + " doesn't have it!");
			}
			int pos = hintline.IndexOf(category_) - 1;
			if (pos > 2)
			{
				char c = hintline[pos - 1];
				if (c == '.' || c == '!' || c == '?')
				{
					itemText = Char.ToUpperInvariant(itemText[0]) + itemText.Substring(1);
				}
			}
			return itemText;
		}

		/// <summary>
		/// Changes the shared trial field. The hint becomes its text instruction, and the
		/// background is added as a target alongside the item that CreateTrials added.
		/// </summary>
		private Trial AddHint(LocationBackground possibleBack, string hint)
		{
			if (PlayerHandler.CurrentPlayer.progress.GetLetterCase() == ItemCase.Uppercase)
			{
				hint = hint.ToUpperInvariant();
			}
			trial.TextInstruction = hint;
			TrialItem backItem = new TrialItem(possibleBack.name, possibleBack.name);
			backItem.isTarget = true;
			trial.AddItem(backItem);
			return trial;
		}

		/// <summary>
		/// On the very first play (progress 0) the first START line is always shown; later plays
		/// pick randomly among the other lines.
		/// </summary>
		internal string GetIntroText()
		{
			string hint;
			if (ProgressIndex == 0)
			{
				hint = start.hintLines[0];
			}
			else
			{
				// The upper bound is exclusive, so index 0 is never chosen here; with only one
				// line, that line is used.
				hint = start.hintLines[start.hintLines.Count > 1 ? UnityEngine.Random.Range(1, start.hintLines.Count) : 0];
			}

			if (PlayerHandler.CurrentPlayer.progress.GetLetterCase() == ItemCase.Uppercase)
			{
				hint = hint.ToUpperInvariant();
			}

			return hint;
		}

		/// <summary>
		/// The chance of a distractor rises linearly with progress from 6 to 22: at 14 it is
		/// (14-6)/16 = 0.5, at 6 or below it never happens, and at 22 or above it always does. One
		/// of two kinds is then chosen with equal odds: a background pre or post line, or one of
		/// the item's own distractors placed before or after the hint at random.
		/// </summary>
		private string AddDistractor(LocationItem item, LocationBackground possibleBack, string hint)
		{
			int startProgress = 6;
			int endProgress = 22;
			float descance = (float)(ProgressIndex - startProgress) / (float)(endProgress - startProgress);

			if (Random.Range(0.0f, 1.0f) < descance)
			{
				// The integer Range excludes its upper bound, so this yields 0 or 1.
				int distractorType = Random.Range(0, 2);
				if (distractorType == 0)
				{
					int position = Random.Range(0, 2);
					if (position == 0)
					{
						if (possibleBack.postDistractors.Count > 0)
							hint = hint + " " + possibleBack.postDistractors[Random.Range(0, possibleBack.postDistractors.Count)];
					}
					else
					{
						if (possibleBack.preDistractors.Count > 0)
							hint = possibleBack.preDistractors[Random.Range(0, possibleBack.preDistractors.Count)] + " " + hint;
					}
				}
				if (distractorType == 1)
				{
					if (item.distractors.Count > 0)
					{
						int position = Random.Range(0, 2);
						if (position == 0)
						{
							hint = hint + " " + item.distractors[Random.Range(0, item.distractors.Count)];
						}
						else
						{
							hint = item.distractors[Random.Range(0, item.distractors.Count)] + " " + hint;
						}
					}
				}
			}
			return hint;
		}

		/// <summary>
		/// Both getters return the live lists built by CreateTrials, not copies.
		/// </summary>
		internal List<LocationBackground> GetBackgrounds()
		{
			return usedBackgrounds;
		}

		internal List<LocationItem> GetLocationItems()
		{
			return usedItems;
		}

		public override int GetTrialsLeft(bool includePracticeTrials = true)
		{
			return trialsLeft;
		}

		public override void SetupAdaptation()
		{
			// Progress only from game pass!
			if (PlayerHandler.IsPlayerSelected == false)
			{
				// The integer Range excludes 25, so the stored progress is 0 to 24.
				ProgressIndex = UnityEngine.Random.Range(0, 25);
			}

			int maxTrials = 10;
			// Two trials plus one per two progress steps, capped at ten: progress 7 gives 2 + 3 =
			// 5, and progress 16 or more gives 10.
			trialsLeft = Mathf.Min(maxTrials, 2 + (int)(ProgressIndex / 2.0f));

		}

		public override void EndAdaptation(ProtoMiniLog log, LevelResult result)
		{
			// Only passed or failed rounds change progress. The first finished round just moves it
			// from 0 to 1. After that, a round under 80% of the desired time with over 75% correct
			// raises it by one, and a round over 140% of that time or under 30% correct lowers it.
			// With a desired time of 100, 70 seconds at 80% correct goes up, and 150 seconds goes
			// down whatever the score.
			if (result == LevelResult.Passed || result == LevelResult.Failed)
			{
				if (ProgressIndex == 0)
				{
					// if the first play of games, set to one. 
					ProgressIndex = 1.0f;
				}
				else
				{

					float totalTime = log.GetTotalTrialTime();

					float correctness = 0.0f;
					if (log.trials.Count > 0)
						correctness = (float)log.GetCorrectTrialCount() / (float)log.trials.Count;

					if (totalTime < levelSettings.passSettings.desiredContentTime * 0.8f && correctness > 0.75f)
					{
						ProgressIndex++;
					}
					else if (totalTime > levelSettings.passSettings.desiredContentTime * 1.4f || correctness < 0.3f)
					{
						ProgressIndex--;
					}
				}
			}
		}

		public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
		{
			// Canceled trials don't count toward the round, and the counter never goes below zero.
			if (trialResult == TrialResult.Canceled)
			{
				return;
			}

			if (trialsLeft > 0)
			{
				trialsLeft--;
			}
		}

		public override void SetContent(IList<string> contentIn)
		{
			// Entries are "key=file" lines. Two passes load every items file before any
			// backgrounds file, whatever order the entries come in.
			for (int i = 0; i < contentIn.Count; i++)
			{
				string[] tmp = contentIn[i].Split('=');
				if (tmp[0].Equals("items"))
				{
					LoadItems(tmp[1]);
				}
			}

			for (int i = 0; i < contentIn.Count; i++)
			{
				string[] tmp = contentIn[i].Split('=');
				if (tmp[0].Equals("backgrounds"))
				{
					LoadBackgrounds(tmp[1]);
				}
			}

			CreateTrials();

		}

		/// <summary>
		/// Prefers, in list order, the first background with hint lines that is not yet in the
		/// round's pool, and adds it there. Once all of those are in use, it returns a random
		/// background without hint lines, or null if none exists.
		/// </summary>
		internal LocationBackground GetRandomBackground()
		{
			foreach (var bg in backgrounds)
			{
				if (bg.hintLines.Count > 0 && usedBackgrounds.Contains(bg) == false)
				{
					usedBackgrounds.Add(bg);
					return bg;
				}
			}
			backgrounds.Shuffle();
			foreach (var bg in backgrounds)
			{
				if (bg.hintLines.Count == 0)
					return bg;
			}
			Debug.LogError("Out of backgrounds");
			return null;
		}

		private void CreateTrials()
		{
			// Shuffling first makes both the background pool and the chosen items differ between
			// rounds.
			backgrounds.Shuffle();
			availableItems.Shuffle();

			usedItems = new List<LocationItem>();
			usedBackgrounds = new List<LocationBackground>();

			int backgroundIndex = 0;
			// The pool holds one and a half backgrounds per trial plus one, capped at 15: five
			// trials give (int)7.5 + 1 = 8. Only backgrounds with hint lines are taken, each at
			// most once through backgroundIndex, so the pool is smaller if too few exist.
			int backgroundCount = Mathf.Min(15, (int)(trialsLeft*1.5f) + 1);
			for (int i = 0; i < backgroundCount; i++)
			{
				LocationBackground background = null;
				for (int j = backgroundIndex; j < backgrounds.Count; j++)
				{
					background = backgrounds[j];
					if (background.hintLines.Count > 0)
					{
						backgroundIndex = j + 1;
						usedBackgrounds.Add(background);
						break;
					}
				}
			}

			// Each trial starts with just the item as a target; the background target and the hint
			// text are added later in GetNextTrialInternal.
			for (int i = 0; i < trialsLeft; i++)
			{
				usedItems.Add(availableItems[i]);

				var trial = new Trial();

				var locationItem = new TrialItem(availableItems[i].name, availableItems[i].name);
				locationItem.isTarget = true;
				trial.AddItem(locationItem);

				trials.Add(trial);
			}
		}

		/// <summary>
		/// Reads a line-based item list: blank and '#' lines are skipped, and syllable marks are
		/// removed unless the player has them on. A CATEGORY_ line opens a category and a '-' line
		/// starts an item in it. DONT_ALLOW_EASY, Pic:/P: and D: lines add to the latest item, so a
		/// category must come before its items and an item before its extra lines.
		/// </summary>
		private void LoadItems(string filename)
		{
			LocationItem currentItem = null;
			LocationItemCategory currentCategory = null;
			string currentCategoryTag = null;
			string tmp = ResourceList.Instance.GetText(filename);
			using (TextReader reader = new StringReader(tmp))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					string trimmed = line.Trim();
					if (trimmed.Length == 0 || trimmed.StartsWith("#"))
						continue;
					if (PlayerHandler.CurrentPlayer.progress.SyllableMarksOn() == false)
						trimmed = trimmed.Replace("·", string.Empty);


					if (trimmed.StartsWith("CATEGORY_"))
					{
						currentCategory = new LocationItemCategory(trimmed);
						currentCategoryTag = trimmed;
						categories[trimmed] = currentCategory;
					}
					else if (trimmed.StartsWith("DONT_ALLOW_EASY"))
					{
						currentItem.dontAllowEasy = true;
					}
					else if (trimmed.StartsWith("-"))
					{
						currentItem = new LocationItem(trimmed.Substring(1));
						currentCategory.items.Add(currentItem);
						availableItems.Add(currentItem);
						currentItem.category = currentCategoryTag;
					}
					else if (trimmed.StartsWith("Pic:"))
					{
						currentItem.pictures.Add(trimmed.Substring(4).Trim());
					}
					else if (trimmed.StartsWith("P:"))
					{
						currentItem.pictures.Add(trimmed.Substring(2).Trim());
					}
					else if (trimmed.StartsWith("D:"))
					{
						currentItem.distractors.Add(trimmed.Substring(2).Trim());
					}
				}
			}
		}

		/// <summary>
		/// Reads backgrounds the same way: a '-' line starts a background, and "-START" and
		/// "-DISTRACTORS" are kept apart from the selectable list. DPre:, DPost:, Easy:, Pic: and
		/// P: lines add to the current background, and every other line becomes a hint line. A P:
		/// line that contains CATEGORY_ stays a hint line, because a P: prefix can also request a
		/// word form before a tag.
		/// </summary>
		private void LoadBackgrounds(string filename)
		{
			LocationBackground currentBackground = null;

			string txt = ResourceList.Instance.GetText(filename);
			using (TextReader reader = new StringReader(txt))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					string trimmed = line.Trim();
					if (trimmed.Length != 0 && trimmed.StartsWith("#") == false)
					{
						if (PlayerHandler.CurrentPlayer.progress.SyllableMarksOn()==false)
							trimmed = trimmed.Replace("·", string.Empty);

						if (trimmed.StartsWith("-"))
						{
							string name_ = trimmed.Substring(1);
							currentBackground = new LocationBackground(name_);
							if (name_ == "START")
							{
								start = currentBackground;
							}
							else if (name_ == "DISTRACTORS")
							{
								distractors = currentBackground;
							}
							else
							{
								backgrounds.Add(currentBackground);
							}
						}
						else if (trimmed.StartsWith("DPre:"))
						{
							currentBackground.preDistractors.Add(trimmed.Substring("DPre:".Length).Trim());
						}
						else if (trimmed.StartsWith("DPost:"))
						{
							currentBackground.postDistractors.Add(trimmed.Substring("DPost:".Length).Trim());
						}
						else if (trimmed.StartsWith("Easy:"))
						{
							currentBackground.easyhints.Add(trimmed.Substring("Easy:".Length).Trim());
						}
						else if (trimmed.StartsWith("Pic:"))
						{
							currentBackground.pictures.Add(trimmed.Substring(4).Trim());
						}
						else if (trimmed.StartsWith("P:") && trimmed.Contains("CATEGORY_") == false)
						{
							currentBackground.pictures.Add(trimmed.Substring(2).Trim());
						}
						else
						{
							currentBackground.hintLines.Add(trimmed);
						}
					}
				}
			}
		}

		/// <summary>
		/// Calls to it only take effect when UNITY_EDITOR is defined. A missing form is spotted
		/// because GetForm returns the nominative in its place.
		/// </summary>
		[Conditional("UNITY_EDITOR")]
		private void VerifyItemWordForms(LocationItem item)
		{
			if (item != null)
			{
				if (item[WordForm.Genitive] == item[WordForm.Nominative])
				{
					Debug.LogWarning("Item " + item.name + " is missing genitive (G:) form!");
				}
				if (item[WordForm.Partitive] == item[WordForm.Nominative])
				{
					Debug.LogWarning("Item " + item.name + " is missing partitive (P:) form!");
				}
				if (item[WordForm.Elative] == item[WordForm.Nominative])
				{
					Debug.LogWarning("Item " + item.name + " is missing elative (E:) form!");
				}
				if (item[WordForm.Accusative] == item[WordForm.Nominative])
				{
					Debug.LogWarning("Item " + item.name + " is missing A: form!");
				}
			}
		}

		[Conditional("UNITY_EDITOR")]
		private void VerifyContainsAllCategories(LocationBackground current)
		{
			if (current != start && current != distractors && current.hintLines.Count > 0)
			{
				foreach (string key in categories.Keys)
				{
					bool hasCategory = false;
					for (int i = 0; i < current.hintLines.Count; i++)
					{
						if (current.hintLines[i].Contains(key))
						{
							hasCategory = true;
							break;
						}
					}
					if (hasCategory == false)
					{
						Debug.LogError(current.name + " doesn't contain hint for category " + key);
					}
				}
			}
		}

		public override bool IsTrialDifficultySupported()
		{
			return false;
		}

		/// <summary>
		/// One background and its text. Hint lines name a category tag, easy hints use OBJECT, and
		/// pre and post distractors are extra sentences. itemOnSlot is the item currently placed on
		/// it, kept in step by LocationItem.CurrentlyOnBackground.
		/// </summary>
		public class LocationBackground
		{
			public string name;
			public List<string> preDistractors = new List<string>();
			public List<string> postDistractors = new List<string>();
			public List<string> hintLines = new List<string>();

			internal List<string> pictures = new List<string>();
			internal List<string> easyhints = new List<string>();
			public LocationItem itemOnSlot;
			internal bool usedUp;

			public LocationBackground(string name)
			{
				this.name = name;
			}

		}

		public class LocationItem
		{
			public string name;
			public string category;
			public List<string> distractors = new List<string>();
			
			internal List<string> pictures = new List<string>();
			
			private string[] wordForms;
			private LocationBackground currentlyOnBackground;
			internal bool dontAllowEasy;

			/// <summary>
			/// Reads a comma-separated list of word forms. An entry such as "G:word" sets the form
			/// named by its letter, and unknown letters are logged and skipped. An unprefixed entry
			/// takes the form matching its position, so two plain words fill slots 0 and 1. The
			/// item's name is whatever ends up in slot 0.
			/// </summary>
			public LocationItem(string itemLine)
			{
				string[] tmp = TempleGameAdaptation.SplitWithQuotes(TempleGameAdaptation.COMMA_SEPARATED, itemLine);

				wordForms = new string[8];
				for (int i = 0; i < tmp.Length; i++)
				{
					string word = tmp[i];
					int colonIndex = word.IndexOf(':');
					if (colonIndex > 0)
					{
						// case declaration with letter.
						char form = word[colonIndex - 1];
						string text = word.Substring(colonIndex + 1);
						WordForm wordForm = TempleGameAdaptation.ParseWordForm(form);
						if (wordForm == WordForm.Unknown)
						{
							Debug.LogError("Unknown item prefix " + form + " in " + word + "!");
							continue;
						}
						else
						{
							this[wordForm] = text;
						}
					}
					else
					{
						// case infer.
						WordForm form = (WordForm)i;
						// An unprefixed entry at a position past the last form stops the parse
						// with a warning.
						if (form == WordForm.NUM_FORMS)
						{
							Debug.LogWarning("Too many word forms given in line " + itemLine + ", word: " + word);
							break;
						}
						this[form] = word;
					}
				}
				name = wordForms[0];
			}

			public LocationBackground CurrentlyOnBackground
			{
				set
				{
					// Frees the old background's slot before claiming the new one, so the old
					// background no longer points to this item.
					if (currentlyOnBackground != null)
					{
						currentlyOnBackground.itemOnSlot = null;
					}
					currentlyOnBackground = value;
					currentlyOnBackground.itemOnSlot = this;
				}
				get
				{
					return currentlyOnBackground;
				}
			}

			public string GetForm(WordForm form)
			{
				// A missing ElativePlural falls back to Elative, and any missing form then falls
				// back to the nominative: an item given only "saw" returns "saw" for every form.
				if(form == WordForm.ElativePlural && String.IsNullOrEmpty(wordForms[(int)form]))
				{
					// default to singular elative
					form = WordForm.Elative;
				}
				if (wordForms.Length < (int)form || String.IsNullOrEmpty(wordForms[(int)form]))
				{
					return wordForms[(int)WordForm.Nominative];
				}
				return wordForms[(int)form];
			}

			public void SetForm(WordForm form, string text)
			{
				wordForms[(int)form] = text;
			}

			public string this[WordForm form] {
				get{ return GetForm(form);}
				set{SetForm(form, value); }
			}

		}

		private class LocationItemCategory
		{
			internal List<LocationItem> items = new List<LocationItem>();

			public LocationItemCategory(string name)
			{
			}
		}
	}
}
