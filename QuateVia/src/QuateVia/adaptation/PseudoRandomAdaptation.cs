/*
 * Builds a shuffled queue of content entries, each repeated itemOccurs times, and hands them out
 * one per trial from its front. SetContent must run after SetupAdaptation, since the repeat count
 * is read there and the queue is filled from it. A wrong answer puts the entry back a few places
 * ahead, so the level grows until the queue empties.
 */
using System.Collections.Generic;
using QuateVia.ingame;

namespace QuateVia.adaptation
{
    /// <summary>
    /// Plays a pool of items: every target of the content comes up itemOccurs times, in a
    /// random order where the same target never comes twice in a row (when others are left).
    /// Each trial shows the target with distractors up to the level's item count: first those
    /// written on the target's line, then other items of the pool.
    /// </summary>
    public class PseudoRandomAdaptation : AdaptationBase
    {
        public enum AdaptationParams
        {
            [Template(typeof(int))] itemOccurs,
        }

        /// <summary>
        /// Used when the level gives no itemOccurs or a value of zero or less.
        /// </summary>
        private int itemOccurs = 3;
        private readonly List<ContentData> contents = new List<ContentData>();
        private readonly List<ContentData> queue = new List<ContentData>();
        private ContentData currentContent;

        public override void SetupAdaptation()
        {
            int occurs = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.itemOccurs, 0);
            if (occurs > 0)
            {
                itemOccurs = occurs;
            }
        }

        public override void SetContent(IList<string> content)
        {
            contents.Clear();
            queue.Clear();
            if (content == null)
            {
                return;
            }
            foreach (string line in content)
            {
                ContentData data = ContentData.Parse(line, contents.Count);
                if (data != null)
                {
                    contents.Add(data);
                }
            }
            // Four content lines with itemOccurs 3 give a queue of twelve trials.
            for (int i = 0; i < itemOccurs; i++)
            {
                queue.AddRange(contents);
            }
            queue.Shuffle(random);
            // Move apart equal neighbours where another order is possible.
            for (int i = 1; i < queue.Count; i++)
            {
                // An equal pair swaps its second entry with the first later entry that differs, so
                // A A B becomes A B A; if no different entry is left, the pair stays.
                if (queue[i] == queue[i - 1])
                {
                    int j = queue.FindIndex(i + 1, c => c != queue[i - 1]);
                    if (j > 0)
                    {
                        ContentData tmp = queue[i];
                        queue[i] = queue[j];
                        queue[j] = tmp;
                    }
                }
            }
        }

        public override Trial GetNextTrialInternal()
        {
            if (queue.Count == 0)
            {
                currentContent = null;
                return null;
            }
            currentContent = queue[0];
            queue.RemoveAt(0);

            // The pool size, raised to minItems and capped at maxItems: minItems 2, maxItems 5 and
            // three lines give 3 items.
            int itemCount = System.Math.Max(levelSettings.adaptationSettings.minItems,
                System.Math.Min(levelSettings.adaptationSettings.maxItems, contents.Count));
            Trial trial = new Trial();
            trial.contentType = currentContent.type;
            trial.AddItem(NewItem(currentContent.content, true, null, null));
            List<string> distractors = new List<string>(currentContent.distractors);
            distractors.Shuffle(random);
            List<string> others = new List<string>();
            foreach (ContentData c in contents)
            {
                // Leaving out the target and the line's own distractors keeps every text once in
                // the list.
                if (c.content != currentContent.content && !distractors.Contains(c.content))
                {
                    others.Add(c.content);
                }
            }
            others.Shuffle(random);
            distractors.AddRange(others);
            // Line distractors come first, so pool items only fill what they leave short.
            for (int i = 0; i < distractors.Count && trial.Items.Count < itemCount; i++)
            {
                trial.AddItem(NewItem(distractors[i], false, null, null));
            }
            // Without this the target would always come first.
            trial.Items.Shuffle(random);
            return trial;
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            base.TrialFinished(trialResult, answerClickedTimes);
            // A wrong target comes back later in the level.
            if (trialResult == TrialResult.Wrong && currentContent != null)
            {
                // Next(3) gives 0 to 2, so the entry returns at index 2 to 4, or at the end of a
                // shorter queue.
                queue.Insert(System.Math.Min(queue.Count, 2 + random.Next(3)), currentContent);
            }
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            // A positive TrialLimit caps the trials left at its unstarted rest; otherwise the
            // queue alone counts.
            int limit = TrialLimit;
            return limit > 0 ? System.Math.Min(queue.Count, System.Math.Max(0, limit - trialsStarted)) : queue.Count;
        }
    }
}
