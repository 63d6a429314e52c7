using System.Collections.Generic;
using QuateVia.game;
using QuateVia.player.stats;

namespace QuateVia.player.alerts {
    /// <summary>
    /// The alert levels of a player, one per alert processor of the game.
    /// </summary>
    public class PlayerAlerts {
        private readonly Dictionary<string, PlayerAlertLevel> levels = new Dictionary<string, PlayerAlertLevel>();

        /// <summary>
        /// The player's alerts by the processors of the given data processor, or of the game
        /// settings when none is given.
        /// </summary>
        public static PlayerAlerts Evaluate(Player player, PlayerDataProcessor processor = null) {
            if (processor == null && GameSettings.generalSettings != null) {
                processor = GameSettings.PlayerDataProcessor;
            }
            PlayerAlerts alerts = new PlayerAlerts();
            if (processor != null && player.progressOverview != null) {
                foreach (IPlayerAlertProcessor alertProcessor in processor.AlertProcessors) {
                    alerts.levels[alertProcessor.AlertName] = alertProcessor.GetAlertLevel(player);
                }
            }
            return alerts;
        }

        /// <summary>
        /// Level of the named alert (NoAlert when there is no such alert).
        /// </summary>
        public PlayerAlertLevel GetLevel(string alertName) {
            PlayerAlertLevel level;
            return levels.TryGetValue(alertName, out level) ? level : PlayerAlertLevel.NoAlert;
        }

        /// <summary>
        /// The highest level of all the player's alerts.
        /// </summary>
        public PlayerAlertLevel HighestLevel {
            get {
                PlayerAlertLevel highest = PlayerAlertLevel.NoAlert;
                foreach (PlayerAlertLevel level in levels.Values) {
                    if (level > highest) {
                        highest = level;
                    }
                }
                return highest;
            }
        }

    }
}
