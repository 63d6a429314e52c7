using System.Collections.Generic;
using QuateVia.adaptation.dimension;
using QuateVia.adaptation.generaldimension;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.Protobuf.Logging;

namespace QuateVia.adaptation
{
    /// <summary>
    /// Chooses the trials of a level from its content and adapts to the answers. A mini-game
    /// asks GetNextTrial until it returns null, reports each answer (PlayerSelectedAnswer) and
    /// each trial's end (TrialFinished), and calls EndAdaptation when the level ends.
    /// Subclasses give the content parsing, the trial choice and the trials left.
    /// </summary>
    public abstract class AdaptationBase
    {
        public LevelSettings levelSettings;
        public GameLevel level;
        /// <summary>The trial last returned by GetNextTrial.</summary>
        public Trial currentTrial;
        public int trialsStarted;
        public int correctTrials;
        public int wrongTrials;
        /// <summary>Answers given in the level, right ones and wrong ones.</summary>
        public int correctAnswers;
        public int wrongAnswers;
        protected System.Random random = new System.Random();
        /// <summary>False leaves the items of new trials without sounds.</summary>
        protected bool playItemSounds = true;

        /// <summary>
        /// The adaptation that the level's settings name, set up with the level's content. Types
        /// without a class of their own play as the closest one: the grouped-set family for
        /// content in fixed trials, PseudoRandomAdaptation for a pool of items.
        /// </summary>
        public static AdaptationBase CreateAdaptation(GameLevel level)
        {
            AdaptationBase adaptation = CreateAdaptation(level.settings.adaptationSettings.adaptation);
            adaptation.Init(level);
            return adaptation;
        }

        public static AdaptationBase CreateAdaptation(AdaptationType type)
        {
            switch (type)
            {
                case AdaptationType.PictureMatchingAdaptation:
                    return new PictureMatchingAdaptation();
                case AdaptationType.PictureLocationGame:
                    return new PictureLocationGameAdaptation();
                case AdaptationType.TempleGameAdaptation:
                    return new TempleGameAdaptation();
                case AdaptationType.DimensionAdaptation:
                case AdaptationType.SpelEttDimensionAdaptation:
                    return new DimensionAdaptation();
                case AdaptationType.GeneralDimensionAdaptation:
                    return new GeneralDimensionAdaptation();
                case AdaptationType.SentenceAdaptation:
                    return new SentenceAdaptation();
                case AdaptationType.LetterSoundTestAdaptation:
                    return new LetterSoundTestAdaptation();
                case AdaptationType.WordFormingAdaptation:
                case AdaptationType.AuditoryDurationWritingAdaptation:
                case AdaptationType.WritingMissingPartAdaptation:
                    return new WordFormingAdaptation();
                case AdaptationType.StoryAdaptation:
                case AdaptationType.StoryDemoAdaptation:
                case AdaptationType.JoinDemoAdaptation:
                case AdaptationType.SentenceFormingAdaptation:
                    return new GroupedSetsAdaptation(true);
                case AdaptationType.GroupedSetsAdaptation:
                case AdaptationType.FreestyleFormingAdaptation:
                case AdaptationType.FlashingWordsAdaptation:
                case AdaptationType.MemorySpanTaskAdaptation:
                case AdaptationType.MemoryGameAdaptation:
                case AdaptationType.AuditoryDetection:
                case AdaptationType.SoundAssemblyAdaptation:
                case AdaptationType.CookingGameAdaptation:
                    return new GroupedSetsAdaptation();
                default:
                    return new PseudoRandomAdaptation();
            }
        }

        /// <summary>
        /// Takes the level's settings, then SetupAdaptation reads the parameters and SetContent
        /// the level's content, in that order.
        /// </summary>
        public virtual void Init(GameLevel level)
        {
            this.level = level;
            levelSettings = level.settings;
            SetupAdaptation();
            SetContent(level.contentRawData);
        }

        /// <summary>Reads the adaptation's parameters from levelSettings.</summary>
        public virtual void SetupAdaptation()
        {
        }

        /// <summary>Takes the level's raw content lines.</summary>
        public abstract void SetContent(IList<string> content);

        /// <summary>The next trial, or null when the level has no more.</summary>
        public abstract Trial GetNextTrialInternal();

        public abstract int GetTrialsLeft(bool includePracticeTrials = true);

        /// <summary>
        /// The next trial with the level's item case applied and the practice flag set, or null
        /// when the level is over (no trial left, or the level's trial count is reached).
        /// </summary>
        public Trial GetNextTrial()
        {
            int limit = TrialLimit;
            int counted = levelSettings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding ? correctTrials : trialsStarted;
            if (limit > 0 && counted >= limit)
            {
                currentTrial = null;
                return null;
            }
            Trial trial = GetNextTrialInternal();
            if (trial != null)
            {
                trial.practiceTrial = trialsStarted < levelSettings.adaptationSettings.practiceTrialsInBeginning;
                ApplyItemCase(trial);
                trialsStarted++;
            }
            currentTrial = trial;
            return trial;
        }

        /// <summary>
        /// The most trials the level plays: the trial count when set, else the maximum count;
        /// 0 for no limit.
        /// </summary>
        protected virtual int TrialLimit
        {
            get
            {
                int count = levelSettings.adaptationSettings.trialCount;
                return count > 0 ? count : levelSettings.adaptationSettings.maximumTrialCount;
            }
        }

