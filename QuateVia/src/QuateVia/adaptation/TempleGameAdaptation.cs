using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using QuateVia.ingame;
using QuateVia.player;
using QuateVia.Protobuf.Logging;
using UnityEngine;

namespace QuateVia.adaptation
{
    public class TempleGameAdaptation : AdaptationBase
    {
        public enum AdaptationParams
        {
            [Template(typeof(string))]
            contentFile,
            [Template(typeof(float))]
            difficultyAdvanceMul,
            [Template(typeof(float))]
            difficultyReduceMul,
            [Template(typeof(float))]
            globalDifficultyAdvanceMul,
            [Template(typeof(float))]
            globalDifficultyReduceMul,
            [Template(typeof(bool))]
            canReuseHints,
        }

        /// <summary>
        /// Defines a distractor image with text descriptions in all word forms. We use a linear case system,
        /// so all grammatical functions (apart from obviously compound words, which have their own word form)
        /// can be represented with a suitable case inflection. We can also decide to support only a few
        /// word forms for each item.
        /// </summary>
        public class ItemWithWordForms
        {
            private string[] wordForms;

            public ItemWithWordForms()
            {
                // There is one slot per WordForm value. Forms that are not set stay null, and
                // GetForm replaces them with form 0.
                wordForms = new string[8];
            }

            /// <summary>
            /// If defined, sorts the given item to be used only for the indicated hints.
            /// </summary>
            public int DifficultyRestriction { get; set; }

            public string GetForm(WordForm form)
            {
                // A missing plural elative falls back to the singular elative, and after that to
                // form 0.
                if (form == WordForm.ElativePlural && string.IsNullOrEmpty(wordForms[(int)form]))
                {
                    form = WordForm.Elative;
                }
                if (wordForms.Length < (int) form || string.IsNullOrEmpty(wordForms[(int)form]))
                {
                    // Default to first word form item that is set
                    return wordForms[0];
                }
                return wordForms[(int)form];
            }

            public void SetForm(WordForm form, string text)
            {
                wordForms[(int)form] = text;
            }

            // Indexer alias for setter and getter
            public string this[WordForm form]
            {
                get
                {
                    return GetForm(form);
                }
                set
                {
                    SetForm(form, value);
                }
            }
        }


        public class SymbolSet
        {
            public SymbolSet(string name)
            {
                Name = name;
                Symbols = new HashSet<string>();
            }
            public HashSet<string> Symbols { get; private set; }

            public string Name { get; private set; }
        }

        /// <summary>
        /// A hint is text that contains 0-n placeholders ("{X0}") in a certain format. This is used to present the player
        /// with a short sentence describing the target item and optionally 1-n distractors. Each placeholder uses following syntax:
        /// 
        /// {A0}
        /// 
        /// ..where A = word form, 0 = index. Word form is a prefix letter that defined the wanted grammatical form to present:
        /// - N = nominative, for example on Finnish 'kissa' and 'koira' (cat, dog), would produce 'kissa on...'
        /// - G = genitive, 'this is the cat that...'
        /// - P = partitive, 'for example the cat'
        /// - E = elative, 'there is a cat there'
        /// - A = accusative, 'I want to touch the cat'.
        /// - D = dative, 'the cat has the ball'.
        /// 
        /// The Finnish language contains 15 cases in total, but of course we cannot include all of those in a game. The cases
        /// are presented in their linguistic order, meaning nominative first, then genitive, etc. The list is not necessarily exhaustive,
        /// for example all nouns might not have a partitive form.
        /// 
        /// For a list of all linguistic gramamtical cases of Finnish, see https://en.wikipedia.org/wiki/Finnish_grammar#Grammatical_cases
        /// 
        /// The index can have an arbitrary value between 0 and 3, inclusive. It is used to reference a specific distractor. The target
        /// always has index 0. For example, the following hint:
        /// 
        /// {N0} on samankaltainen kuin {N1}, {N2} ja {N3}
        /// 
        /// ..would substitue piece is "similar to" with all the image distractors in nominative form. The target image would come from
        /// substitution of {N0}. Valid hint texts all must contain the correct number of unique slots for their corresponding distractor pool.
        /// </summary>
        public class Hint
        {
            /// <summary>
            /// Optional parameters in the form param=index,
            /// </summary>
            internal const string PARAM_SYMBOLSET = "set";
            internal const string PARAM_TARGET = "target";
            internal const string PARAM_DIFFICULTY_OFFSET = "difficulty";

            private int difficulty;

            public Hint(string text, HintGroup parentGroup,
                List<KeyValuePair<string, string>> paramsList = null)
            {
                ParentGroup = parentGroup;
                Text = text;
                NumSlots = CountUniqueFormatSlots(text);
                // Base difficulty grows by 100 per distractor slot. A hint with 3 slots has 2
                // distractor slots and scores 200. A text with no slots gives -1 distractor slots
                // and is clamped to 0.
                Difficulty = NumDistractorSlots >= 0 ? (NumDistractorSlots * DISTRACTOR_COUNT_POINTS) : 0;
                // This is a random tie-breaker, used when two hints sort as equally difficult.
                SortingFudge = Random.Range(int.MinValue, int.MaxValue);
                if (paramsList != null)
                {
                    foreach (var p in paramsList)
                    {
                        // Parameter keys match case-insensitively. An unknown key is logged and
                        // ignored, so the hint is still kept.
                        switch (p.Key.ToLowerInvariant())
                        {
                            case Hint.PARAM_SYMBOLSET:
                                this.SymbolSet = p.Value;
                                break;
                            case Hint.PARAM_TARGET:
                                this.ForcedTarget = p.Value;
                                break;
                            case Hint.PARAM_DIFFICULTY_OFFSET:
                                int diffOffset = 0;
                                // A value that is not an integer leaves the offset at 0.
                                if (int.TryParse(p.Value, out diffOffset))
                                {
                                    this.DifficultyOffset = diffOffset;
                                }
                                break;
                            default:
                                Debug.LogWarning("Unknown hint line parameter: " + p.Key + " = " + p.Value + " for line: " + text);
                                break;
                        }
                    }
                }
            }

