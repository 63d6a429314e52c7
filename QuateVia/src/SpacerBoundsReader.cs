using QuateVia;
using UnityEngine;

/// <summary>
/// Bounds reader which reads bounds from an attached RelativeSpacer.
/// </summary>
[RequireComponent(typeof(RelativeSpacer))]
public class SpacerBoundsReader : BoundsReader
{
    private RelativeSpacer m_spacer;

    /// <summary>
    /// The reference property to the scaler which must be on the same gameobject.
    /// Necessary, since this class references it.
    /// </summary>
    private RelativeSpacer Spacer
    {
        get
        {
            if (m_spacer == null)
            {
                m_spacer = gameObject.GetComponent<RelativeSpacer>();
            }
            return m_spacer;
        }
    }

    protected override Bounds GetBounds()
    {
        // Without a reference or with a non-positive size the bounds collapse to a point at this
        // position.
        if (Spacer.RelativeTo != null && Spacer.Size.x > 0 && Spacer.Size.y > 0)
        {
            Bounds parentBounds = Spacer.ParentBounds;
            // FROM_VERTICAL derives width from the parent height, FROM_HORIZONTAL derives height
            // from the parent width; e.g. parent height 10 with Size.y 0.5 gives 5.
            float width = Spacer.Aspect == RelativeScaler.AspectScaling.FROM_VERTICAL ? parentBounds.size.y * Spacer.Size.y : parentBounds.size.x * Spacer.Size.x;
            float height = Spacer.Aspect == RelativeScaler.AspectScaling.FROM_HORIZONTAL ? parentBounds.size.x * Spacer.Size.x : parentBounds.size.y * Spacer.Size.y;
            return new Bounds(transform.position, new Vector3(width, height));
        }
        else
        {
            return new Bounds(transform.position, Vector3.zero);
        }
    }
}