        private void ApplyItemCase(Trial trial)
        {
            ItemCase itemCase = levelSettings.itemSettings.overrideItemCase;
            if (itemCase == ItemCase.NONE && levelSettings.itemSettings.allowChangeItemCase &&
                PlayerHandler.CurrentPlayer != null && PlayerHandler.CurrentPlayer.progress != null)
            {
                itemCase = PlayerHandler.CurrentPlayer.progress.GetLetterCase();
            }
            trial.ItemCase = itemCase;
            if (itemCase == ItemCase.LOWER || itemCase == ItemCase.UPPER)
            {
                foreach (TrialItem item in trial.Items)
                {
                    item.RichText = itemCase.Apply(item.RichText);
                }
            }
        }

        /// <summary>
        /// One answer of the player: the item chosen, whether it was right, how much the answer
        /// tells (1 for a plain click), the items visible at the time and the reaction time in
        /// seconds.
        /// </summary>
        public virtual void PlayerSelectedAnswer(string selectedItem, bool correct, float reliabilityMultiplier,
            List<string> correctAnswersVisible, List<string> wrongAnswersVisible, float reactionTime)
        {
            if (correct)
            {
                correctAnswers++;
            }
            else
            {
                wrongAnswers++;
            }
        }

        /// <summary>The end of the current trial, with its result and the clicks it took.</summary>
        public virtual void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            if (trialResult == TrialResult.CorrectOnFirst)
            {
                correctTrials++;
            }
            else if (trialResult == TrialResult.Wrong)
            {
                wrongTrials++;
            }
        }

        /// <summary>
        /// Whether the level is passed, for the pass type AdaptationDetermines: by default at
        /// least half of the finished trials right on the first answer.
        /// </summary>
        public virtual bool IsLevelPassed()
        {
            int total = correctTrials + wrongTrials;
            return total == 0 || correctTrials * 2 >= total;
        }

        /// <summary>Called once when the level ends, with its mini log.</summary>
        public virtual void EndAdaptation(ProtoMiniLog log, LevelResult result)
        {
        }

        /// <summary>Whether the trials of this adaptation carry an easy or hard difficulty.</summary>
        public virtual bool IsTrialDifficultySupported()
        {
            return false;
        }

        /// <summary>
        /// Items of content lines "target | distractor distractor ...": the first word (or the
        /// text before "|") is the target, the words after "|" are distractors. Lines starting
        /// with "//" or ";" are comments.
        /// </summary>
        protected internal virtual IList<TrialItem> ParseItemList(IList<string> content)
        {
            List<TrialItem> items = new List<TrialItem>();
            if (content == null)
            {
                return items;
            }
            foreach (string line in content)
            {
                items.AddRange(ParseTrialLine(line));
            }
            return items;
        }

        /// <summary>The items of one content line, target first; empty for a comment.</summary>
        protected List<TrialItem> ParseTrialLine(string line)
        {
            List<TrialItem> items = new List<TrialItem>();
            string s = line.Trim();
            if (s.Length == 0 || s.StartsWith("//") || s.StartsWith(";"))
            {
                return items;
            }
            string image = s.Contains("image=") ? GetTag("image", ref s) : null;
            string sound = s.Contains("sound=") ? GetTag("sound", ref s) : null;
            int bar = s.IndexOf('|');
            string target = (bar >= 0 ? s.Substring(0, bar) : s).Trim();
            items.Add(NewItem(target, true, image, sound));
            if (bar >= 0)
            {
                foreach (string word in s.Substring(bar + 1).Split(new[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries))
                {
                    items.Add(NewItem(word, false, null, null));
                }
            }
            return items;
        }

        protected TrialItem NewItem(string text, bool isTarget, string image, string sound)
        {
            TrialItem item = new TrialItem(text, text, image);
            item.isTarget = isTarget;
            item.itemType = isTarget ? ItemType.SELECTION : ItemType.DISTRACTOR;
            item.SoundFolder = levelSettings != null ? levelSettings.trialSettings.soundFolder : null;
            item.presetSoundName = sound;
            if (levelSettings != null)
            {
                item.FindImage(levelSettings.trialSettings.imageFolder);
            }
            if (playItemSounds)
            {
                item.InitItemSound();
            }
            return item;
        }

        /// <summary>
        /// Reads tag="value" (or tag=value up to a space) from the line, removes it from the
        /// line and returns the value; null when the tag is not there.
        /// </summary>
        protected static string GetTag(string tag, ref string s)
        {
            int start = s.IndexOf(tag + "=");
            if (start < 0)
            {
                return null;
            }
            int valueStart = start + tag.Length + 1;
            int end;
            string value;
            if (valueStart < s.Length && s[valueStart] == '"')
            {
                end = s.IndexOf('"', valueStart + 1);
                if (end < 0)
                {
                    end = s.Length - 1;
                }
                value = s.Substring(valueStart + 1, end - valueStart - 1);
                end++;
            }
            else
            {
                end = s.IndexOf(' ', valueStart);
                if (end < 0)
                {
                    end = s.Length;
                }
                value = s.Substring(valueStart, end - valueStart);
            }
            s = (s.Substring(0, start) + s.Substring(end)).Trim();
            return value;
        }
    }
}
