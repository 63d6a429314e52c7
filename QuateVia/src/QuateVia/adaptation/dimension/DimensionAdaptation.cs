using System.Collections.Generic;
using QuateVia.game;
using QuateVia.ingame;

namespace QuateVia.adaptation.dimension {
    /// <summary>
    /// Walks a content dimension from easy to hard: the content lines are in order of
    /// difficulty and the player's position in them moves up after ADVANCE_AFTER right answers
    /// in a row and down after a wrong one. Targets come from the position and just below it;
    /// the number of distractors grows with the position (or is fixed by forceDistractors).
    /// </summary>
    public class DimensionAdaptation : AdaptationBase, IDimensionAdaptation {
        public enum AdaptationParams {
            [Template(typeof(int))] onlyDimension,
            [Template(typeof(bool))] onlyHard,
            [Template(typeof(int))] forceRepeatsAfterFailure,
            [Template(typeof(bool))] highlightOnLastTry,
            [Template(typeof(int))] forceDistractors,
        }

        /// <summary>Right answers in a row that move the position up.</summary>
        public const int ADVANCE_AFTER = 3;
        /// <summary>Trials of a level whose settings give no count.</summary>
        public const int DEFAULT_TRIAL_COUNT = 10;

        protected readonly List<ContentData> contents = new List<ContentData>();
        protected int onlyDimension = -1;
        protected bool onlyHard;
        protected int forceRepeatsAfterFailure;
        /// <summary>Whether the target is highlighted on the player's last try.</summary>
        public bool highlightOnLastTry;
        protected int forceDistractors = -1;

        private int position;
        private int rightInRow;
        private int repeatsLeft;
        private ContentData currentContent;

        /// <summary>The player's place in the dimension: the index of the hardest content in play.</summary>
        public int Position {
            get { return position; }
        }

        public override void SetupAdaptation() {
            var a = levelSettings.adaptationSettings;
            onlyDimension = a.GetAdaptationParam(AdaptationParams.onlyDimension, onlyDimension);
            onlyHard = a.GetAdaptationParam(AdaptationParams.onlyHard, onlyHard);
            forceRepeatsAfterFailure = a.GetAdaptationParam(AdaptationParams.forceRepeatsAfterFailure, forceRepeatsAfterFailure);
            highlightOnLastTry = a.GetAdaptationParam(AdaptationParams.highlightOnLastTry, highlightOnLastTry);
            forceDistractors = a.GetAdaptationParam(AdaptationParams.forceDistractors, forceDistractors);
        }

        public override void SetContent(IList<string> content) {
            contents.Clear();
            position = rightInRow = repeatsLeft = 0;
            if (content == null) {
                return;
            }
            foreach (string line in content) {
                ContentData data = ContentData.Parse(line, contents.Count);
                if (data != null && (onlyDimension < 0 || (int)data.type == onlyDimension)) {
                    contents.Add(data);
                }
            }
        }

        /// <summary>The highest position the content and the game's dimension limits allow.</summary>
        protected int MaxPosition {
            get {
                int max = contents.Count - 1;
                if (GameSettings.dimensionSettings != null && GameSettings.dimensionSettings.IsActive) {
                    Dictionary<ContentType, int> seen = new Dictionary<ContentType, int>();
                    for (int i = 0; i < contents.Count; i++) {
                        int n;
                        seen.TryGetValue(contents[i].type, out n);
                        seen[contents[i].type] = ++n;
                        if (n > GameSettings.dimensionSettings.GetContentLimit(contents[i].type)) {
                            return System.Math.Max(0, i - 1);
                        }
                    }
                }
                return max;
            }
        }

        public override Trial GetNextTrialInternal() {
            if (contents.Count == 0) {
                return null;
            }
            if (trialsStarted >= LevelTrialCount && !KeepPlaying()) {
                return null;
            }
            if (repeatsLeft > 0 && currentContent != null) {
                repeatsLeft--;
            } else {
                // Mostly the newest content, sometimes one of the two before it.
                int back = random.Next(3) == 0 ? 1 + random.Next(System.Math.Min(2, position) + 1) : 0;
                currentContent = contents[System.Math.Max(0, position - back)];
            }

            Trial trial = new Trial();
            trial.contentType = currentContent.type;
            trial.difficulty = IsHard ? TrialDifficulty.HARD : TrialDifficulty.EASY;
            trial.AddItem(NewItem(currentContent.content, true, null, null));
            foreach (string distractor in ChooseDistractors(currentContent, DistractorCount)) {
                trial.AddItem(NewItem(distractor, false, null, null));
            }
            trial.Items.Shuffle(random);
            return trial;
        }

