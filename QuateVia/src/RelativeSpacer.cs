using UnityEngine;

/// <summary>
/// A scaler that scales nothing: it only reserves the space its rules give (read through
/// SpacerBoundsReader), and tells its listeners when that space changes.
/// </summary>
public class RelativeSpacer : RelativeScaler
{
    private Vector2 lastSize = new Vector2(-1f, -1f);

    protected override bool UpdateTransform()
    {
        Vector2 size = RelativeTo != null ? TargetSize() : Vector2.zero;
        if (size == lastSize)
        {
            return false;
        }
        lastSize = size;
        return true;
    }
}
