using UnityEngine;

/// <summary>
/// The point the guide wisp flies to: a text-clicking module (ITextClickingModule) moves it to
/// the place the player should click next.
/// </summary>
public class WispTarget : MonoBehaviour
{
    /// <summary>Where the wisp should go.</summary>
    public Vector3 Position
    {
        get { return transform.position; }
    }
}
