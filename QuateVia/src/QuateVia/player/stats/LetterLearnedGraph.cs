/*
 * Keeps, in memory and per player ID, answer counts for the game's letters and a list of (time,
 * learned letters) points. Each mini log adds its letter trials to the counts, then recounts the
 * learned letters over the whole letter set. A point is added only when that count differs from
 * the last point, so the graph has one point per change rather than one per level. ResetPlayerData
 * drops both the counts and the points of the player, and nothing here is saved to the progress
 * overview.
 */
using System;
using System.Collections.Generic;
using QuateVia.Protobuf.Logging;

namespace QuateVia.player.stats
{
    /// <summary>
    /// The number of the game's letters that a player has learned, over time: one point each
    /// time a played level changes the count. A letter is learned after three answers about it
    /// with at least three in four right.
    /// </summary>
    public class LetterLearnedGraph : IPlayerDataListener
    {
        private readonly HashSet<string> letters = new HashSet<string>();
        private readonly Dictionary<long, TrialCounts> counts = new Dictionary<long, TrialCounts>();
        private readonly Dictionary<long, List<KeyValuePair<DateTime, int>>> points = new Dictionary<long, List<KeyValuePair<DateTime, int>>>();

        public LetterLearnedGraph(string[] letters)
        {
            foreach (string letter in letters)
            {
                // Letters are lowercased but not trimmed, and trial targets are only lowercased
                // too, so a letter given with spaces never matches.
                this.letters.Add(letter.ToLowerInvariant());
            }
        }

        public void ResetPlayerData(Player player)
        {
            counts.Remove(player.playerID);
            points.Remove(player.playerID);
        }

        public void ProcessMiniLog(Player player, ProtoMiniLog miniLog)
        {
            TrialCounts playerCounts;
            if (!counts.TryGetValue(player.playerID, out playerCounts))
            {
                playerCounts = new TrialCounts();
                counts[player.playerID] = playerCounts;
            }
            // A mini log with null trials is treated as having none; on a player's first log it
            // still adds a point of 0.
            foreach (ProtoMiniLogTrial trial in miniLog.trials ?? new List<ProtoMiniLogTrial>())
            {
                if (trial.target != null && letters.Contains(trial.target.ToLowerInvariant()))
                {
                    playerCounts.Add(trial.target.ToLowerInvariant(), trial.answerWasCorrect);
                }
            }
            int learned = 0;
            foreach (string letter in letters)
            {
                // For example, 3 right of 4 (0.75) counts as learned, but 2 right of 3 (0.67) does
                // not, and neither do 2 right of 2, with too few answers.
                if (playerCounts.GetTotal(letter) >= 3 && playerCounts.GetFraction(letter) >= 0.75f)
                {
                    learned++;
                }
            }
            List<KeyValuePair<DateTime, int>> graph = GetPoints(player.playerID);
            if (graph.Count == 0 || graph[graph.Count - 1].Value != learned)
            {
                // The start date is read as ticks and marked as UTC.
                graph.Add(new KeyValuePair<DateTime, int>(new DateTime(miniLog.startDate, DateTimeKind.Utc), learned));
            }
        }

        /// <summary>The player's points (time, letters learned), oldest first.</summary>
        public List<KeyValuePair<DateTime, int>> GetPoints(long playerID)
        {
            List<KeyValuePair<DateTime, int>> graph;
            if (!points.TryGetValue(playerID, out graph))
            {
                // An unknown player gets a new empty list that is also stored, and callers get the
                // live list, not a copy.
                graph = new List<KeyValuePair<DateTime, int>>();
                points[playerID] = graph;
            }
            return graph;
        }
    }
}
