using System.Collections.Generic;
using QuateVia.Protobuf.Logging;

namespace QuateVia.player.stats
{
    /// <summary>
    /// Stats of Ekapeli Alku: the answer counts of all trials and of each letter of the letter
    /// screen. A letter counts as learned after at least LEARNED_MIN_TRIALS answers of which at
    /// least LEARNED_FRACTION were correct.
    /// </summary>
    public class EkapeliAlkuPlayerStatsProvider : BasePlayerStatsProvider
    {
        protected const string LETTERS_DATA_KEY = "stats.letters";

        private readonly HashSet<string> letters = new HashSet<string>();

        public EkapeliAlkuPlayerStatsProvider(string[] letters)
        {
            if (letters != null)
            {
                foreach (string letter in letters)
                {
                    this.letters.Add(letter.Trim().ToLowerInvariant());
                }
            }
        }

        protected override int StatsVersion
        {
            get { return 1; }
        }

        public override void ResetPlayerData(Player player)
        {
            base.ResetPlayerData(player);
            player.progressOverview.SetData(LETTERS_DATA_KEY, null);
        }

        public override void ProcessMiniLog(Player player, ProtoMiniLog miniLog)
        {
            base.ProcessMiniLog(player, miniLog);
            TrialCounts counts = TrialCounts.Load(player.progressOverview, LETTERS_DATA_KEY);
            foreach (ProtoMiniLogTrial trial in miniLog.trials)
            {
                string target = trial.target == null ? null : trial.target.Trim().ToLowerInvariant();
                if (target != null && letters.Contains(target))
                {
                    counts.Add(target, trial.answerWasCorrect);
                }
            }
            counts.Save(player.progressOverview, LETTERS_DATA_KEY);
        }

    }
}
