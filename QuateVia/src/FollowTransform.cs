/*
 * Each frame, including in edit mode, snaps this object onto the follow target plus the offset,
 * whenever a target is assigned.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FollowTransform : FollowWithOffset {
    void Update () {
        UpdatePosition();
    }
    
    public void UpdatePosition()
    {
        if (followTarget != null) {
            transform.position = followTarget.position+offset;
        }      
    }
}
