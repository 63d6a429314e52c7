using UnityEngine;

/// <summary>
/// Resizes the background quad to be the same size as the camera's viewport
/// This script expects to be attached to a quad
/// The camera must be a static orthographic camera
/// </summary>
public class ModuleBackground : MonoBehaviour
{
    /// <summary>
    /// Falls back to Camera.main, then to any camera found in the scene; with no camera at all, the
    /// orthographic check in Awake fails.
    /// </summary>
    public Camera orthoCam;
    public Vector2 gradientAreaMin = new Vector2(0f, 0f);
    public Vector2 gradientAreaMax = new Vector2(1f, 1f); 
    [SerializeField] private bool centered;
    private Sprite sprite;

    public bool LockBackground
    {
        get;
        set;
    }

    /// <summary>
    /// This function is called when the script is loaded or a value is changed in the Inspector (Editor function only).
    /// </summary>
    void OnValidate()
    {
        // Both corners are fractions of the view, kept in 0..1 so the gradient area cannot extend
        // past the camera.
        gradientAreaMin.x = Mathf.Clamp01(gradientAreaMin.x);
        gradientAreaMin.y = Mathf.Clamp01(gradientAreaMin.y);
        gradientAreaMax.x = Mathf.Clamp01(gradientAreaMax.x);
        gradientAreaMax.y = Mathf.Clamp01(gradientAreaMax.y);
    }

    private void Awake()
    {
        if (orthoCam == null)	
        {
            orthoCam = Camera.main;
            if(orthoCam == null)
            {
                orthoCam = FindObjectOfType<Camera>();
            }
        }
        if (!orthoCam.orthographic)
        {
            Debug.LogError("Background script expects orthographic camera");
        }
        //Sprite attached? It's returned by GetComponentInChildren
        SpriteRenderer rend = GetComponentInChildren<SpriteRenderer>();
        if (rend)
            sprite = rend.sprite;
    }
    private Transform _transform;
    private Renderer _renderer;
    private void OnEnable()
    {
        // The renderer may sit on a child; without one, AdjustBackground returns early because it
        // needs renderer bounds.
        _renderer = GetComponent<Renderer>();
        if (_renderer == null)
            _renderer = GetComponentInChildren<Renderer>();
        _transform = transform;

        // Registered on every enable and detached on disable, so a re-enabled background keeps
        // following resolution changes.
        ResolutionChange.Instance.AttachListener(AdjustBackground, true);
    }
    private void Start()
    {
        AdjustBackground();

    }

    private void OnDisable()
    {
        // While the game is exiting, detaching is skipped, since the resolution listener may
        // already be torn down.
        if (!QuateVia.Game.Exited) {
            ResolutionChange.DetachListener(AdjustBackground);
        }
    }


    public void AdjustBackground()
    {
        if (LockBackground || !orthoCam.orthographic || !_renderer) return; //has to be other wise unable to fetch bounds
        Vector2 backgroundSize = Vector2.one;
        /*
		 * Sprite always had to be resized the right size because it always just repeated the texture instead of resizing it
		 * So i'm calculating it's size to equal bounds.size and save it beforehand
		 * I can't scale 3d bounds because that would distort the channel on the axis its currently on
		 */
        if (sprite != null)
        {
            Rect spriteSize = sprite.textureRect;
            // Pixels per unit from the texture width over the world width, e.g. 1024 px over 10.24
            // units gives 100, so the size comes out in world units.
            float ppu = spriteSize.width / sprite.bounds.size.x;
            backgroundSize = new Vector2(spriteSize.width / ppu, spriteSize.height / ppu);
        }
        else
        {
            // Scale is reset first so the renderer bounds measure the unscaled quad rather than
            // the previous fit.
            _transform.localScale = Vector3.one;
            backgroundSize = _renderer.bounds.size;
            // The size is shrunk by a tiny amount so the stretched quad slightly overshoots the
            // view and leaves no gap at the edges.
            backgroundSize.x -= 0.005f;
            backgroundSize.y -= 0.005f;
        }
        
        // Orthographic size is half the view height, e.g. size 5 at aspect 16:9 gives a view of 10
        // by 17.78 units.
        float verticalSize = orthoCam.orthographicSize * 2f;
        float horzSize = verticalSize * orthoCam.aspect;
        float zoomHorz = horzSize / backgroundSize.x;
        float zoomVert = verticalSize / backgroundSize.y;
        if(sprite != null) {
            // The larger zoom is used so the sprite covers the whole view without distortion and
            // crops the other axis.
            float mostZoom = Mathf.Max(zoomHorz, zoomVert);
            _transform.localScale = new Vector3(mostZoom, mostZoom, _transform.localScale.z);
            Vector3 spriteSize = (sprite != null ? sprite.bounds.size : (Vector3)backgroundSize) * mostZoom;
            float yPos = 0f;
            if (!centered) {
                // When not centered, the sprite's bottom edge is aligned with the bottom of the
                // view.
                yPos = -orthoCam.orthographicSize + (spriteSize.y*0.5f);
            }  
            _transform.position = new Vector3(0, yPos, _transform.position.z);
        } else {
            // Gradient quad is kind of special. It is resized to be exactly the same as the camera area, 
            // and then it is positioned depending on the gradientArea min and max, which denote the areas where the gradient should be.
            // If they are set to 0,0 and 1,1, the gradient will fill the whole view area, and the positioning will take back exactly to the center

            float w = (gradientAreaMax.x - gradientAreaMin.x);
            float h = (gradientAreaMax.y - gradientAreaMin.y);
            // The per-axis zoom is scaled to the gradient fraction, e.g. a width of 0.5 makes the
            // quad half the view wide.
            zoomHorz = zoomHorz * w;
            zoomVert = zoomVert * h;
            _transform.localScale = new Vector3(zoomHorz, zoomVert, _transform.localScale.z);
            // The first term puts the quad's left edge on the view's left edge, and the second
            // shifts it by the min fraction; with 0,0 and 1,1 the result is 0.
            float xPos = ((-horzSize + (backgroundSize.x * zoomHorz)) * 0.5f) + (gradientAreaMin.x * horzSize);
            float yPos =  ((-verticalSize + (backgroundSize.y * zoomVert)) * 0.5f) + (gradientAreaMin.y * verticalSize);
            _transform.position = new Vector3(xPos, yPos, _transform.position.z);
        }
    }
}
