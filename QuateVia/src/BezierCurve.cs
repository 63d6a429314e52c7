using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The world points of a curved path of the map screen.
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
}
