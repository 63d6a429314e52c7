/*
 * Adds two optional stats, chosen when the provider is built, to the base provider's all-trial
 * answer counts: a running total of level time in the progress overview and correct and total
 * counts per trial target under their own data key. ProcessMiniLog first lets the base count every
 * trial, then adds to whichever stats are on. ResetPlayerData clears the same data so that a
 * rebuild can replay the player's mini logs from zero.
 */
using QuateVia.Protobuf.Logging;

namespace QuateVia.player.stats
{
    /// <summary>
    /// Stats of the GraphoLearn editions: the answer counts of all trials, and as chosen the time
    /// spent in levels and the answer counts of each item (trial target).
    /// </summary>
    public class GraphoLearnPlayerStatsProvider : BasePlayerStatsProvider
    {
        protected const string ITEMS_DATA_KEY = "stats.items";

        private readonly bool trackLevelTime;
        private readonly bool trackItemStats;

        public GraphoLearnPlayerStatsProvider(bool trackLevelTime, bool trackItemStats)
        {
            this.trackLevelTime = trackLevelTime;
            this.trackItemStats = trackItemStats;
        }

        protected override int StatsVersion
        {
            get { return 1; }
        }

        public override void ResetPlayerData(Player player)
        {
            base.ResetPlayerData(player);
            if (trackLevelTime)
            {
                player.progressOverview.totalLevelTime = 0;
            }
            // The item counts are cleared even when item stats are off, so counts left from an
            // earlier setting do not stay in the overview.
            player.progressOverview.SetData(ITEMS_DATA_KEY, null);
        }

        public override void ProcessMiniLog(Player player, ProtoMiniLog miniLog)
        {
            base.ProcessMiniLog(player, miniLog);
            if (trackLevelTime)
            {
                // The cast to long drops any fraction of each level's time before it is added.
                player.progressOverview.totalLevelTime += (long)miniLog.GetLevelTime();
            }
            if (trackItemStats)
            {
                TrialCounts items = TrialCounts.Load(player.progressOverview, ITEMS_DATA_KEY);
                foreach (ProtoMiniLogTrial trial in miniLog.trials)
                {
                    // Trials without a target are skipped; targets are used as keys exactly as
                    // written, so the same item in another case or spacing gets its own counts.
                    if (!string.IsNullOrEmpty(trial.target))
                    {
                        items.Add(trial.target, trial.answerWasCorrect);
                    }
                }
                items.Save(player.progressOverview, ITEMS_DATA_KEY);
            }
        }
    }
}
