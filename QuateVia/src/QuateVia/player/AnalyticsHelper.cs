/*
 * Appends one tab-separated line per usage event to analytics.log in
 * Application.persistentDataPath: a UTC timestamp, the event name, then key=value pairs in the
 * dictionary's enumeration order. A shared lock keeps writes from different threads apart, and any
 * I/O failure is logged as a warning, not thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace QuateVia.player
{
    /// <summary>
    /// Records usage events (session start, play time, new player, ...) with their parameters,
    /// one line per event in analytics.log under the persistent data path.
    /// </summary>
    public static class AnalyticsHelper
    {
        private const string FILE_NAME = "analytics.log";
        private static readonly object fileLock = new object();

        public static void CustomEvent(string eventName, Dictionary<string, object> parameters = null)
        {
            StringBuilder line = new StringBuilder();
            line.Append(DateTime.UtcNow.ToString("o")).Append('\t').Append(eventName);
            if (parameters != null)
            {
                foreach (KeyValuePair<string, object> parameter in parameters)
                {
                    // A null value appends nothing, so the pair reads "key=".
                    line.Append('\t').Append(parameter.Key).Append('=').Append(parameter.Value);
                }
            }
            try
            {
                lock (fileLock)
                {
                    // AppendAllText creates the file when it is missing; the newline added here
                    // ends each event's line.
                    File.AppendAllText(Path.Combine(Application.persistentDataPath, FILE_NAME), line.Append('\n').ToString());
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("Could not record analytics event " + eventName + ": " + e.Message);
            }
        }
    }
}
