using System;

namespace QuateVia.player.stats
{
    /// <summary>
    /// Keeps the stats of the players that the player manager shows, in the players' progress
    /// overviews.
    /// </summary>
    public interface IPlayerStatsProvider : IPlayerDataListener
    {
        /// <summary>
        /// Whether players can be sorted by their correct answer percentage.
        /// </summary>
        bool showCorrectPercentageSorting { get; set; }

        /// <summary>
        /// Whether the game works out alerts for the players.
        /// </summary>
        bool SupportsAlerts();

        /// <summary>
        /// Rebuilds the player's stats from its mini logs when they are missing, of an older
        /// version or forced, then calls back with whether the stats are up to date.
        /// </summary>
        void UpdatePlayerStatsIfRequired(Player player, Action<bool> callback, bool forceUpdate);
    }
}
