/*
 * Init runs SetupAdaptation before SetContent, and that order matters here: the parameters it
 * reads (itemOccurs, fixedOrder, the random seed) decide how SetContent fills the play queue.
 * GetNextTrialInternal takes sets from the front of that queue and builds a trial from copies of
 * their items. TrialFinished records each non-practice result and may put a failed set back at the
 * end of the queue. IsLevelPassed then judges the recorded results against the "a/b" requirement,
 * or falls back to the base rule when there is none.
 */
using System.Collections.Generic;
using QuateVia.ingame;

namespace QuateVia.adaptation
{
    /// <summary>
    /// Plays the content as fixed sets: each line "target | distractors" is one trial, or,
    /// when the content has "group:" lines, the lines after each "group:" form one trial. The
    /// sets come in file order or shuffled, each itemOccurs times; failed sets can be played
    /// again at the end. With requireCorrectAnswerGroupSize "a/b" the level is passed when a of
    /// b trials in a row (or of the last b, without the continuous check) are right.
    /// </summary>
    public class GroupedSetsAdaptation : AdaptationBase
    {
        /// <summary>
        /// Parameter names read from the level settings, each marked with its value type.
        /// </summary>
        public enum AdaptationParams
        {
            [Template(typeof(bool))] fixedOrder,
            [Template(typeof(bool))] fixedOrderItems,
            [Template(typeof(int))] itemOccurs,
            [Template(typeof(bool))] noItemSounds,
            [Template(typeof(int))] randomSeed,
            [Template(typeof(bool))] repeatFailedPracticeTrials,
            [Template(typeof(bool))] repeatFailedTrials,
            [Template(typeof(string))] requireCorrectAnswerGroupSize,
            [Template(typeof(bool))] useContinuousCorrectAnswerGroupCheck,
        }

        protected bool fixedOrder;
        protected bool fixedOrderItems;
        protected int itemOccurs = 1;
        protected bool repeatFailedTrials;
        protected bool repeatFailedPracticeTrials;
        protected int requiredCorrect;
        protected int requiredGroupSize;
        protected bool continuousGroupCheck;

        /// <summary>
        /// sets holds each parsed set once, in content order; queue holds the sets still to play,
        /// where one list can appear several times.
        /// </summary>
        protected readonly List<List<TrialItem>> sets = new List<List<TrialItem>>();
        protected readonly List<List<TrialItem>> queue = new List<List<TrialItem>>();
        protected List<TrialItem> currentSet;
        /// <summary>
        /// Right-on-first flags of finished, non-cancelled, non-practice trials, in play order;
        /// IsLevelPassed reads only this list.
        /// </summary>
        protected readonly List<bool> trialResults = new List<bool>();

        public GroupedSetsAdaptation()
        {
        }

        /// <summary>Sets and items keep the content's order unless the level's parameters say otherwise.</summary>
        public GroupedSetsAdaptation(bool fixedOrder)
        {
            // These values only become defaults: SetupAdaptation passes them in as the fallback
            // for each parameter, so the level settings can still override them.
            this.fixedOrder = fixedOrder;
            fixedOrderItems = fixedOrder;
        }

        public override void SetupAdaptation()
        {
            var a = levelSettings.adaptationSettings;
            fixedOrder = a.GetAdaptationParam(AdaptationParams.fixedOrder, fixedOrder);
            fixedOrderItems = a.GetAdaptationParam(AdaptationParams.fixedOrderItems, fixedOrderItems);
            itemOccurs = a.GetAdaptationParam(AdaptationParams.itemOccurs, itemOccurs);
            // Double negation: the fallback for noItemSounds is the current playItemSounds
            // inverted, and the result is inverted back, so noItemSounds=true turns item sounds
            // off.
            playItemSounds = !a.GetAdaptationParam(AdaptationParams.noItemSounds, !playItemSounds);
            repeatFailedTrials = a.GetAdaptationParam(AdaptationParams.repeatFailedTrials, repeatFailedTrials);
            repeatFailedPracticeTrials = a.GetAdaptationParam(AdaptationParams.repeatFailedPracticeTrials, repeatFailedPracticeTrials);
            SetGroupRequirement(a.GetAdaptationParam(AdaptationParams.requireCorrectAnswerGroupSize, (string)null));
            continuousGroupCheck = a.GetAdaptationParam(AdaptationParams.useContinuousCorrectAnswerGroupCheck, continuousGroupCheck);
            // A seed of 0 keeps the unseeded Random; any other seed gives the same shuffles on
            // every run. The new Random is already in place when SetContent shuffles.
            int seed = a.GetAdaptationParam(AdaptationParams.randomSeed, 0);
            if (seed != 0)
            {
                random = new System.Random(seed);
            }
        }

        /// <summary>Reads a requirement "a/b": a right answers of b trials.</summary>
        protected void SetGroupRequirement(string requirement)
        {
            // Both values are reset first, so a malformed value such as "3", "a/5" or "3/0" leaves
            // no requirement, and the base pass rule applies. "3/5" gives 3 and 5.
            requiredCorrect = requiredGroupSize = 0;
            if (string.IsNullOrEmpty(requirement))
            {
                return;
            }
            string[] parts = requirement.Split('/');
            int a, b;
            if (parts.Length == 2 && int.TryParse(parts[0], out a) && int.TryParse(parts[1], out b) && b > 0)
            {
                requiredCorrect = a;
                requiredGroupSize = b;
            }
        }

