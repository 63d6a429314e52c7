using System;
using UnityEngine;

/// <summary>
/// Base of the components that size or place an object relative to the bounds of another
/// (RelativeTo). While enabled it is registered with RelativeTransformerUpdater, which calls
/// OrderedBaseUpdate after the scalers before the positioners; a transformer that changed its
/// object tells ChangedListeners, so the ones depending on it update again.
/// </summary>
public abstract class RelativeTransformerBase : MonoBehaviour
{
    public BoundsReader RelativeTo;

    public event Action<RelativeTransformerBase> ChangedListeners;

    /// <summary>
    /// The bounds of RelativeTo (empty at this object's position when there is none).
    /// </summary>
    public Bounds ParentBounds
    {
        get { return RelativeTo != null ? RelativeTo.Bounds : new Bounds(transform.position, Vector3.zero); }
    }

    protected virtual void OnEnable()
    {
        RelativeTransformerUpdater.Instance.Register(this);
    }

    protected virtual void OnDisable()
    {
        RelativeTransformerUpdater.Unregister(this);
    }

    public void OrderedBaseUpdate()
    {
        if (UpdateTransform() && ChangedListeners != null)
        {
            ChangedListeners(this);
        }
    }

    /// <summary>
    /// Applies the layout; returns true when it changed something.
    /// </summary>
    protected abstract bool UpdateTransform();
}