            public HintGroup ParentGroup { get; private set; }

            public string Text { get; private set; }

            public string SymbolSet { get; private set; }

            public string ForcedTarget { get; private set; }

            public int DifficultyOffset { get; private set; }

            public int UsedCount { get; set; }

            public int SortingFudge { get; private set; }

            public int Difficulty
            {
                get
                {
                    // The offset from the "difficulty" parameter is added on top of the slot-based
                    // score and can be negative.
                    return difficulty + DifficultyOffset;
                }
                private set
                {
                    difficulty = value;
                }
            }

            public int TotalDifficulty
            {
                get
                {
                    return Difficulty + ParentGroup.Difficulty;
                }
            }

            public float DifficultyNormalized
            {
                get
                {
                    // Example with hint difficulties from 0 to 200: a hint at 100 maps to 0.5. If
                    // every hint has the same difficulty, the result is 0.
                    if (ParentGroup.maxHintDifficulty - ParentGroup.minHintDifficulty > 0)
                    {
                        return (Difficulty - ParentGroup.minHintDifficulty) / (float)(ParentGroup.maxHintDifficulty - ParentGroup.minHintDifficulty);
                    }
                    return 0;
                }
            }

            /// <summary>
            /// Returns the number of other items that the target is compared against.
            /// </summary>
            public int NumSlots { get; private set; }

            public int NumDistractorSlots { get { return NumSlots - 1; } }
        }

        /// <summary>
        /// Hint text groups allow to define sets of hints that should be used conditionally.
        /// </summary>
        public class HintGroup
        {
            internal static int nextDifficultyIndex = 0;

            private float difficultyProgress = 0;

            internal int minHintDifficulty = -1;
            internal int maxHintDifficulty = -1;

            public HintGroup(string groupName)
            {
                GroupName = groupName;
                // Difficulty based on order in the file
                Difficulty = (++nextDifficultyIndex) * GROUP_DIFFICULTY_POINTS;
                HintTextPools = new List<Hint>[MAX_DISTRACTOR_SLOTS_IN_HINTS + 1];
                for (int i=0; i<HintTextPools.Length; i++)
                {
                    HintTextPools[i] = new List<Hint>();
                }
            }

            public List<Hint>[] HintTextPools { get; private set; }

            public string GroupName { get; private set; }

            public int NumHints
            {
                get
                {
                    int numHints = 0;
                    foreach (var set in HintTextPools)
                    {
                        numHints += set.Count;
                    }
                    return numHints;
                }
            }

            public int Difficulty { get; private set; }

            /// <summary>
            /// From zero to one, indicates difficulty of the group. A value of 0.5 indicates maximum difficulty.
            /// At 1.0 it will advance to the next group, if there is one.
            /// </summary>
            public float DifficultyProgress
            {
                get
                {
                    return difficultyProgress;
                }
                set
                {
                    difficultyProgress = Mathf.Clamp01(value);
                }
            }

            /// <summary>
            /// Determine how many distractors we need in a trial in order to support all hint texts, so that we don't
            /// encounter a trial with too few distractor slots to fill a hint.
            /// </summary>
            public int GetRequiredDistractorCount()
            {
                int numDistractors = 0;
                foreach (var pool in HintTextPools)
                {
                    foreach (var text in pool)
                    {
                        int n = text.NumDistractorSlots;
                        if (numDistractors < n) numDistractors = n;
                    }
                }
                return numDistractors;
            }

            public void NormalizeHintDifficulty()
            {
                // Min starts at int.MaxValue so that the first hint sets both bounds. A group with
                // no hints keeps min at int.MaxValue and max at -1.
                minHintDifficulty = int.MaxValue;
                maxHintDifficulty = -1;
                foreach (var pool in HintTextPools)
                {
                    foreach (var hint in pool)
                    {
                        var diff = hint.Difficulty;
                        if (diff > maxHintDifficulty) maxHintDifficulty = diff;
                        if (diff < minHintDifficulty) minHintDifficulty = diff;
                    }
                }
            }
        }

        public const int MAX_DISTRACTOR_SLOTS_IN_HINTS = 3;
        private const int GROUP_DIFFICULTY_POINTS = 1000;
        private const int DISTRACTOR_COUNT_POINTS = 100;
        private const string DEFAULT_GROUP = "default";
        private const string SPLIT_ESCAPE = "¤";

        private readonly List<TrialItem> trialItems = new List<TrialItem>();
        private readonly List<TrialItem> distractors = new List<TrialItem>();

        private readonly Dictionary<string, List<ItemWithWordForms>> itemDefs =
            new Dictionary<string, List<ItemWithWordForms>>();

        private readonly Dictionary<string, SymbolSet> symbolSets = new Dictionary<string, SymbolSet>();

        private int trialDifficulty;

        private TargetSelector targetSelector = new TargetSelector();

        private string contentFile = "levels/TempleGameContent.txt";

        private List<TrialItem> substitutions = new List<TrialItem>();
        private List<Hint> potentialHints = new List<Hint>();
        private List<string> lastHintTextFormats = new List<string>();
        private List<HintGroup> groupedHints;
        private readonly System.Random rand = new MersenneTwister();
        private float difficultyAdvanceMul = 1.0f;
        private float difficultyReduceMul = 1.0f;
        private float globalDifficultyAdvanceMul = 1.0f;
        private float globalDifficultyReduceMul = 1.0f;
        private AnimationCurve distractorCurve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);

        private Hint currentHint;
        private int minNumberOfItems;
        private int maxNumberOfItems;
        private int trialsLeft;
        private int wrongSelectionsMadeInTrial;
        private bool canReuseHints = true;
        private float playerDifficultyProgress;

        private static List<Tuple<string, string>> splitEscapes;

        /// <summary>
        /// Shared by hint text and word buffers
        /// </summary>
        private static readonly StringBuilder hintBuf = new StringBuilder();
        private static readonly StringBuilder wordBuf = new StringBuilder();

        public static readonly char[] SYMBOL_SEPARATORS = new char[] { ' ', ',', '|' };
        internal static readonly char[] COMMA_SEPARATED = new char[] { ',' };

