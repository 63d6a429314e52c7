using UnityEngine;

/// <summary>
/// Scales the object to Size (fractions of RelativeTo's width and height). With an aspect rule
/// both sides follow one side of RelativeTo: FROM_HORIZONTAL its width, FROM_VERTICAL its
/// height. naturalSize is the object's own size at scale 1.
/// </summary>
public class RelativeScaler : RelativeTransformerBase
{
    public enum AspectScaling { NONE, FROM_HORIZONTAL, FROM_VERTICAL }

    public Vector2 Size = Vector2.one;
    public AspectScaling Aspect = AspectScaling.NONE;
    public Vector2 naturalSize = Vector2.one;

    /// <summary>
    /// The width and height the rules give within RelativeTo, e.g. a parent 10 high with Size.y
    /// 0.5 gives a height of 5.
    /// </summary>
    protected Vector2 TargetSize()
    {
        Vector3 parent = ParentBounds.size;
        float width = Aspect == AspectScaling.FROM_VERTICAL ? parent.y * Size.y : parent.x * Size.x;
        float height = Aspect == AspectScaling.FROM_HORIZONTAL ? parent.x * Size.x : parent.y * Size.y;
        return new Vector2(width, height);
    }

    protected override bool UpdateTransform()
    {
        if (RelativeTo == null || naturalSize.x <= 0f || naturalSize.y <= 0f)
        {
            return false;
        }
        Vector2 target = TargetSize();
        Vector3 scale = new Vector3(target.x / naturalSize.x, target.y / naturalSize.y, transform.localScale.z);
        if (scale == transform.localScale)
        {
            return false;
        }
        transform.localScale = scale;
        return true;
    }
}
