using System.Collections.Generic;

namespace QuateVia.adaptation
{
    /// <summary>
    /// Sentences, one per trial (the segmentation and section-picking tasks): each line is a
    /// single target item, played in order unless fixedOrder is false, wrong ones again at the
    /// end when repeatWrongTrials is set.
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