        private float PlayerDifficultyProgress
        {
            get
            {
                return playerDifficultyProgress;
            }
            set
            {
                // The value is kept between the first and last group index. A value saved from a
                // file with more groups is cut down here.
                playerDifficultyProgress = Mathf.Clamp(value, 0, groupedHints.Count - 1.0f);
            }
        }
        private int correctAnswersInRowForFullDifficulty;

        public AnimationCurve DistractorCurve
        {
            get
            {
                return distractorCurve;
            }
            set
            {
                distractorCurve = value;
            }
        }

        private int ChooseTrialDifficultyGroup()
        {
            // Difficulty group not randomized anymore - we use this for statistics purposes
            int currentTrialDifficulty = trialDifficulty;
            // Global progress rounds to the nearest group. 1.49 selects group 1 and 1.5 selects
            // group 2.
            int nextTrialDifficulty = Mathf.Clamp((int)(PlayerDifficultyProgress + 0.5f), 0, groupedHints.Count - 1);

            // Any change of group restarts the count of correct answers needed to unlock all hints
            // in the last group.
            if (currentTrialDifficulty < nextTrialDifficulty)
            {
                // Hack: If the trial we just had was just below last difficulty, we must have just advanced to the next difficulty group, reset
                // our counter for maximum difficulty club group so we get it after three more correct trials.
                correctAnswersInRowForFullDifficulty = 0;
            }
            else if (currentTrialDifficulty > nextTrialDifficulty)
            {
                // Also reset if we fell back to easier difficulty
                correctAnswersInRowForFullDifficulty = 0;
            }
            return nextTrialDifficulty;
        }

        public override Trial GetNextTrialInternal()
        {
            if (trialItems.Count == 0) return null;
            trialDifficulty = ChooseTrialDifficultyGroup();

            // Example with minItems 2, maxItems 5 and a group needing 3 distractors: max(1, min(4,
            // 3)) gives 3.
            int minDistractors = Mathf.Max(minNumberOfItems - 1, Mathf.Min(maxNumberOfItems - 1,
                groupedHints[trialDifficulty].GetRequiredDistractorCount()));

            float curvePos = DistractorCurve.Evaluate(groupedHints[trialDifficulty].DifficultyProgress);
            // The curve moves the count from that minimum toward at most min(maxItems - 1, min + 2
            // + group index). For example, with a minimum of 3 in group 1 and 5 max items, the
            // upper bound is 4, and a curve value of 0.25 gives 3.25, which rounds to 3.
            int numDistractors = Mathf.RoundToInt(Mathf.Lerp(minDistractors,
                Mathf.Min(maxNumberOfItems - 1, minDistractors + 2 + trialDifficulty), curvePos));

            // This steps down group by group until a group's hints fit the distractor count, so a
            // picked hint never has more slots than the trial has items.
            while (trialDifficulty > 0 && numDistractors < groupedHints[trialDifficulty].GetRequiredDistractorCount())
            {
                // Difficulty too high to be satisfied with hint texts..?
                trialDifficulty--;
                Debug.LogWarning(" - Too few distractors (" + numDistractors + ") for " + groupedHints[trialDifficulty + 1].GroupName + ", reduced to " + groupedHints[trialDifficulty].GroupName);
                numDistractors = Mathf.Max(minDistractors, Mathf.Min(maxNumberOfItems - 1,
                    groupedHints[trialDifficulty].GetRequiredDistractorCount()));
            }

            List<TrialItem> selectableItems = trialItems;
            SymbolSet requiredSymbolSet = null;
            currentHint = PickNextHintText(numDistractors);
            if (currentHint != null)
            {
                // See if this articular hint needs a specific symbol set
                if (!string.IsNullOrEmpty(currentHint.SymbolSet))
                {
                    if (!symbolSets.TryGetValue(currentHint.SymbolSet, out requiredSymbolSet))
                    {
                        Debug.LogError("Invalid symbol set: " + currentHint.SymbolSet);
                    }
                    else
                    {
                        selectableItems = new List<TrialItem>();
                        foreach (var ti in trialItems)
                        {
                            if (requiredSymbolSet.Symbols.Contains(ti.name))
                            {
                                selectableItems.Add(ti);
                            }
                        }
                        if (selectableItems.Count < 2)
                        {
                            Debug.LogError("Too few items in symbol set: " + requiredSymbolSet.Name);
                        }
                    }
                }
            }
            else
            {
                return null;
            }

            Trial trial = new Trial();
            TrialItem target = null;
            if (currentHint != null && !string.IsNullOrEmpty(currentHint.ForcedTarget))
            {
                target = selectableItems.Find(i => i.name.EqualsIgnoreCase(currentHint.ForcedTarget));
                if (target == null)
                {
                    Debug.LogErrorFormat("Forced target {0} was not found!", currentHint.ForcedTarget);
                }
                else
                {
                    targetSelector.FeedTarget(target);
                }
            }
            if (target == null)
            {
                target = targetSelector.GetTarget(selectableItems, rand);
            }
            
            // The target is cloned so that setting the target flag and sound does not change the
            // shared item list.
            TrialItem targetItem = target.Clone();
            targetItem.isTarget = true;
            targetItem.presetSoundName = string.Empty;
            targetItem.InitItemSound(true);

            trial.AddItem(targetItem);

            distractors.Clear();
            distractors.AddRange(selectableItems);
            distractors.Remove(target);
            for (int i = 0; i < numDistractors; i++)
            {
                int index;
                TrialItem item;
                if (distractors.Count > 0)
                {
                    // Use the distractor pool
                    index = UnityEngine.Random.Range(0, distractors.Count);
                    item = distractors[index];
                    distractors.RemoveAt(index);
                }
                else
                {
                    // Random from the trial; we don't have enough items in the configured distractor pool
                    index = UnityEngine.Random.Range(1, trial.Items.Count);
                    item = trial.Items[index];
                }
                trial.AddItem(item.Clone());
            }

            // Shuffling comes last, because the target is added first and would otherwise always
            // lead.
            trial.Items.Shuffle();

            if (currentHint != null) currentHint.UsedCount++;
            wrongSelectionsMadeInTrial = 0;

            return trial;
        }

