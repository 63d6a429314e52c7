using UnityEngine;

public class Follow2D : FollowWithOffset {
    private float zPos;
    private Vector3 speed;

    public float smoothTime = 0.2f;

    /// <summary>
    /// Only the z position is cached here; the computed position is not applied. LateUpdate keeps
    /// this z, so 2D followers never move in depth.
    /// </summary>
    private void OnEnable()
    {
        //On enable is handled only here because 2D camera movers can be instantiated at runtime. 
        zPos = transform.position.z;
        Vector3 newPos = transform.position+offset;
        newPos.z = zPos;
    }

    private void LateUpdate () {
        // speed holds the SmoothDamp velocity between frames. followTarget must be set, since
        // there is no null check.
        Vector3 newPos = Vector3.SmoothDamp(transform.position, followTarget.position+offset, ref speed, smoothTime);
        newPos.z = zPos;   

        transform.position = newPos;
    }
}
