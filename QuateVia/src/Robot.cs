using QuateVia;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Base of the test robots: components that play one screen by themselves while the game's test
/// robot is on (Ekapeli.testRobotActive). A robot starts its work in OnEnable; it stays disabled
/// while the test robot is off and stops (disabled, coroutines ended) once it is switched off.
/// Each screen's scene holds its robot; QuateVia.RobotRunner.RobotBatchRunner enables it.
/// </summary>
public class Robot : MonoBehaviour
{
    /// <summary>
    /// True while the running game is Ekapeli and its test robot is on.
    /// </summary>
    public static bool TestRobotActive
    {
        get
        {
            Ekapeli game = Game.Instance as Ekapeli;
            return game != null && game.testRobotActive;
        }
    }

    public virtual void Awake()
    {
        if (!TestRobotActive)
        {
            enabled = false;
        }
    }

    protected virtual void Update()
    {
        if (!TestRobotActive)
        {
            Stop();
        }
    }

    /// <summary>
    /// Disables the robot and ends its coroutines; enabling it again starts it from the beginning.
    /// </summary>
    public void Stop()
    {
        enabled = false;
        StopAllCoroutines();
    }

    /// <summary>
    /// Clicks the object the way a tap does: its pointer click handlers (a Button's click) run,
    /// else its EventDispatcher is told of a mouse click. False when nothing on it takes clicks.
    /// </summary>
    public static bool Click(GameObject target)
    {
        if (target == null)
        {
            return false;
        }
        PointerEventData pointer = new PointerEventData(EventSystem.current);
        if (ExecuteEvents.Execute(target, pointer, ExecuteEvents.pointerClickHandler))
        {
            return true;
        }
        EventDispatcher dispatcher = target.GetComponent<EventDispatcher>();
        if (dispatcher != null)
        {
            dispatcher.NotifyMouseClicked();
            return true;
        }
        return false;
    }
}
