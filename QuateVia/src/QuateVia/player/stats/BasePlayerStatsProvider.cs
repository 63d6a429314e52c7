using System;
using QuateVia.game;
using QuateVia.Protobuf.Logging;
using UnityEngine;

namespace QuateVia.player.stats
{
    /// <summary>
    /// Stats kept by every provider: correct and total answers of all trials, in the progress
    /// overview. The stats are rebuilt from the player's mini logs when their version in the
    /// overview differs from the provider's.
    /// </summary>
    public abstract class BasePlayerStatsProvider : IPlayerStatsProvider
    {
        /// <summary>
        /// Key of the counts over all trials.
        /// </summary>
        public const string ALL_TRIALS = "";
        protected const string TRIALS_DATA_KEY = "stats.trials";

        public bool showCorrectPercentageSorting { get; set; }

        /// <summary>
        /// Version of the stats this provider keeps; raise it when what it keeps changes.
        /// </summary>
        protected abstract int StatsVersion { get; }

        public bool SupportsAlerts()
        {
            return GameSettings.generalSettings != null
                && GameSettings.PlayerDataProcessor != null
                && GameSettings.PlayerDataProcessor.AlertProcessors.Count > 0;
        }

        public void UpdatePlayerStatsIfRequired(Player player, Action<bool> callback, bool forceUpdate)
        {
            bool success = true;
            try
            {
                if (player.progressOverview == null)
                {
                    player.LoadLocalProgressOverview(false);
                }
                if (forceUpdate || player.progressOverview.playerStatsDataVersion != StatsVersion)
                {
                    if (GameSettings.generalSettings != null && GameSettings.PlayerDataProcessor != null)
                    {
                        GameSettings.PlayerDataProcessor.RebuildPlayerData(player);
                    }
                    else
                    {
                        PlayerDataProcessor own = new PlayerDataProcessor();
                        own.AddListener(this);
                        own.RebuildPlayerData(player);
                    }
                    player.progressOverview.playerStatsDataVersion = StatsVersion;
                    player.progressOverview.SaveToDisk(player.playerID);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                success = false;
            }
            if (callback != null)
            {
                callback(success);
            }
        }

        public virtual void ResetPlayerData(Player player)
        {
            player.progressOverview.SetData(TRIALS_DATA_KEY, null);
        }

        public virtual void ProcessMiniLog(Player player, ProtoMiniLog miniLog)
        {
            TrialCounts counts = TrialCounts.Load(player.progressOverview, TRIALS_DATA_KEY);
            foreach (ProtoMiniLogTrial trial in miniLog.trials)
            {
                counts.Add(ALL_TRIALS, trial.answerWasCorrect);
            }
            counts.Save(player.progressOverview, TRIALS_DATA_KEY);
        }

        /// <summary>
        /// The player's correct answers as a fraction of all its answers (0 when none).
        /// </summary>
        public static float GetCorrectFraction(Player player)
        {
            if (player.progressOverview == null)
            {
                return 0f;
            }
            return TrialCounts.Load(player.progressOverview, TRIALS_DATA_KEY).GetFraction(ALL_TRIALS);
        }
    }
}
