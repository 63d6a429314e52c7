using System.Collections.Generic;
using QuateVia.player;
using QuateVia.player.stats;
using QuateVia.Protobuf.Logging;

namespace QuateVia.adaptation
{
    /// <summary>
    /// What the current player knows of the game's letters: the answers about each letter, from
    /// the played levels and from tests that store knowledge directly. The last instance created
    /// is the one that SetItemKnown records to.
    /// </summary>
    public class CurrentPlayerKnowledge : IPlayerDataListener
    {
        private static CurrentPlayerKnowledge instance;
        private readonly HashSet<string> letters = new HashSet<string>();
        private readonly Dictionary<long, TrialCounts> countsByPlayer = new Dictionary<long, TrialCounts>();

        public CurrentPlayerKnowledge(string[] letters)
        {
            foreach (string letter in letters)
            {
                this.letters.Add(letter.ToLowerInvariant());
            }
            instance = this;
        }

        private TrialCounts Counts(long playerID)
        {
            TrialCounts counts;
            if (!countsByPlayer.TryGetValue(playerID, out counts))
            {
                counts = new TrialCounts();
                countsByPlayer[playerID] = counts;
            }
            return counts;
        }

        public void ResetPlayerData(Player player)
        {
            countsByPlayer.Remove(player.playerID);
        }

        public void ProcessMiniLog(Player player, ProtoMiniLog miniLog)
        {
            if (miniLog.trials == null)
            {
                return;
            }
            foreach (ProtoMiniLogTrial trial in miniLog.trials)
            {
                Record(player.playerID, trial.target, trial.answerWasCorrect);
            }
        }

        private void Record(long playerID, string item, bool correct)
        {
            if (item != null && letters.Contains(item.ToLowerInvariant()))
            {
                Counts(playerID).Add(item.ToLowerInvariant(), correct);
            }
        }

        /// <summary>Records one answer of the current player about the item.</summary>
        public static void SetItemKnown(string item, bool correct)
        {
            if (instance != null && PlayerHandler.CurrentPlayer != null)
            {
                instance.Record(PlayerHandler.CurrentPlayer.playerID, item, correct);
            }
        }
    }
}
