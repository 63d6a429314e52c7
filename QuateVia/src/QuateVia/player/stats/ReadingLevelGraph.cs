using System;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.Protobuf.Logging;

namespace QuateVia.player.stats
{
    /// <summary>
    /// A player's reading level over time: the hardest content type (letters, syllables,
    /// words, sentences) of a level played with at least PASS_SHARE of its trials right. One
    /// point each time the level rises.
    /// </summary>
    public class ReadingLevelGraph : IPlayerDataListener
    {
        public const float PASS_SHARE = 0.6f;

        private readonly Dictionary<long, List<KeyValuePair<DateTime, ContentType>>> points = new Dictionary<long, List<KeyValuePair<DateTime, ContentType>>>();

        public void ResetPlayerData(Player player)
        {
            points.Remove(player.playerID);
        }

        public void ProcessMiniLog(Player player, ProtoMiniLog miniLog)
        {
            if (miniLog.trials == null || miniLog.trials.Count == 0 ||
                miniLog.GetCorrectTrialCount() < PASS_SHARE * miniLog.trials.Count)
            {
                return;
            }
            ContentType level = ContentType.Undefined;
            foreach (ProtoMiniLogTrial trial in miniLog.trials)
            {
                if (trial.target != null)
                {
                    ContentType type = ContentData.GuessType(trial.target);
                    if (type > level)
                    {
                        level = type;
                    }
                }
            }
            List<KeyValuePair<DateTime, ContentType>> graph = GetPoints(player.playerID);
            if (level != ContentType.Undefined && (graph.Count == 0 || graph[graph.Count - 1].Value < level))
            {
                graph.Add(new KeyValuePair<DateTime, ContentType>(new DateTime(miniLog.startDate, DateTimeKind.Utc), level));
            }
        }

        /// <summary>The player's points (time, reading level), oldest first.</summary>
        public List<KeyValuePair<DateTime, ContentType>> GetPoints(long playerID)
        {
            List<KeyValuePair<DateTime, ContentType>> graph;
            if (!points.TryGetValue(playerID, out graph))
            {
                graph = new List<KeyValuePair<DateTime, ContentType>>();
                points[playerID] = graph;
            }
            return graph;
        }
    }
}
