using System.Collections.Generic;
using QuateVia.ingame;

namespace QuateVia.adaptation
{
    /// <summary>
    /// Sentences, one per trial (the segmentation and section-picking tasks): each line is a
    /// single target item, played in order unless fixedOrder is false, a wrong one again next
    /// when repeatWrongTrials is set (the segmentation task puts the right pins of the failed
    /// sentence back into the next trial).
    /// </summary>
    public class SentenceAdaptation : GroupedSetsAdaptation
    {
        public new enum AdaptationParams
        {
            [Template(typeof(bool))] fixedOrder,
            [Template(typeof(bool))] playItemSounds,
            [Template(typeof(bool))] repeatWrongTrials,
        }

        public override void SetupAdaptation()
        {
            base.SetupAdaptation();
            var a = levelSettings.adaptationSettings;
            fixedOrder = a.GetAdaptationParam(AdaptationParams.fixedOrder, true);
            playItemSounds = a.GetAdaptationParam(AdaptationParams.playItemSounds, playItemSounds);
            repeatFailedTrials = a.GetAdaptationParam(AdaptationParams.repeatWrongTrials, repeatFailedTrials);
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            int queued = queue.Count;
            base.TrialFinished(trialResult, answerClickedTimes);
            if (queue.Count > queued)
            {
                queue.RemoveAt(queue.Count - 1);
                queue.Insert(0, currentSet);
            }
        }

        protected override List<TrialItem> ParseSet(string line)
        {
            List<TrialItem> items = new List<TrialItem>();
            string s = line.Trim();
            if (s.Length > 0 && !s.StartsWith("//"))
            {
                items.Add(NewItem(s.Replace("\\n", "\n"), true, null, null));
            }
            return items;
        }
    }
}
