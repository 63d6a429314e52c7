/*
 * Rotates its object each frame by autoRotationSpeed degrees per second on each axis, scaled by
 * unscaled delta time so the spin keeps going while Time.timeScale is zero.
 */
using UnityEngine;

public class AutoRotation : MonoBehaviour
{

	public Vector3 autoRotationSpeed = Vector3.zero;
	public bool rotateLocal;

	/// <summary>
	/// Rotations in degrees per second 
	/// </summary>
	public Vector3 AutoRotationSpeed
	{
		get
		{
			return autoRotationSpeed;
		}
		set
		{
			autoRotationSpeed = value;
		}
	}

	void Update ()
	{
		if (rotateLocal)
		{
			transform.Rotate (autoRotationSpeed * Time.unscaledDeltaTime, Space.Self);
		}
		else
		{
			transform.Rotate (autoRotationSpeed * Time.unscaledDeltaTime);
		}
	}
}
