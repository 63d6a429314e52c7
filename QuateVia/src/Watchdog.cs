using UnityEngine;

/// <summary>
/// Keeps a test robot from staying stuck on one screen: a robot's object gets one, and a new
/// screen brings a new robot object, so the timer runs from the screen's start. Each time the
/// robot has been on the same screen for <see cref="timeout"/> seconds of game time without a
/// Reset, the robots on this object are started again (their OnEnable runs once more, so a robot
/// that has done its part clicks again). RobotDeskLevelSelector resets it every 30 s once the game
/// is complete, so the timeout is longer than that.
/// </summary>
public class Watchdog : MonoBehaviour
{
    /// <summary>Seconds of game time on one screen before the robots are restarted.</summary>
    public float timeout = 40f;

    private float lastReset;

    private void OnEnable()
    {
        Reset();
    }

    /// <summary>
    /// Starts the wait again: the robot is known to be fine (for example the game is complete).
    /// </summary>
    public void Reset()
    {
        lastReset = Time.time;
    }

    private void Update()
    {
        if (!Robot.TestRobotActive)
        {
            Reset();
            return;
        }
        if (Time.time - lastReset < timeout)
        {
            return;
        }
        Reset();
        Debug.LogWarning("Watchdog: robot stuck in " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + " for " + timeout + " s, restarting it");
        foreach (Robot robot in GetComponents<Robot>())
        {
            robot.Stop();
            robot.enabled = true;
        }
    }
}
