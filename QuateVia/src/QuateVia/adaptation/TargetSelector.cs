using System.Collections.Generic;

namespace QuateVia.adaptation
{
    /// <summary>
    /// Picks trial targets so that each candidate comes up in turn: the pick is random among
    /// the candidates that have been targets least recently, and an item just used is not picked
    /// again while others are left.
    /// </summary>
    public class TargetSelector
    {
        private readonly List<string> recentTargets = new List<string>();

        /// <summary>Records a target chosen elsewhere, as if this selector had picked it.</summary>
        public void FeedTarget(TrialItem target)
        {
            recentTargets.Remove(target.name);
            recentTargets.Add(target.name);
        }

        /// <summary>A target from the candidates; null for an empty list.</summary>
        public TrialItem GetTarget(List<TrialItem> candidates, System.Random random)
        {
            if (candidates == null || candidates.Count == 0)
            {
                return null;
            }
            // Rank by the last use: never used first, then the oldest uses.
            int bestRank = int.MaxValue;
            List<TrialItem> best = new List<TrialItem>();
            foreach (TrialItem item in candidates)
            {
                int rank = recentTargets.IndexOf(item.name);
                if (rank < bestRank)
                {
                    bestRank = rank;
                    best.Clear();
                }
                if (rank == bestRank)
                {
                    best.Add(item);
                }
            }
            TrialItem target = best[random.Next(best.Count)];
            FeedTarget(target);
            return target;
        }
    }
}
