/*
 * Floor tile that eases its height toward a target each time UpdateTile is called, after an
 * optional countdown, and hides its mesh below a fixed height. Marking a tile unusable lowers its
 * target by a random amount.
 */
using UnityEngine;

public class TempleTile : MonoBehaviour
{
    /// <summary>
    /// The mesh renderer is enabled only while the tile's y is at or above this value.
    /// </summary>
    internal const float HIDE_MESH_BELOW_Y = -4.1f;
    
    public Transform tileMesh;

    [SerializeField]
    private Mesh[] meshVariants;
    
    [SerializeField]
    private float movementSmoothing = 0.25f;

    [SerializeField]
    private float maxVelocity = 1f;

    private float currentVelocity;
    private bool usable = true;
    private float targetY;

    private MeshRenderer meshRenderer;
    
    public TempleTrialObject Item { get; set; }
    
    public Vector3 OriginalPos
    {
        // Uses TileHeight instead of the current, possibly animated, y.
        get { return new Vector3(transform.position.x, TileHeight, transform.position.z); }
    }
    
    public float TileHeight { get; set; }

    public float TargetY
    {
        get { return targetY; }
        internal set { targetY = value; }
    }

    public float AnimationDelay { get; set; }

    public bool Usable
    {
        get { return usable; }
        set
        {
            usable = value;
            // Random.Range with ints excludes the maximum, so unusable tiles aim 3 or 4 units
            // lower; with TileHeight 0 the target is -3 or -4.
            targetY = value ? TileHeight : TileHeight - Random.Range(3, 5);
        }
    }

    private void Awake()
    {
        if (meshVariants != null && meshVariants.Length > 0)
        {
            // Picks one mesh variant at random per tile.
            GetComponentInChildren<MeshFilter>().sharedMesh = meshVariants[Random.Range(0, meshVariants.Length)];
        }

        meshRenderer = tileMesh.GetComponent<MeshRenderer>();
    }

    public void UpdateTile()
    {
        // AnimationDelay counts down by frame time; the call that drains it still returns, so
        // movement begins on the next call.
        if (AnimationDelay > 0f)
        {
            AnimationDelay -= Time.deltaTime;
            return;
        }
        
        Vector3 pos = transform.position;
        // Smoothed with a 0.25 s default smoothing time and speed capped at maxVelocity units per
        // second.
        pos.y = Mathf.SmoothDamp(pos.y, targetY, ref currentVelocity, movementSmoothing, maxVelocity);
        transform.position = pos;

        meshRenderer.enabled = pos.y >= HIDE_MESH_BELOW_Y;
    }
}
