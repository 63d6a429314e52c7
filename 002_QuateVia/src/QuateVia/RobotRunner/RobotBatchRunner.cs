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

        /// <summary>
        /// Screen class, its robot, then the screen's members that its prefab marks with a
        /// TestRobotClickable; the first screen found in the scene wins.
        /// </summary>
        private static readonly object[][] robots =
        {
            new object[] { typeof(PlayerSelector), typeof(PlayerSelectorRobot) },
            new object[] { typeof(BasePlayerCreationForm), typeof(NewPlayerFormRobot) },
            new object[] { typeof(PlayerAvatarCustomization), typeof(PlayerAvatarCustomizationRobot) },
            new object[] { typeof(DeskLevelSelector), typeof(RobotDeskLevelSelector) },
            new object[] { typeof(BaseWritingGame), typeof(TestRobotBaseWriting), "applyButton" },
            new object[] { typeof(BaseTrialGame), typeof(TestRobot) },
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
        /// Enables the robot of the current screen, making it first when the scene has none, and
        /// marks the screen's clickables (they may be made after the robot).
        /// </summary>
        private static void GiveRobot()
        {
            foreach (object[] entry in robots)
            {
                Type screenType = (Type)entry[0], robotType = (Type)entry[1];
                Component screen = FindObjectOfType(screenType) as Component;
                if (screen == null)
                {
                    continue;
                }
                for (int i = 2; i < entry.Length; i++)
                {
                    object member = Robot.MemberOf(screen, (string)entry[i]);
                    GameObject clickable = member is Component ? ((Component)member).gameObject : member as GameObject;
                    if (clickable != null)
                    {
                        clickable.AddOrGetComponent<TestRobotClickable>();
                    }
                }
                Robot robot = FindObjectOfType(robotType, true) as Robot;
                if (robot == null)
                {
                    GameObject robotObject = new GameObject(robotType.Name);
                    robotObject.SetActive(false);
                    robot = (Robot)robotObject.AddComponent(robotType);
                    robot.AssignFrom(screen);
                    robotObject.AddComponent<Watchdog>();
                    robotObject.SetActive(true);
                    Debug.Log("Robot " + robotType.Name + " plays " + screenType.Name);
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