        public override void PlayerSelectedAnswer(string selectedItem, bool correct, float reliabilityMultiplier,
            List<string> correctAnswersVisible, List<string> wrongAnswersVisible, float reactionTime)
        {
            base.PlayerSelectedAnswer(selectedItem, correct, reliabilityMultiplier, correctAnswersVisible, wrongAnswersVisible, reactionTime);
            if (!correct) wrongSelectionsMadeInTrial++;
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            // A canceled trial changes no progress and does not count toward the trial limit.
            if (trialResult == TrialResult.Canceled)
            {
                return;
            }
                
            HintGroup group = groupedHints[this.trialDifficulty];
            if (trialResult == TrialResult.CorrectOnFirst)
            {
                // Example with 10 hints in the group and a multiplier of 1: each first-try success
                // adds 0.1, so 10 of them fill the group. After that, each further success raises
                // the global progress.
                group.DifficultyProgress += 1.0f / group.NumHints * difficultyAdvanceMul;
                if (group.DifficultyProgress >= 1.0f)
                {
                    PlayerDifficultyProgress += 1.0f * globalDifficultyAdvanceMul;
                    correctAnswersInRowForFullDifficulty++;
                }
            }
            else if (trialResult == TrialResult.Wrong)
            {
                correctAnswersInRowForFullDifficulty = 0;
                // Each wrong click in the trial deepens the drop. With 2 wrong selections and a
                // multiplier of 1, the drop is 0.25 + 0.4 = 0.65.
                float reduce = (0.25f + wrongSelectionsMadeInTrial * 0.2f) * difficultyReduceMul;

                // This keeps the unclamped result. For example, progress 0.3 with a reduce of 0.65
                // gives -0.35, which is then added to the easier group and lowers its progress by
                // 0.35.
                float oldReduce = group.DifficultyProgress - reduce;
                group.DifficultyProgress -= reduce;
                if (group.DifficultyProgress <= 0)
                {
                    // Falling below the group's start lowers the global progress, which can move
                    // the next trial into an easier group.
                    PlayerDifficultyProgress -= 1.0f * globalDifficultyReduceMul;
                    if (trialDifficulty > 0) groupedHints[trialDifficulty - 1].DifficultyProgress += oldReduce;
                }
            }
            if (trialsLeft > 0)
            {
                if (levelSettings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding)
                {
                    // Do not increment trial counter on incorrect finish
                    if (trialResult == TrialResult.CorrectOnFirst)
                    {
                        // With this setting, only first-try successes bring the level end closer.
                        trialsLeft--;
                    }
                }
                else
                {
                    trialsLeft--;
                }
            }
        }

        private Hint PickNextHintText(int numDistractors)
        {
            var hintGroup = groupedHints[this.trialDifficulty];
            var hintSet = hintGroup.HintTextPools;

            potentialHints.Clear();
            // Pool i holds hints with i + 1 unique slots, which means i distractors. Pools 0 to
            // numDistractors therefore hold every hint this trial can fill.
            for (int i = 0; i <= Mathf.Min(numDistractors, hintSet.Length - 1); i++)
            {
                // (add all hint texts that are compatible with the number of distractors, in fact one more hint text
                //  than the number of distractors is acceptable).
                potentialHints.AddRange(hintSet[i]);
            }
            if (!canReuseHints)
            {
                // Remove hints that have been used once (they can be reused only if we run out of hints)
                potentialHints.RemoveAll((h) => h.UsedCount > 0);
                // Without reuse, running out of unused hints returns null, and
                // GetNextTrialInternal then yields no trial.
                if (potentialHints.Count <= 0) return null;
            }

            // Potential hints is a list of hints, sort them by difficulty; this allows us to shuffle between groups
            potentialHints.Sort((a, b) =>
            {
                if (Mathf.Approximately(a.DifficultyNormalized, b.DifficultyNormalized))
                {
                    // If two hints in the same group would have the same difficulty, shake them a little bit randomly
                    return a.SortingFudge.CompareTo(b.SortingFudge);
                }
                else
                {
                    return a.DifficultyNormalized.CompareTo(b.DifficultyNormalized);
                }
            });

            if (potentialHints.Count <= 0)
            {
                Debug.LogError("No suitable hint texts found, distractors: " + numDistractors + ", group: " + groupedHints[this.trialDifficulty].GroupName);
                return null;
            }

            // For example: group progress 0.0
            float groupProgress = groupedHints[this.trialDifficulty].DifficultyProgress;

            // For example: 5 items
            float div = 1.0f / potentialHints.Count;

            // Go -0.2 from group progress
            float minRange = Mathf.Clamp01(groupProgress - 0.2f);
            // Go +0.6 from group progress
            float maxRange = Mathf.Clamp01(groupProgress + 0.6f);

            int startIndex = 0;
            int endIndex = potentialHints.Count;
            // In the last group, with full progress and at least 3 correct answers in a row, the
            // window covers every candidate hint.
            if (this.trialDifficulty >= groupedHints.Count - 1 && groupProgress >= 1.0f
                && this.correctAnswersInRowForFullDifficulty > 2)
            {
                // If we are in the last group and have managed to clear it with a margin,
                // allow all hints to be used and thus get some more trickier ones.
                startIndex = 0;
                endIndex = potentialHints.Count;
            }
            else
            {
                // Example with 5 hints and progress 0.5, so minRange is 0.3. The first i with 0.3
                // < (i + 1) * 0.2 is i = 1, so the easiest hint is skipped.
                for (int i = 0; i < potentialHints.Count; i++)
                {
                    if (minRange < (i + 1) * div)
                    {
                        // minRange 0.0 -> true (both 0)
                        startIndex = i;
                        break;
                    }
                }

                // Example with 5 hints (div 0.2) and progress 0.0, so maxRange is 0.6. At i = 5,
                // 0.8 is too high, and at i = 4, 0.6 >= 0.6, so endIndex is 4 and indices 0 to 3
                // can be chosen.
                for (int i = potentialHints.Count; i > 0; i--)
                {
                    if (maxRange >= (i - 1) * div)
                    {
                        // maxRange 0.6 -> true on the fifth iteration (4 * 0.2 = 0.8)
                        endIndex = i;
                        break;
                    }
                }
            }

            var hint = potentialHints[Random.Range(startIndex, endIndex)];

            // Avoid consecutive hint text formats -> allows temple game to still feel fresh 
            var safeCounter = 0;
            // The loop makes at most 99 redraws. The first 10 stay inside the difficulty window
            // when it holds more than one hint, later ones draw from all candidates. If every draw
            // is a recent format, the last draw is returned anyway.
            while (++safeCounter < DISTRACTOR_COUNT_POINTS && lastHintTextFormats.Contains(hint.Text))
            {
                if (safeCounter <= 10 && endIndex - startIndex > 1)
                {
                    hint = potentialHints[Random.Range(startIndex, endIndex)];
                } else
                {
                    hint = potentialHints[Random.Range(0, potentialHints.Count)];
                }
            }

            return hint;
        }