        public override void SetContent(IList<string> content)
        {
            sets.Clear();
            queue.Clear();
            if (content == null)
            {
                return;
            }
            List<TrialItem> group = null;
            foreach (string line in content)
            {
                // Only a line that is exactly "group:" after trimming starts a group. From then on
                // every later line joins the latest group and no longer forms a set of its own.
                if (line.Trim().Equals("group:"))
                {
                    group = new List<TrialItem>();
                    sets.Add(group);
                }
                else if (group != null)
                {
                    // Each line adds at most one item, its target.
                    group.AddRange(ParseGroupLine(line));
                }
                else
                {
                    List<TrialItem> set = ParseSet(line);
                    if (set.Count > 0)
                    {
                        sets.Add(set);
                    }
                }
            }
            // Drops groups that stayed empty, e.g. a "group:" followed only by comment lines.
            sets.RemoveAll(s => s.Count == 0);
            // Each round is a separately shuffled copy of all sets. With 3 sets and itemOccurs 2
            // the queue holds 6 entries, and every set appears once in each half. An itemOccurs of
            // 0 or less leaves the queue empty.
            for (int i = 0; i < itemOccurs; i++)
            {
                List<List<TrialItem>> round = new List<List<TrialItem>>(sets);
                if (!fixedOrder)
                {
                    round.Shuffle(random);
                }
                queue.AddRange(round);
            }
        }

        /// <summary>The items of one trial line.</summary>
        protected virtual List<TrialItem> ParseSet(string line)
        {
            return ParseTrialLine(line);
        }

        /// <summary>The items of a line inside a group: each line is one item of the trial.</summary>
        protected virtual List<TrialItem> ParseGroupLine(string line)
        {
            List<TrialItem> items = ParseTrialLine(line);
            if (items.Count > 1)
            {
                // Distractors written after "|" on a group line are dropped.
                items.RemoveRange(1, items.Count - 1);
            }
            // A story's "frame image=..." line is the picture shown after the words, not a word.
            if (items.Count > 0 && line.Trim().StartsWith("frame "))
            {
                items[0].itemType = ItemType.POSTVIEW;
            }
            return items;
        }

        protected internal override IList<TrialItem> ParseItemList(IList<string> content)
        {
            List<TrialItem> items = new List<TrialItem>();
            if (content != null)
            {
                foreach (string line in content)
                {
                    items.AddRange(ParseSet(line));
                }
            }
            return items;
        }

        public override Trial GetNextTrialInternal()
        {
            if (queue.Count == 0)
            {
                currentSet = null;
                return null;
            }
            // The queue is first-in first-out, so sets put back by TrialFinished come after every
            // set already waiting.
            currentSet = queue[0];
            queue.RemoveAt(0);
            Trial trial = new Trial();
            foreach (TrialItem item in currentSet)
            {
                // Items go in through Clone() rather than as the stored objects: GetNextTrial
                // later rewrites the trial items' RichText, and the same set may be dequeued
                // again.
                trial.AddItem(item.Clone());
            }
            if (!fixedOrderItems)
            {
                trial.Items.Shuffle(random);
            }
            // The type comes from the first target's plain text. A set with no target gets
            // Undefined.
            trial.contentType = trial.firstTarget != null ? ContentData.GuessType(trial.firstTarget.PlainText) : ContentType.Undefined;
            return BuildTrial(trial);
        }

        /// <summary>Lets a subclass shape the trial made of the set's items.</summary>
        protected virtual Trial BuildTrial(Trial trial)
        {
            return trial;
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            base.TrialFinished(trialResult, answerClickedTimes);
            // The base counters are updated first, even for a cancelled trial. A cancelled trial
            // is neither recorded nor put back, and nothing happens once the queue has run out.
            if (trialResult == TrialResult.Canceled || currentSet == null)
            {
                return;
            }
            bool correct = trialResult == TrialResult.CorrectOnFirst;
            // The practice flag comes from the trial that GetNextTrial marked.
            bool practice = currentTrial != null && currentTrial.practiceTrial;
            if (!practice)
            {
                trialResults.Add(correct);
            }
            if (!correct && (practice ? repeatFailedPracticeTrials : repeatFailedTrials))
            {
                queue.Add(currentSet);
            }
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            int left = queue.Count;
            int limit = TrialLimit;
            if (limit > 0)
            {
                // Example: 8 queued, limit 10 and 4 started gives min(8, 6) = 6.
                left = System.Math.Min(left, System.Math.Max(0, limit - trialsStarted));
            }
            if (!includePracticeTrials)
            {
                // Practice trials not yet started are subtracted. With 2 practice trials, 0
                // started and 6 left, this gives 4.
                left = System.Math.Max(0, left - System.Math.Max(0, levelSettings.adaptationSettings.practiceTrialsInBeginning - trialsStarted));
            }
            return left;
        }

        public override bool IsLevelPassed()
        {
            if (requiredGroupSize <= 0)
            {
                return base.IsLevelPassed();
            }
            if (!continuousGroupCheck)
            {
                // Counts the right answers among the last b results, or among all of them when
                // fewer than b exist. With "3/5" and results T F T T F T, the last five hold 3
                // right, so the level is passed.
                int from = System.Math.Max(0, trialResults.Count - requiredGroupSize);
                return trialResults.GetRange(from, trialResults.Count - from).FindAll(r => r).Count >= requiredCorrect;
            }
            // Slides a window of b results over the list and passes on the first window with at
            // least a right. With "2/3" and F T F T, the windows hold 1 and then 2, so the level
            // is passed. With fewer than b results, one window covers them all, and the break
            // stops after the window that reaches the end.
            for (int start = 0; start + System.Math.Min(requiredGroupSize, trialResults.Count) <= trialResults.Count; start++)
            {
                int end = System.Math.Min(trialResults.Count, start + requiredGroupSize);
                if (trialResults.GetRange(start, end - start).FindAll(r => r).Count >= requiredCorrect)
                {
                    return true;
                }
                if (end == trialResults.Count)
                {
                    break;
                }
            }
            return false;
        }
    }
}
