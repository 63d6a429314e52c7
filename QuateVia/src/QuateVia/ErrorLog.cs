using System;
using System.Collections.Generic;
using System.Text;
using QuateVia.ui.menus;
using UnityEngine;

namespace QuateVia
{
    /// <summary>
    /// Keeps the last lines of the game's log (everything Unity logs, through LogHandler, and what
    /// is written with LogWithoutConsole) for feedback and error reports. With
    /// notifyDevelopersOfErrors set, errors are also shown in the ErrorLogView.
    /// </summary>
    public class ErrorLog : MonoBehaviour
    {
        private const int MAX_LINES = 1000;

        public static bool notifyDevelopersOfErrors = false;

        /// <summary>
        /// The selected player, written into each line.
        /// </summary>
        public static long currentPlayerID;

        private static readonly object logLock = new object();
        private static readonly LinkedList<string> lines = new LinkedList<string>();
        private static bool showingError;

        /// <summary>
        /// The log callback (registered through LogCallbackHandler); may run on any thread.
        /// </summary>
        public void LogHandler(string condition, string stackTrace, LogType type)
        {
            bool isError = type == LogType.Error || type == LogType.Exception || type == LogType.Assert;
            Add(type + ": " + condition + (isError && !string.IsNullOrEmpty(stackTrace) ? "\n" + stackTrace : ""));

            if (isError && notifyDevelopersOfErrors && !showingError)
            {
                Loom.QueueOnMainThread(() =>
                {
                    // Whatever the view logs while it opens is not shown again.
                    showingError = true;
                    try
                    {
                        ErrorLogView.AppendText("<color=red>" + condition);
                    }
                    finally
                    {
                        showingError = false;
                    }
                });
            }
        }

        /// <summary>
        /// Writes a line to the kept log only, not to the console. The message may be a format
        /// string with args.
        /// </summary>
        public static void LogWithoutConsole(string message, params object[] args)
        {
            Add("Info: " + Format(message, args));
        }

        /// <summary>
        /// Logs an informative line to the console (and so to the kept log).
        /// </summary>
        public static void LogInfo(string message, params object[] args)
        {
            Debug.Log(Format(message, args));
        }

        /// <summary>
        /// The last maxLines lines of the kept log, oldest first.
        /// </summary>
        public static string GetRecentLog(int maxLines)
        {
            StringBuilder sb = new StringBuilder();
            lock (logLock)
            {
                LinkedListNode<string> node = lines.Last;
                for (int i = 1; i < maxLines && node != null && node.Previous != null; i++)
                {
                    node = node.Previous;
                }
                for (; node != null; node = node.Next)
                {
                    sb.AppendLine(node.Value);
                }
            }
            return sb.ToString();
        }

        private static string Format(string message, object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return message;
            }
            try
            {
                return string.Format(message, args);
            }
            catch (FormatException)
            {
                return message + " " + string.Join(" ", args);
            }
        }

        private static void Add(string line)
        {
            string entry = DateTime.Now.ToString("HH:mm:ss") + " [" + currentPlayerID + "] " + line;
            lock (logLock)
            {
                lines.AddLast(entry);
                while (lines.Count > MAX_LINES)
                {
                    lines.RemoveFirst();
                }
            }
        }
    }
}
