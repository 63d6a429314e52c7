using UnityEngine;

/// <summary>
/// AbsoluteScale is a helper script to set an objects absolute scale, rather than relative.
/// Attach the script to any GameObject whose size you want to always appear consistent regardless of relative scaling between the camera and the object.
/// </summary>
public class AbsoluteScale : MonoBehaviour
{
    /// <summary>
    /// The object's absolute scale (in meters).
    /// </summary>
	public Vector3 absoluteScale = new Vector3(1, 1, 1);

	void Start ()
    {

	}
	
    /// <summary>
    /// Runs every frame so parent scale changes are picked up.
    /// </summary>
    void Update()
    {
        // Reset scale to 1, before recomputing.
        transform.localScale = UnityEngine.Vector3.one;

        // Update the object's scale to be the difference between the object's absolute scale and it's relative scale (multiplier).
        var relativeScale = transform.lossyScale;

        // Avoid division by zero, since it results in an error.
        if (relativeScale.x > 0 && relativeScale.y > 0 && relativeScale.z > 0)
        {
            // For example, an absolute scale of 1 under a parent lossy scale of 4 gives a local
            // scale of 0.25. A zero or negative axis keeps the local scale at one.
            transform.localScale = new UnityEngine.Vector3(absoluteScale.x / relativeScale.x, absoluteScale.y / relativeScale.y, absoluteScale.z / relativeScale.z);
        }
    }
}
