/*
 * Shared target and offset fields for components that track another transform.
 */
using UnityEngine;

public abstract class FollowWithOffset : MonoBehaviour {
    public Transform followTarget;
    public Vector3 offset;
}
