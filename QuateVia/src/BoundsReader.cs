using UnityEngine;

/// <summary>
/// Gives the area (world bounds) that relative transformers lay objects out in.
/// </summary>
public abstract class BoundsReader : MonoBehaviour
{
    public Bounds Bounds
    {
        get { return GetBounds(); }
    }

    protected abstract Bounds GetBounds();
}