        public string GetCurrentHintText(TrialItem target, List<TrialItem> distractors)
        {
            if (currentHint == null)
            {
                // Without a hint, the target's nominative form is shown alone.
                return GetItemWordForms(target.name)[WordForm.Nominative];
            }
            var text = currentHint.Text;
            hintBuf.Length = 0;
            hintBuf.Append(text);
            // Build a substitution list of symbols, where the first item is the target
            // and the rest are the distractors.
            substitutions.Clear();
            substitutions.Add(target);
            substitutions.AddRange(distractors);

            // parse all word form slots in the currently given hint text
            var matches = GetSlotMatches(text.ToString());
            foreach (Match match in matches)
            {
                if (!match.Success)
                {
                    continue;
                }
                var prefixChar = text[match.Index + 1];
                var form = ParseWordForm(prefixChar);
                if (form == WordForm.Unknown)
                {
                    Debug.LogWarning("Unknown word form in " + match.Value);
                    continue;
                }
                // Slot 0 is the target in substitutions, and slots 1 to 3 are the distractors in
                // trial order.
                int slotIndex = (int)(text[match.Index + 2] - '0');
                // The trial's group index is passed here so that difficulty-restricted
                // descriptions can appear in harder groups.
                var wordFormItem = GetItemWordForms(substitutions[slotIndex].name, trialDifficulty);
                if (wordFormItem == null)
                {
                    Debug.LogError("Didn't find content for " + substitutions[slotIndex].name);
                    continue;
                }
                wordBuf.Length = 0;
                wordBuf.Append(wordFormItem.GetForm(form));

                if (levelSettings.itemSettings.allowChangeItemCase)
                {
                    // May change item case, but if the slot matches were are at
                    // the beginning of the given hint text, or the word is in the
                    // beginning of the sentence..
                    if (match.Index == 0 || IsFirstWordInSentence(text, match.Index))
                    {
                        // ..we have to uppercase the beginning of the pasted text.
                        wordBuf[0] = char.ToUpperInvariant(wordBuf[0]);
                    }
                }
                // Replace swaps every occurrence of this exact placeholder. A repeated slot
                // therefore gets this one picked word, and later matches of the same placeholder
                // have nothing left to replace.
                hintBuf.Replace(match.Value, wordBuf.ToString());
            }

            // Avoid consecutive hint text formats -> allows temple game to still feel fresh 
            while (lastHintTextFormats.Count > 3)
            {
                lastHintTextFormats.RemoveAt(0);
            }

            lastHintTextFormats.Add(text);
            // Both lists are shared scratch state. They are cleared so the next trial starts
            // empty.
            potentialHints.Clear();
            substitutions.Clear();
            return hintBuf.ToString();
        }

        public ItemWithWordForms GetItemWordForms(string item, int difficultyGroupIndex = 0)
        {
            List<ItemWithWordForms> forms = null;
            if (itemDefs.TryGetValue(item, out forms))
            {
                if (forms.Count > 1)
                {
                    // Random pick based on difficulty level
                    var pickFrom = new List<ItemWithWordForms>(forms);
                    // Unrestricted entries (0) are always kept. An entry tagged with group i is
                    // kept only once the trial's group index reaches i.
                    pickFrom.RemoveAll(w => w.DifficultyRestriction > difficultyGroupIndex);
                    if (pickFrom.Count <= 0)
                    {
                        // No definitions with applicable difficulty level - pick from all
                        return forms[Random.Range(0, forms.Count)];
                    }
                    return pickFrom[Random.Range(0, pickFrom.Count)];
                }
                else
                {
                    // Only one item
                    return forms[Random.Range(0, forms.Count)];
                }
            }
            return null;
        }

