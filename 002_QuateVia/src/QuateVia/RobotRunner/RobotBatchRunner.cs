using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using QuateVia.avatar.customization;
using QuateVia.ingame;
using QuateVia.levelselector;
using QuateVia.playercreation;
using QuateVia.playerselector;
using UnityEngine;

namespace QuateVia.RobotRunner
{
    /// <summary>
    /// Runs the test robot over the game's screens. It sits on the persistent object; while
    /// Ekapeli's test robot is on, a run goes on: the screen of the current scene gets its robot
    /// (each robot class paired below with the screen it plays, made with a Watchdog and enabled),
    /// and the run's warnings and errors are kept as LogEntry items and written to
    /// "RobotRun.log" under persistentDataPath when the robot is switched off.
    /// </summary>
    public class RobotBatchRunner : MonoBehaviour
    {
        /// <summary>
        /// True during a run; the player selector then keeps the robot on when the game returns there.
        /// </summary>
        public static bool isRunning { get; private set; }

        /// <summary>Screen class → its robot; the first screen found in the scene wins.</summary>
        private static readonly Type[][] robots =
        {
            new[] { typeof(PlayerSelector), typeof(PlayerSelectorRobot) },
            new[] { typeof(BasePlayerCreationForm), typeof(NewPlayerFormRobot) },
            new[] { typeof(PlayerAvatarCustomization), typeof(PlayerAvatarCustomizationRobot) },
            new[] { typeof(DeskLevelSelector), typeof(RobotDeskLevelSelector) },
            new[] { typeof(BaseWritingGame), typeof(TestRobotBaseWriting) },
            new[] { typeof(BaseTrialGame), typeof(TestRobot) },
        };

        private readonly List<LogEntry> entries = new List<LogEntry>();
        private float nextCheck;

        private void Update()
        {
            bool active = Robot.TestRobotActive;
            if (active != isRunning)
            {
                if (active)
                {
                    StartRun();
                }
                else
                {
                    EndRun();
                }
            }
            if (active && Time.unscaledTime >= nextCheck)
            {
                nextCheck = Time.unscaledTime + 0.25f;
                GiveRobot();
            }
        }

        private void OnDestroy()
        {
            if (isRunning)
            {
                EndRun();
            }
        }

        /// <summary>
        /// Enables the robot of the current screen, making it first when the scene has none.
        /// </summary>
        private static void GiveRobot()
        {
            foreach (Type[] pair in robots)
            {
                Component screen = FindObjectOfType(pair[0]) as Component;
                if (screen == null)
                {
                    continue;
                }
                Robot robot = FindObjectOfType(pair[1], true) as Robot;
                if (robot == null)
                {
                    GameObject robotObject = new GameObject(pair[1].Name);
                    robotObject.SetActive(false);
                    robot = (Robot)robotObject.AddComponent(pair[1]);
                    robot.AssignFrom(screen);
                    robotObject.AddComponent<Watchdog>();
                    robotObject.SetActive(true);
                    Debug.Log("Robot " + pair[1].Name + " plays " + pair[0].Name);
                }
                else if (!robot.enabled)
                {
                    robot.enabled = true;
                }
                return;
            }
        }

        private void StartRun()
        {
            isRunning = true;
            entries.Clear();
            Application.logMessageReceived += HandleLog;
            Debug.Log("Robot run started");
        }

        private void EndRun()
        {
            isRunning = false;
            Application.logMessageReceived -= HandleLog;
            int errors = 0;
            StringBuilder report = new StringBuilder();
            foreach (LogEntry entry in entries)
            {
                if (entry.type != LogType.Warning)
                {
                    errors++;
                }
                report.Append(entry.timeStamp.ToString("yyyy-MM-dd HH:mm:ss")).Append(' ').Append(entry.type).Append(": ").AppendLine(entry.message);
            }
            try
            {
                File.WriteAllText(Path.Combine(Application.persistentDataPath, "RobotRun.log"), report.ToString());
            }
            catch (Exception e)
            {
                Debug.LogWarning("Could not write the robot run log: " + e.Message);
            }
            Debug.Log("Robot run ended: " + errors + " errors, " + (entries.Count - errors) + " warnings");
        }

        private void HandleLog(string condition, string stackTrace, UnityEngine.LogType type)
        {
            if (type != UnityEngine.LogType.Log)
            {
                entries.Add(new LogEntry { type = (LogType)(int)type, timeStamp = DateTime.Now, message = condition, stackTrace = stackTrace });
            }
        }
    }
}