        /// <summary>
        /// The trials of the level: its trial count, else its maximum count, else
        /// DEFAULT_TRIAL_COUNT; a trial count of -1 plays on without end.
        /// </summary>
        protected int LevelTrialCount {
            get {
                var a = levelSettings.adaptationSettings;
                if (a.trialCount < 0) {
                    return int.MaxValue;
                }
                return a.trialCount > 0 ? a.trialCount : a.maximumTrialCount > 0 ? a.maximumTrialCount : DEFAULT_TRIAL_COUNT;
            }
        }

        /// <summary>The dimension walk counts its own trials (LevelTrialCount).</summary>
        protected override int TrialLimit {
            get { return 0; }
        }

        /// <summary>Whether to go on past the trial count; GeneralDimensionAdaptation decides.</summary>
        protected virtual bool KeepPlaying() {
            return false;
        }

        private bool IsHard {
            get { return onlyHard || position >= contents.Count - 1; }
        }

        /// <summary>
        /// Distractors of the current trial: forceDistractors when set, all the level allows in a
        /// hard trial, else from minItems - 1 growing with the position to maxItems - 1.
        /// </summary>
        public int DistractorCount {
            get {
                if (forceDistractors >= 0) {
                    return forceDistractors;
                }
                int min = System.Math.Max(1, levelSettings.adaptationSettings.minItems - 1);
                int max = System.Math.Max(min, levelSettings.adaptationSettings.maxItems - 1);
                if (IsHard) {
                    return max;
                }
                return min + (max - min) * position / System.Math.Max(1, contents.Count - 1);
            }
        }

        private List<string> ChooseDistractors(ContentData target, int count) {
            List<string> chosen = new List<string>();
            List<string> own = new List<string>(target.distractors);
            own.Shuffle(random);
            List<ContentData> near = contents.FindAll(c => c != target && c.index <= position + 1);
            near.Shuffle(random);
            foreach (string d in own) {
                if (chosen.Count < count && !chosen.Contains(d)) {
                    chosen.Add(d);
                }
            }
            foreach (ContentData c in near) {
                if (chosen.Count < count && !chosen.Contains(c.content) && c.content != target.content) {
                    chosen.Add(c.content);
                }
            }
            return chosen;
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes) {
            base.TrialFinished(trialResult, answerClickedTimes);
            if (trialResult == TrialResult.CorrectOnFirst) {
                rightInRow++;
                if (rightInRow >= ADVANCE_AFTER && position < MaxPosition) {
                    position++;
                    rightInRow = 0;
                }
            } else if (trialResult == TrialResult.Wrong) {
                rightInRow = 0;
                repeatsLeft = forceRepeatsAfterFailure;
                if (position > 0) {
                    position--;
                }
            }
            if (currentContent != null && GameSettings.dimensionSettings != null && GameSettings.dimensionSettings.IsActive) {
                GameSettings.dimensionSettings.CheckTriggers(currentContent.type, GetPercentageKnown(currentContent.type), CountKnown(currentContent.type));
            }
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true) {
            return System.Math.Max(0, LevelTrialCount - trialsStarted);
        }

        private int CountKnown(ContentType type) {
            return contents.FindAll(c => c.type == type && c.index < position).Count;
        }

        public Dictionary<ContentType, bool> GetIncludedDimensions() {
            Dictionary<ContentType, bool> included = new Dictionary<ContentType, bool>();
            foreach (ContentData c in contents) {
                included[c.type] = true;
            }
            return included;
        }

        /// <summary>The share (0..1) of the content type's items below the player's position.</summary>
        public float GetPercentageKnown(ContentType type) {
            int total = contents.FindAll(c => c.type == type).Count;
            return total == 0 ? 0f : (float)CountKnown(type) / total;
        }

        public string GetDimensionName(ContentType type) {
            return type.ToString();
        }
    }
}
