using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Marks an object that the trial robot may click when it clicks a random clickable
/// (TestRobot.ClickRandomClickable). When its turn comes it is clicked with the chance
/// <see cref="ClickProbability"/>, and only while it takes clicks.
/// </summary>
public class TestRobotClickable : MonoBehaviour
{
    /// <summary>Chance (0..1) that the object is clicked when the robot tries it.</summary>
    public float ClickProbability = 1f;

    /// <summary>
    /// Clicks the object with the chance ClickProbability; true when it was clicked. A button or
    /// other control that is not interactable now is not tried, nor an object whose 2D body is
    /// not simulated (its colliders are off, so a tap does not reach it: a popped bubble).
    /// </summary>
    public bool TryClick()
    {
        Selectable control = GetComponent<Selectable>();
        Rigidbody2D body = GetComponentInParent<Rigidbody2D>();
        if (!gameObject.IsClickable() || (control != null && !control.IsInteractable()) || (body != null && !body.simulated) || Random.value >= ClickProbability)
        {
            return false;
        }
        return Robot.Click(gameObject);
    }
}
