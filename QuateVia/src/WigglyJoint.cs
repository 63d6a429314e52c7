/*
 * Makes a rigidbody lag behind its parent by pushing it against the parent's movement each physics
 * step; for example, a 0.01 unit move with force 1000 gives a force of 10.
 */
using UnityEngine;

[RequireComponent( typeof( Rigidbody ) )]
public class WigglyJoint : MonoBehaviour
{
    private Rigidbody body;
    private Transform parent;
    private Vector3 prevParentPos;
    public float force = 1000;

    private void Start()
    {
        this.body = GetComponent<Rigidbody>();
        this.parent = transform.parent;
        this.prevParentPos = this.parent.position;
    }

    private void FixedUpdate()
    {
        this.body.AddForce( (this.prevParentPos - this.parent.position) * this.force, ForceMode.Force );
        this.prevParentPos = parent.position;
    }
}
