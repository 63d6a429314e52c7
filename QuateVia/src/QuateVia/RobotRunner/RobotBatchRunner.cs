using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace QuateVia.RobotRunner {
    /// <summary>
    /// Runs the test robot over the game's screens. It sits on the persistent object; while
    /// Ekapeli's test robot is on, a run goes on: the robots that each screen's scene holds (with
    /// their Watchdog) are enabled, and the run's warnings and errors are kept as LogEntry items
    /// and written to "RobotRun.log" under persistentDataPath when the robot is switched off.
    /// </summary>
    public class RobotBatchRunner : MonoBehaviour {
        /// <summary>
        /// True during a run; the player selector then keeps the robot on when the game returns there.
        /// </summary>
        public static bool isRunning { get; private set; }

        private readonly List<LogEntry> entries = new List<LogEntry>();
        private float nextCheck;

        private void Update() {
            bool active = Robot.TestRobotActive;
            if (active != isRunning) {
                if (active) {
                    StartRun();
                } else {
                    EndRun();
                }
            }
            if (active && Time.unscaledTime >= nextCheck) {
                nextCheck = Time.unscaledTime + 0.25f;
                EnableRobots();
            }
        }

        private void OnDestroy() {
            if (isRunning) {
                EndRun();
            }
        }

        /// <summary>
        /// Enables the robots that the current screen's scene holds: a robot wakes disabled while
        /// the test robot is off, and one stopped when it was switched off starts again.
        /// </summary>
        private static void EnableRobots() {
            foreach (Robot robot in FindObjectsOfType<Robot>()) {
                if (!robot.enabled) {
                    robot.enabled = true;
                }
            }
        }

        private void StartRun() {
            isRunning = true;
            entries.Clear();
            Application.logMessageReceived += HandleLog;
            Debug.Log("Robot run started");
        }

        private void EndRun() {
            isRunning = false;
            Application.logMessageReceived -= HandleLog;
            int errors = 0;
            StringBuilder report = new StringBuilder();
            foreach (LogEntry entry in entries) {
                if (entry.type != LogType.Warning) {
                    errors++;
                }
                report.Append(entry.timeStamp.ToString("yyyy-MM-dd HH:mm:ss")).Append(' ').Append(entry.type).Append(": ").AppendLine(entry.message);
            }
            try {
                File.WriteAllText(Path.Combine(Application.persistentDataPath, "RobotRun.log"), report.ToString());
            } catch (Exception e) {
                Debug.LogWarning("Could not write the robot run log: " + e.Message);
            }
            Debug.Log("Robot run ended: " + errors + " errors, " + (entries.Count - errors) + " warnings");
        }

        private void HandleLog(string condition, string stackTrace, UnityEngine.LogType type) {
            if (type != UnityEngine.LogType.Log) {
                entries.Add(new LogEntry { type = (LogType)(int)type, timeStamp = DateTime.Now, message = condition, stackTrace = stackTrace });
            }
        }
    }
}
