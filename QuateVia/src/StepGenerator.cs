/*
 * Leaves fading footprint sprites behind an avatar, reusing a pool of SpriteRenderer objects. When
 * on a PlayerAvatar, Start copies its settings to a new StepGenerator on the avatar's model
 * instance and removes itself; otherwise it creates the GameObject that parents the pool. FootStep
 * places a step for an offset index, and Update fades active steps until they are deactivated and
 * free for reuse.
 */
using QuateVia.avatar;

using UnityEngine;

public class StepGenerator : MonoBehaviour
{
    private GameObject stepPoolObject;
    private System.Collections.Generic.List<SpriteRenderer> stepPool = new System.Collections.Generic.List<SpriteRenderer>( 6 );

    public Sprite stepSprite;
    public Vector2 stepScale = Vector2.one;
    public Vector3[] stepOffsets;
    public Color stepInitialColor = Color.black;
    public float fadingSpeed = 0.1f;

    private void Start()
    {
        PlayerAvatar avatar = GetComponent<PlayerAvatar>();
        if( avatar != null )
        {
            StepGenerator stepGen = avatar.ModelInstance.AddComponent<StepGenerator>();

            // Apply runs before the new component's Start, which then builds the pool parent if
            // its object has no PlayerAvatar; the pool list is shared by reference.
            stepGen.Apply( this );

            // Avatar has been set up, so we no longer need this script in PlayerAvatar itself.
            Destroy( this );
        }
        else
        {
            stepPoolObject = new GameObject( $"{name} - Step Pool" );
        }
    }

    public void Apply( StepGenerator other )
    {
        this.stepPool = other.stepPool;
        this.stepPoolObject = other.stepPoolObject;
        this.stepScale = other.stepScale;
        this.stepSprite = other.stepSprite;
        this.stepOffsets = other.stepOffsets;
        this.stepInitialColor = other.stepInitialColor;
    }

    /// <summary>
    /// Reuses the first inactive step, so the pool grows only while every existing step is still
    /// fading.
    /// </summary>
    private SpriteRenderer Create()
    {
        SpriteRenderer newStep = null;
        for ( int i = 0; i < this.stepPool.Count; ++i )
        {
            SpriteRenderer step = this.stepPool[i];
            if ( step.gameObject.activeSelf == false )
            {
                newStep = step;
                break;
            }
        }

        if ( newStep == null )
        {
            newStep = new GameObject( "Step" ).AddComponent<SpriteRenderer>();
            newStep.transform.parent = this.stepPoolObject.transform;
            newStep.sprite = this.stepSprite;
            stepPool.Add( newStep );
        }

        newStep.gameObject.SetActive( true );
        newStep.color = this.stepInitialColor;
        // Scales to 30 percent, with z following stepScale.x; for example, stepScale (1, 2) gives
        // (0.3, 0.6, 0.3).
        newStep.transform.localScale = new Vector3( this.stepScale.x * 0.3f, this.stepScale.y * 0.3f, this.stepScale.x * 0.3f );

        return newStep;
    }

    void UpdateFading()
    {
        for ( int i = 0; i < this.stepPool.Count; ++i )
        {
            SpriteRenderer step = this.stepPool[i];
            if ( step.gameObject.activeSelf )
            {
                Color col = step.color;
                if ( col.a > 0.0f )
                {
                    // Alpha drops by deltaTime × fadingSpeed, so at 0.1 an opaque step fades out
                    // in 10 s and is deactivated on the following frame.
                    step.color = new Color( col.r, col.g, col.b, Mathf.Max( 0.0f, col.a - Time.deltaTime * this.fadingSpeed ) );
                }
                else
                {
                    step.gameObject.SetActive( false );
                }
            }
        }
    }

    private void Update()
    {
        UpdateFading();
    }

    public void FootStep( int stepId )
    {
        // Indices past the end of stepOffsets are ignored.
        if ( stepId < this.stepOffsets.Length )
        {
            SpriteRenderer newStep = Create();
            // Points the sprite's forward axis up and its up axis along the horizontal facing,
            // which lays the sprite flat.
            Quaternion rotation = Quaternion.LookRotation( Vector3.up, new Vector3( transform.forward.x, 0.0f, transform.forward.z ) );

            if ( stepId % 2 != 0 )
            {
                newStep.transform.rotation = rotation;
            }
            else
            {
                newStep.transform.rotation = Quaternion.LookRotation( Vector3.down, new Vector3( transform.forward.x, 0.0f, transform.forward.z ) );
            }

            Vector3 stepOffset = this.stepOffsets[stepId];
            // The offset is scaled by world scale and turned by the odd-step rotation for every
            // step, so offset.z becomes height and offset.y becomes distance along the facing.
            newStep.transform.position = transform.position + rotation * new Vector3(
                transform.lossyScale.x * stepOffset.x,
                transform.lossyScale.y * stepOffset.y,
                transform.lossyScale.z * stepOffset.z );
        }
    }
}
