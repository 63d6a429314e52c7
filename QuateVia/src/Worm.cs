using UnityEngine;

/// <summary>
/// A worm of the map that peeks out of its hole and hides again; WormStateChangeHandler names
/// its states.
/// </summary>
public class Worm : MonoBehaviour
{
    public enum WormState
    {
        Hidden,
        Appearing,
        Visible,
        Hiding
    }
}
