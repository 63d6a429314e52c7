using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A smooth curve through a list of world points (Catmull-Rom between each pair), used for the
/// paths of the map screen.
/// </summary>
public class BezierCurve : MonoBehaviour
{
    [SerializeField]
    private List<Vector3> points = new List<Vector3>();

    public IList<Vector3> Points
    {
        get { return points; }
        set { points = new List<Vector3>(value); }
    }

    /// <summary>
    /// The point at t (0 = first point, 1 = last), passing through every point.
    /// </summary>
    public Vector3 GetPoint(float t)
    {
        if (points.Count == 0) { return transform.position; }
        if (points.Count == 1) { return points[0]; }
        float scaled = Mathf.Clamp01(t) * (points.Count - 1);
        int i = Mathf.Min(Mathf.FloorToInt(scaled), points.Count - 2);
        float u = scaled - i;
        Vector3 p0 = points[Mathf.Max(i - 1, 0)], p1 = points[i], p2 = points[i + 1], p3 = points[Mathf.Min(i + 2, points.Count - 1)];
        return 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u * u + (3f * p1 - p0 - 3f * p2 + p3) * u * u * u);
    }
}
