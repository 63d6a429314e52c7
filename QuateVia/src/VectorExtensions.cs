using UnityEngine;

/// <summary>
/// Copies of a vector with one coordinate replaced.
/// </summary>
public static class VectorExtensions
{
    public static Vector3 WithX(this Vector3 vector, float x)
    {
        return new Vector3(x, vector.y, vector.z);
    }
}
