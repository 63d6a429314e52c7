using QuateVia.player.stats;

namespace QuateVia.player.alerts {
    /// <summary>
    /// A listener that raises an alert about a player (for the teacher) by its own rule, from
    /// what it has kept in the player's progress overview.
    /// </summary>
    public interface IPlayerAlertProcessor : IPlayerDataListener {
        /// <summary>
        /// Name of the alert, the key of its level in PlayerAlerts.
        /// </summary>
        string AlertName { get; }

        PlayerAlertLevel GetAlertLevel(Player player);
    }
}
