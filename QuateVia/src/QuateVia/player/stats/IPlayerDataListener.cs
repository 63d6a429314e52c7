using QuateVia.Protobuf.Logging;

namespace QuateVia.player.stats
{
    /// <summary>
    /// Something that learns from the player's played levels (stats, alerts, knowledge, graphs).
    /// PlayerDataProcessor hands it the mini log of each finished level, and when the player's
    /// stats are rebuilt, resets it and hands it all of the player's mini logs, oldest first.
    /// </summary>
    public interface IPlayerDataListener
    {
        /// <summary>
        /// Forgets what was derived for the player, before all its mini logs are processed again.
        /// </summary>
        void ResetPlayerData(Player player);

        /// <summary>
        /// Takes in one finished level of the player.
        /// </summary>
        void ProcessMiniLog(Player player, ProtoMiniLog miniLog);
    }
}
