using System;
using System.Collections.Generic;
using QuateVia.player.alerts;
using QuateVia.Protobuf.Logging;
using UnityEngine;

namespace QuateVia.player.stats
{
    /// <summary>
    /// Hands each finished level of a player (its mini log) to the listeners that the game
    /// settings register: the stats provider, the alert processors and the knowledge and graph
    /// listeners. It also keeps the log, adds its times to the analysis data and works out the
    /// player's alerts again.
    /// </summary>
    public class PlayerDataProcessor
    {
        private class Listener
        {
            public IPlayerDataListener listener;
            public bool includeInStatsRebuild;
        }

        private readonly List<Listener> listeners = new List<Listener>();

        /// <summary>
        /// Adds a listener. A listener left out of stats rebuilds (includeInStatsRebuild false)
        /// only sees levels as they are played.
        /// </summary>
        public void AddListener(IPlayerDataListener listener, bool includeInStatsRebuild = true)
        {
            if (listener == null)
            {
                return;
            }
            Listener entry = new Listener();
            entry.listener = listener;
            entry.includeInStatsRebuild = includeInStatsRebuild;
            listeners.Add(entry);
        }

        /// <summary>
        /// The registered alert processors, in the order added.
        /// </summary>
        public List<IPlayerAlertProcessor> AlertProcessors
        {
            get
            {
                List<IPlayerAlertProcessor> processors = new List<IPlayerAlertProcessor>();
                foreach (Listener entry in listeners)
                {
                    IPlayerAlertProcessor processor = entry.listener as IPlayerAlertProcessor;
                    if (processor != null)
                    {
                        processors.Add(processor);
                    }
                }
                return processors;
            }
        }

        /// <summary>
        /// Takes in a level the player has just finished: the log is saved among the player's
        /// mini logs, its times go to the analysis data, every listener processes it, and the
        /// progress overview (now stamped as last played) is saved and the alerts worked out.
        /// </summary>
        public void ProcessLevelResult(Player player, ProtoMiniLog miniLog)
        {
            if (player == null || miniLog == null)
            {
                return;
            }
            EnsureLoaded(player);
            player.MiniLogs.AddMiniLog(miniLog);
            player.analysisData.AddLevelTimes(miniLog);
            player.progressOverview.lastPlayedTimeStamp = DateTime.UtcNow;

            foreach (Listener entry in listeners.ToArray())
            {
                ProcessWith(entry.listener, player, miniLog);
            }

            player.progressOverview.SaveToDisk(player.playerID);
            player.alerts = PlayerAlerts.Evaluate(player, this);
        }

        /// <summary>
        /// Rebuilds what the listeners (those included in stats rebuilds) derived for the player,
        /// from all of its mini logs, oldest first, and saves the progress overview.
        /// </summary>
        public void RebuildPlayerData(Player player)
        {
            EnsureLoaded(player);
            List<IPlayerDataListener> rebuilt = new List<IPlayerDataListener>();
            foreach (Listener entry in listeners)
            {
                if (entry.includeInStatsRebuild)
                {
                    entry.listener.ResetPlayerData(player);
                    rebuilt.Add(entry.listener);
                }
            }

            List<ProtoMiniLog> logs;
            lock (player.MiniLogs.miniLogs)
            {
                logs = new List<ProtoMiniLog>(player.MiniLogs.miniLogs);
            }
            logs.Sort((a, b) => a.startDate.CompareTo(b.startDate));
            foreach (ProtoMiniLog log in logs)
            {
                foreach (IPlayerDataListener listener in rebuilt)
                {
                    ProcessWith(listener, player, log);
                }
            }

            player.progressOverview.SaveToDisk(player.playerID);
            player.alerts = PlayerAlerts.Evaluate(player, this);
        }

        private static void ProcessWith(IPlayerDataListener listener, Player player, ProtoMiniLog miniLog)
        {
            try
            {
                listener.ProcessMiniLog(player, miniLog);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private static void EnsureLoaded(Player player)
        {
            if (player.progressOverview == null)
            {
                player.LoadLocalProgressOverview(false);
            }
            if (player.analysisData == null)
            {
                player.LoadLocalAnalysisData();
            }
        }
    }
}