        public override void SetupAdaptation()
        {
            // The counter is static, so it must be reset here. Otherwise groups from an earlier
            // load would push this load's groups past 1000, 2000 and so on.
            HintGroup.nextDifficultyIndex = 0;

            minNumberOfItems = levelSettings.adaptationSettings.minItems;
            maxNumberOfItems = levelSettings.adaptationSettings.maxItems;
            trialsLeft = levelSettings.adaptationSettings.trialCount;

            this.groupedHints = new List<HintGroup>();

            difficultyAdvanceMul = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.difficultyAdvanceMul, this.difficultyAdvanceMul);
            difficultyReduceMul = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.difficultyReduceMul, this.difficultyReduceMul);
            globalDifficultyAdvanceMul = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.globalDifficultyAdvanceMul, this.globalDifficultyAdvanceMul);
            globalDifficultyReduceMul = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.globalDifficultyReduceMul, this.globalDifficultyReduceMul);
            canReuseHints = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.canReuseHints, this.canReuseHints);
            contentFile = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.contentFile, this.contentFile);

            // Load the content descriptors
            var content = ResourceList.Instance.GetText(contentFile);

            if (string.IsNullOrEmpty(content))
            {
                Debug.LogError("Failed to load TempleGame text content from " + contentFile + "!");
                return;
            }
            
            using (StringReader sreader = new StringReader(content))
            {     
                string line = null;

                string currentGroup = DEFAULT_GROUP;

                // For each non-commented line..
                while ((line = sreader.ReadLine()) != null)
                {
                    line = line.Trim();
                    // Ignore comment lines
                    if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#"))
                    {
                        continue;
                    }
                    // Line can either contain distractor terms
                    if ((line.IndexOf('{') >= 0 && line.IndexOf('}') > 0)
                        || (line.IndexOf('|') > 0 && line.IndexOf('=') > 0))
                    {
                        // Hint-type language string 
                        ParseHintLine(line, currentGroup);
                    } 
                    else if (line.IndexOf('[') >= 0 && line.IndexOf(']') == line.Length - 1) {
                        // or group definition..
                        ParseGroupLine(line, ref currentGroup);
                    } 
                    else if (line.IndexOf('=') > 0)
                    {
                        ParseSymbolSetLine(line);
                    }
                    else
                    {
                        // word form mappings
                        ParseSymbolLine(line);
                    }
                }
            }

            // Normalize difficulty of all hint texts in all groups
            foreach (var group in this.groupedHints)
            {
                group.NormalizeHintDifficulty();
            }

            VerifySymbolDefinitions();

            // This reloads the progress saved by EndAdaptation, so difficulty carries over between
            // sessions.
            PlayerDifficultyProgress = PlayerHandler.CurrentPlayer.progress.GetSetting<float>(ProgressID.TempleGameDifficultyProgress, 0);
        }

        public override void EndAdaptation(ProtoMiniLog log, LevelResult result)
        {
            // Progress is saved locally per player, and this change does not trigger a server
            // save.
            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.TempleGameDifficultyProgress, PlayerDifficultyProgress, 
                DataChangeImportance.DoesNotTriggerSaveToServer);            
        }

        private void ParseGroupLine(string line, ref string currentGroup)
        {
            int bracketBegin = line.IndexOf('[');
            int bracketEnd = line.LastIndexOf(']');
            if (bracketBegin < 0 || bracketEnd <= bracketBegin)
            {
                Debug.LogError("Invalid group line: " + line);
                return;
            }
            string substr = line.Substring(bracketBegin + 1, bracketEnd - bracketBegin - 1);
            currentGroup = substr;
        }

        private void ParseHintLine(string line, string currentGroup)
        {
            var group = GetHintTextGroup(currentGroup);
            var hintSet = group.HintTextPools;

            List<KeyValuePair<string, string>> paramsList = null;
            int sepIndex = line.IndexOf('|');
            if (sepIndex > 0)
            {
                // -> parse an optional line with parameter
                var paramsLine = line.Substring(0, sepIndex).Trim();
                paramsList = ParseLineParameters(paramsLine);
                line = line.Substring(sepIndex + 1).Trim();
            }

            // We allow two forms, a distractor indication text that describes how an item
            // is similar to other items, and a line that plainly expresses some thing about
            // a single item.
            bool describesRelation = true;
            if (paramsList != null)
            {
                foreach (var param in paramsList)
                {
                    // A line with a target parameter describes one fixed item, so it is exempt
                    // from the relation slot checks below.
                    if (param.Key.EqualsIgnoreCase(Hint.PARAM_TARGET))
                    {
                        describesRelation = false;
                        break;
                    }
                }
            }

            var uniqueSlotCount = CountUniqueFormatSlots(line);
            if (describesRelation)
            {
                if (uniqueSlotCount <= 0 || uniqueSlotCount > hintSet.Length)
                {
                    Debug.LogError("Invalid number of format slots in hint text line: " + line);
                    return;
                }
                // A relation hint must contain a slot ending in 0, which is the target. A match at
                // position 0 is rejected, but every slot starts with '{' anyway.
                if (line.IndexOf("0}") <= 0)
                {
                    // Must have the target..
                    Debug.LogError("Hint text line didn't contain target slot, skipping: " + line);
                    return;
                }
            }

            // Conditions and checks on the validity of the line..
            bool error = false;
            var matches = GetSlotMatches(line);
            foreach (Match match in matches)
            {
                if (!match.Success)
                {
                    continue;
                }
                var prefixChar = line[match.Index + 1];
                var form = ParseWordForm(prefixChar);
                if (form == WordForm.Unknown)
                {
                    Debug.LogError("Unknown word form " + match.Value + " in line " + line);
                    error = true;
                    continue;
                }
                // Superstitions: slot indices are between 0 and 3
                int slotIndex = (int)(line[match.Index + 2] - '0');
                if (slotIndex < 0 || slotIndex > MAX_DISTRACTOR_SLOTS_IN_HINTS)
                {
                    Debug.LogError("Invalid slot index " + slotIndex + " (should be 0-" + MAX_DISTRACTOR_SLOTS_IN_HINTS + ") in " + match.Value + ", line: " + line);
                    error = true;
                    continue;
                }
            }

            if (error)
            {
                Debug.LogError("Line " + line + " had errors, skipping..");
                return;
            }

            // After all validity checks, append the line..
            var hint = new Hint(line.Replace("\\n", "\n"), group, paramsList);
            // Hints are pooled by unique slot count minus one. Target-only lines without slots go
            // into pool 0.
            hintSet[Mathf.Max(0, uniqueSlotCount - 1)].Add(hint);
        }

        public static List<KeyValuePair<string, string>> ParseLineParameters(string paramsLine, bool supportQuotes = false)
        {
            var paramsList = new List<KeyValuePair<string, string>>();
            string[] paramsParts;
            if (!supportQuotes)
            {
                paramsParts = paramsLine.Split(COMMA_SEPARATED, System.StringSplitOptions.RemoveEmptyEntries);
            }
            else
            {
                paramsParts = SplitWithQuotes(COMMA_SEPARATED, paramsLine);
            }
            foreach (var p in paramsParts)
            {
                int equalIndex = p.IndexOf('=');
                if (equalIndex <= 0)
                {
                    Debug.LogError("Invalid parameter syntax: " + p);
                    continue;
                }
                string optionName = p.Substring(0, equalIndex).Trim();
                string optionValue = p.Substring(equalIndex + 1).Trim();
                var kv_param = new KeyValuePair<string, string>(optionName, optionValue);
                paramsList.Add(kv_param);
            }
            return paramsList;
        }

        private void ParseSymbolLine(string line)
        {
            var form = new ItemWithWordForms();

            var parts = SplitWithQuotes(SYMBOL_SEPARATORS, line);

            if (parts == null || parts.Length < 2)
            {
                Debug.LogError("Invalid symbol line: " + line);
                return;
            }

            // First part is the symbol name
            string symbol = parts[0];

            // Check group tag (( -> "word[GROUP_NAME]" ))
            int groupIndex = symbol.IndexOf('[');
            if (groupIndex > 0)
            {
                int groupEndIndex = symbol.IndexOf(']');
                if (groupEndIndex > groupIndex)
                {
                    string groupName = symbol.Substring(groupIndex + 1, groupEndIndex - groupIndex - 1);
                    symbol = symbol.Substring(0, groupIndex);
                    for (int i = 0; i < groupedHints.Count; i++)
                    {
                        // Group tags on symbols match case-insensitively, but GetHintTextGroup
                        // matches group names case-sensitively.
                        if (groupedHints[i].GroupName.EqualsIgnoreCase(groupName))
                        {
                            // The tag only matches groups already created by hint lines above this
                            // line. A symbol tagged with a group defined later in the file keeps
                            // restriction 0 and is treated as unrestricted.
                            form.DifficultyRestriction = i;
                            break;
                        }
                    }
                }
            }

            // Second part is the optional image name, or literal 
            for (int i = 1; i < parts.Length; i++)
            {
                var part = parts[i];
                int sepIndex = part.IndexOf(':');
                if (sepIndex > 0)
                {
                    // Defines a specific part of speech (with prefix)
                    char prefixChar = part[sepIndex - 1];
                    string text = part.Substring(sepIndex + 1);
                    var wordForm = ParseWordForm(prefixChar);
                    if (wordForm == WordForm.Unknown)
                    {
                        Debug.LogWarning("Unknown item prefix " + prefixChar + " in " + part + "!");
                        continue;
                    }
                    form[wordForm] = text;
                }
                else
                {
                    // Unprefixed parts are positional. The first part after the name is form 0,
                    // the second is form 1, and so on until NUM_FORMS is reached.
                    WordForm wordForm = (WordForm)(i - 1);
                    if (wordForm == WordForm.NUM_FORMS)
                    {
                        Debug.LogWarning("Too many word forms given in line " + line + ", word: " + part);
                        break;
                    }
                    form[wordForm] = part;
                }
            }
            List<ItemWithWordForms> pool;
            // A repeated symbol name adds another alternative description rather than replacing
            // the first one. GetItemWordForms then picks among them.
            if (!itemDefs.TryGetValue(symbol, out pool))
            {
                pool = new List<ItemWithWordForms>();
            }
            pool.Add(form);
            itemDefs[symbol] = pool;
        }

        private void ParseSymbolSetLine(string line)
        {
            int separatorIndex = line.IndexOf('=');
            string setName = line.Substring(0, separatorIndex).Trim();
            string[] symbols = line.Substring(separatorIndex + 1).Split(SYMBOL_SEPARATORS, 
                System.StringSplitOptions.RemoveEmptyEntries);

            var symbolSet = new SymbolSet(setName);
            foreach (var s in symbols)
            {
                // Set members are looked up among symbols already parsed. A symbol set line must
                // therefore come after the word form lines of its members, or those members are
                // dropped with an error.
                var itemWFs = GetItemWordForms(s);
                if (itemWFs == null)
                {
                    Debug.LogError("Undefined symbol: " + s + " in symbol set " + setName);
                }
                else
                {
                    symbolSet.Symbols.Add(s);
                }
            }
            symbolSets[setName] = symbolSet;
        }

        private HintGroup GetHintTextGroup(string groupName)
        {
            foreach (var g in groupedHints)
            {
                // Hints under the same header name, even when spread across the file, go into one
                // group.
                if (g.GroupName.Equals(groupName))
                {
                    return g;
                }
            }
            var tg = new HintGroup(groupName);
            groupedHints.Add(tg);
            return tg;
        }

        private void VerifySymbolDefinitions()
        {
            var defaults = new HashSet<string>();

            // Check symbol definitions: each symbol must have at least one version that doesn't have
            // a difficulty restriction..
            // (This is now mainly to ensure that we don't forget a symbol in the default pool)
            foreach (var symbol in itemDefs)
            {
                var forms = symbol.Value;
                foreach (var form in forms)
                {
                    if (form.DifficultyRestriction == 0)
                    {
                        defaults.Add(symbol.Key);
                        break;
                    }
                }
            }
            foreach (var symDef in itemDefs)
            {
                if (!defaults.Contains(symDef.Key))
                {
                    Debug.LogWarning("Symbol " + symDef.Key + " has only difficulty restricted description(s)!");
                }
            }
        }

        internal static WordForm ParseWordForm(char prefix)
        {
            switch (prefix)
            {
                case 'N':
                    return WordForm.Nominative;
                case 'G':
                    return WordForm.Genitive;
                case 'P':
                    return WordForm.Partitive;
                case 'E':
                    return WordForm.Elative;
                case 'e': // plural elative
                    return WordForm.ElativePlural;
                case 'A':
                    return WordForm.Accusative;
                case 'D':
                    return WordForm.Dative;
                case 'C':
                    return WordForm.Compound;
                default:
                    return WordForm.Unknown;
            }
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            return trialsLeft;
        }

        public override void SetContent(IList<string> content)
        {
            trialItems.Clear();
            if (content != null) trialItems.AddRange(ParseItemList(content));
        }

        protected internal override IList<TrialItem> ParseItemList(IList<string> content)
        {
            if (content == null) return null;
            var items = new List<TrialItem>(content.Count);
            for (int i = 0; i < content.Count; i++)
            {
                var item = ParseTempleItem(content[i]);
                if (item != null) items.Add(item);
            }
            if (items.Count <= 0)
            {
                Debug.LogError("No valid temple game items found! Missing translations on all symbols?");
            }
            return items;
        }

        private TrialItem ParseTempleItem(string s)
        {
            s = s.Trim();
            if (s.StartsWith(";") || s.StartsWith("//") || s.Length == 0)
            {
                return null;
            }
            int firstChar = 0;
            int lastChar = -1;
            if (s.StartsWith("\""))
            {
                firstChar = 1;
                // A quoted symbol name may contain spaces and ends at the closing quote.
                lastChar = s.IndexOf('"', 1);
            }
            else
            {
                lastChar = s.IndexOf(' ');
                int tab = s.IndexOf('\t');
                // An unquoted name ends at whichever comes first, a space or a tab.
                if (tab >= 0 && (lastChar < 0 || tab < lastChar))
                {
                    lastChar = tab;
                }
            }
            if (lastChar < 0) lastChar = s.Length;
            var symbol = s.Substring(firstChar, lastChar - firstChar);
            if (!itemDefs.ContainsKey(symbol))
            {
                Debug.LogWarning("Didn't find translations for symbol named '" + symbol + "'!");
                return null;
            }

            // Continue from last char..
            string imageName = null;
            if (s.Contains("image="))
            {
                imageName = GetTag("image", ref s);
            }
            else
            {
                // Without an image tag, the image takes the symbol's name.
                imageName = symbol;
            }

            var item = new TrialItem(symbol, symbol, imageName);
            item.presetSoundName = null;
            item.FindImage(levelSettings.trialSettings.imageFolder);
            return item;
        }

        private static int CountUniqueFormatSlots(string text)
        {
            var usedPlaceHolders = new bool[10];
            int lastIndex = -1;
            while (true)
            {
                int temp = lastIndex;
                // Each pass searches from one past the last brace, so the loop ends once IndexOf
                // returns -1.
                lastIndex = text.IndexOf('{', lastIndex + 1);
                if (lastIndex > temp)
                {
                    // The slot index is the single digit two characters after each '{'. A repeated
                    // index counts once, so "{N0} ja {G0}" gives 1 and "{N0}, {N1} ja {P2}" gives
                    // 3.
                    int slotNumber = (int)(text[lastIndex + 2] - '0');
                    usedPlaceHolders[slotNumber] = true;
                }
                else if (lastIndex < 0)
                {
                    break;
                }
            }
            int numPlaceHolders = 0;
            for (int i = 0; i < usedPlaceHolders.Length; i++)
            {
                if (usedPlaceHolders[i]) numPlaceHolders++;
            }
            return numPlaceHolders;
        }

        private static MatchCollection GetSlotMatches(string text)
        {
            // Format slot recipe:
            //
            // { A DIGIT }
            //
            // where A = word form prefix letter (N, G, P, E, A, D), DIGIT = 0-3
            return Regex.Matches(text, @"(\{\w\d\})", RegexOptions.IgnoreCase);
        }

        private static bool IsFirstWordInSentence(string text, int index)
        {
            for (int i = index - 1; i >= 0; i--)
            {
                char ch = text[i];
                if (char.IsWhiteSpace(ch))
                {
                    continue;
                }
                // A semicolon also counts as a sentence end for capitalizing.
                if (ch == '.' || ch == '!' || ch == '?' || ch == ';')
                {
                    return true;
                }
                else
                {
                    break;
                }
            }
            return false;
        }

        /// <summary>
        /// Sub-optimal splitter that supports quotes. Adds overhead to the base String.Split function because of the double splits.
        /// </summary>
        public static string[] SplitWithQuotes(char[] separators, string input)
        {
            // Without quotes this is a plain split with empty parts removed.
            if (!input.Contains("\""))
            {
                return input.Split(separators, System.StringSplitOptions.RemoveEmptyEntries);
            }

            // Both static buffers are shared with GetCurrentHintText, so any content left in them
            // is overwritten here.
            var workBuf = wordBuf;
            var tempBuf = hintBuf;

            if (splitEscapes == null)
            {
                splitEscapes = new List<Tuple<string, string>>(separators.Length);
            }

            for (int i=0; i<separators.Length; i++)
            {
                var ch = separators[i];
                workBuf.Length = 0;
                workBuf.Append(SPLIT_ESCAPE);
                workBuf.Append(i);
                workBuf.Append(SPLIT_ESCAPE);
                // Each separator inside quotes becomes a marker such as "¤0¤", so it survives the
                // split.
                splitEscapes.Add(new Tuple<string, string>(workBuf.ToString(), ch.ToString()));
            }

            workBuf.Length = 0;
            for (int i = 0; i < input.Length;)
            {
                int from = input.IndexOf('"', i);
                int end = input.IndexOf('"', from + 1);
                if (from < 0 || end < 0)
                {
                    // No more splitting necessary
                    workBuf.Append(input, i, input.Length - i);
                    break;
                }

                // Quote characters are left out, so 'cat "big cat"' splits into "cat" and "big
                // cat".
                workBuf.Append(input, i, from - i);
                tempBuf.Length = 0;
                tempBuf.Append(input, from + 1, end - from - 1);

                for (int r=0; r<separators.Length; r++)
                {
                    var e = splitEscapes[r];
                    tempBuf.Replace(e.Second, e.First);
                }

                workBuf.Append(tempBuf);
                i = end + 1;
            }

            var parts = workBuf.ToString().Split(separators, System.StringSplitOptions.RemoveEmptyEntries);

            // Clean-up temporary restore markers
            workBuf.Length = 0;
            for (int i = 0; i < parts.Length; i++)
            {
                tempBuf.Length = 0;
                tempBuf.Append(parts[i]);
                for (int r = 0; r < splitEscapes.Count; r++)
                {
                    var e = splitEscapes[r];
                    // This swaps the markers back to their separators inside each part.
                    tempBuf.Replace(e.First, e.Second);
                }
                parts[i] = tempBuf.ToString();
            }
            tempBuf.Length = 0;
            // The marker list is rebuilt on every call, so it must be emptied before the next one.
            splitEscapes.Clear();

            return parts;
        }

        [System.Diagnostics.Conditional("UNITY_EDITOR"), System.Diagnostics.Conditional("DEBUG")]
        private static void Log(string msg, UnityEngine.Object context = null)
        {
        }
    }
}
