using System;
using QuateVia.Protobuf.Logging;

namespace QuateVia.player.alerts {
    /// <summary>
    /// Alerts when the player has not played for a while: 28 days or more is a high alert, 14 a
    /// medium and 7 a low one. A player that has never played gets no alert.
    /// </summary>
    public class LastPlayedAlertProcessor : BaseAlertProcessor {
        public override string AlertName {
            get { return "LastPlayed"; }
        }

        /// <summary>
        /// Nothing to keep: the last play time is in the progress overview.
        /// </summary>
        public override void ProcessMiniLog(Player player, ProtoMiniLog miniLog) {
        }

        public override PlayerAlertLevel GetAlertLevel(Player player) {
            DateTime lastPlayed = player.progressOverview.lastPlayedTimeStamp;
            if (lastPlayed == DateTime.MinValue) {
                return PlayerAlertLevel.NoAlert;
            }
            return LevelOf((float)(DateTime.UtcNow - lastPlayed).TotalDays, 28f, 14f, 7f, true);
        }
    }
}
