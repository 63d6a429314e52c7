/*
 * Awake builds a Canvas at sorting order 1000 with a child Text, and OnEnable/OnDisable hook
 * Application.logMessageReceived, so messages are only collected while the component is enabled.
 * Each message is added to a list trimmed to maxEntries, and the whole text is rebuilt from the
 * list with rich-text colour tags.
 */
using System;
using System.Collections.Generic;
using System.Text;
using QuateVia.RobotRunner;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.debug
{
    /// <summary>
    /// On-screen log (Ctrl+F4): an overlay text that shows the last <see cref="maxEntries"/>
    /// messages the game logs while it is open, errors in red and warnings in yellow.
    /// </summary>
    public class LogConsole : MonoBehaviour
    {
        /// <summary>
        /// At most one old entry is dropped per message, so lowering this at run time shrinks the
        /// list one message at a time.
        /// </summary>
        public int maxEntries = 40;

        private readonly List<LogEntry> entries = new List<LogEntry>();
        private Text text;

        private void Awake()
        {
            gameObject.AddComponent<Canvas>().sortingOrder = 1000;
            GameObject textObject = new GameObject("LogText");
            textObject.transform.SetParent(transform, false);
            text = textObject.AddComponent<Text>();
            text.fontSize = 12;
        }

        private void OnEnable()
        {
            Application.logMessageReceived += HandleLog;
        }

        private void OnDisable()
        {
            // Unhooking stops a disabled or destroyed console from still receiving messages.
            Application.logMessageReceived -= HandleLog;
        }

        private void HandleLog(string message, string stackTrace, UnityEngine.LogType type)
        {
            // Unity's log type is mapped to RobotRunner.LogType by its number.
            entries.Add(new LogEntry { type = (RobotRunner.LogType)(int)type, timeStamp = DateTime.Now, message = message, stackTrace = stackTrace });
            if (entries.Count > maxEntries)
            {
                entries.RemoveAt(0);
            }
            StringBuilder sb = new StringBuilder();
            foreach (LogEntry entry in entries)
            {
                // Warnings are yellow and plain logs have no tag; any other type is red.
                string color = entry.type == RobotRunner.LogType.Warning ? "yellow" : entry.type == RobotRunner.LogType.Log ? null : "red";
                sb.Append(entry.timeStamp.ToString("HH:mm:ss ")).Append(color != null ? "<color=" + color + ">" : "").Append(entry.message).Append(color != null ? "</color>" : "").Append('\n');
            }
            text.text = sb.ToString();
        }
    }
}
