using UnityEngine;

/// <summary>
/// Places the object at Anchor within RelativeTo's bounds ((0, 0) its bottom left corner, (1, 1)
/// its top right), moved by Offset; the depth is kept.
/// </summary>
public class RelativePositioner : RelativeTransformerBase
{
    public Vector2 Anchor = new Vector2(0.5f, 0.5f);
    public Vector2 Offset = Vector2.zero;

    protected override bool UpdateTransform()
    {
        if (RelativeTo == null)
        {
            return false;
        }
        Bounds parent = ParentBounds;
        Vector3 position = new Vector3(
            parent.min.x + parent.size.x * Anchor.x + Offset.x,
            parent.min.y + parent.size.y * Anchor.y + Offset.y,
            transform.position.z);
        if (position == transform.position)
        {
            return false;
        }
        transform.position = position;
        return true;
    }
}
