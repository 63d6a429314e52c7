/*
 * Selectable symbol in a temple trial that sits on a TempleTile and shows either a sprite symbol
 * or text. Its symbol objects are active only while both ShowSymbol and IsVisible are on.
 * SetSymbol scales the sprite and its camera-facing billboard and fits the click collider. The
 * activation states switch clickability, hover pulses and tint. The answer animations freeze
 * billboard facing and tween the text or rotate the billboard. ResetTrialObject returns the object
 * to a blank, inactive state for reuse.
 */
using Prime31;
using Prime31.GoKitLite;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.sound;
using UnityEngine;

public class TempleTrialObject : TrialObject
{
    [SerializeField]
    private float symbolSizeUnits = 1f;

    [SerializeField]
    private float billboardSize = 1f;
    
    [SerializeField]
    private SpriteRenderer symbolRenderer;

    [SerializeField]
    private Transform symbolBillboard;

    [SerializeField]
    private SpriteRenderer symbolBillboardRenderer;

    [SerializeField]
    private Color activatedColor = Color.white;
    
    [SerializeField]
    private Color deactivatedColor = Color.white;
        
    /// <summary>
    /// Original billboard collider radius from Awake; SetSymbol derives each new radius from it, so
    /// repeated calls don't compound.
    /// </summary>
    private float colliderSize;
    
    private Animator animator;
    /// <summary>
    /// While true, UpdateBillboard keeps the billboard turned to the target; the answer animations
    /// clear it and reset sets it again.
    /// </summary>
    private bool needToFaceCamera;
    private bool isVisible = true;
    private int rotationTweenID;
    
    /// <summary>
    /// Trigger hashes are computed once so the SetTrigger calls skip string lookups.
    /// </summary>
    private static readonly int ANIM_CORRECT = Animator.StringToHash("Correct");
    private static readonly int ANIM_WRONG = Animator.StringToHash("Wrong");
    private static readonly int ANIM_RESET = Animator.StringToHash("Reset");
    public static readonly int ANIM_FADE = Animator.StringToHash("Fade");

    private TempleGame game;

    public Color BillboardColor
    {
        get { return symbolBillboardRenderer.color; }
        set { symbolBillboardRenderer.color = value; }
    }

    private TempleTile tile;
    public TempleTile Tile
    {
        get
        {
            return tile;
        }
        set
        {
            tile = value;
            if (tile != null)
            {
                // Setting a tile snaps the object to the tile's resting position; clearing it
                // leaves the object where it is.
                transform.position = tile.OriginalPos;
            }
        }
    }
    
    public bool ShowSymbol {
        // Stored in the symbol renderer's enabled flag, which stays set even while IsVisible keeps
        // the objects inactive.
        get => symbolRenderer.enabled; 
        set
        {
            symbolRenderer.gameObject.SetActive(value && IsVisible);
            symbolBillboard.gameObject.SetActive(value && IsVisible);
            symbolRenderer.enabled = value;
        }
    }

    public bool IsVisible
    {
        get { return isVisible; }
        set
        {
            isVisible = value;
            // Re-checks ShowSymbol, so making the object visible does not reveal a hidden symbol;
            // the text component follows IsVisible alone.
            symbolRenderer.gameObject.SetActive(value && ShowSymbol);
            symbolBillboardRenderer.gameObject.SetActive(value && ShowSymbol);
            text.enabled = value;
        }
    }

    public void AddClickHandler(GameEventListener<MouseClickedEvent> listener)
    {
        // The listener is attached to both the billboard and the text, so a click on either
        // reaches it.
        symbolBillboard.gameObject.AddEventListener(listener);
        text.gameObject.AddEventListener(listener);
    }

    public void RemoveClickHandlers()
    {
        // Removes every MouseClickedEvent listener on both objects, not just those added through
        // AddClickHandler.
        symbolBillboard.gameObject.RemoveEventListeners<MouseClickedEvent>();
        text.gameObject.RemoveEventListeners<MouseClickedEvent>();
    }
    
    protected override void Awake()
    {
        base.Awake();
        
        // Read before any SetSymbol call changes the radius.
        colliderSize = symbolBillboard.GetComponent<SphereCollider>().radius;
        animator = GetComponent<Animator>();
        
        TextEnabled = false;
    }

    private void OnDestroy()
    {
        StopRotationAnim();
    }

    public void SetSymbol(Sprite symbol, TempleGame game)
    {
        this.game = game;

        symbolRenderer.sprite = symbol;
        symbolBillboardRenderer.sprite = symbol;

        // Scales the sprite so its larger side equals symbolSizeUnits; a null sprite keeps scale
        // 1. A 2 by 4 unit sprite with symbolSizeUnits 1 gets scale 0.25.
        float scale = symbol != null ? 
            symbolSizeUnits / Mathf.Max(symbol.bounds.size.x, symbol.bounds.size.y) 
            : 1;
        
        symbolRenderer.transform.localScale = new Vector3(scale, scale, scale);
        
        symbolBillboard.localScale = new Vector3(scale * billboardSize, scale * billboardSize, scale * billboardSize);
        SphereCollider symbolCollider = symbolBillboard.GetComponent<SphereCollider>();
        // Evaluated as colliderSize times (1 / scale) times billboardSize; for scale 0.25 and
        // billboardSize 1, the local radius is four times the original.
        symbolCollider.radius = colliderSize * (1f / scale * billboardSize);
                
        // Writes the field directly so the ShowSymbol assignment below activates both symbol
        // objects.
        isVisible = true;
        ShowSymbol = true;
        needToFaceCamera = true;
    }
    
    public void UpdateBillboard(Transform target)
    {
        if (needToFaceCamera)
        {
            symbolBillboard.forward = target.forward;
        }
    }
    
    public void CorrectAnim(Color correctColor)
    {
        animator.SetTrigger(ANIM_CORRECT);
        needToFaceCamera = false;
        
        if (TextEnabled)
        {
            ColorTweenProperty colorTween = new ColorTweenProperty(text, "color", correctColor, false);
            // The text turns to the correct colour over 0.25 s, then fades its alpha to 0 over one
            // second.
            GoKitLite.instance.propertyTween(text.transform, colorTween, 0.25f)
                .next(1, new FloatTweenProperty(text, "alpha", 0, false));
        }
    }
    
    public void WrongAnim(Color wrongColor)
    {
        animator.SetTrigger(ANIM_WRONG);
        needToFaceCamera = false;
        
        if (TextEnabled)
        {
            ColorTweenProperty colorTween = new ColorTweenProperty(text, "color", wrongColor, false);
            GoKitLite.instance.propertyTween(text.transform, colorTween, 0.25f);
        }
        else 
        {
            // Without text, the billboard spins to 270 degrees on z over 1.25 s after a 0.25 s
            // delay; the tween ID is kept so StopRotationAnim can cancel it.
            rotationTweenID = GoKitLite.instance.localRotationTo(symbolBillboard, 1.25f, new Vector3(0f, 0f, 270f), true)
                .setEaseFunction(GoKitLiteEasing.Back.EaseInOut).setDelay(0.25f).getId();
        }
    }
    
    private void SpawnWrongParticles()
    {
        // The spawned smoke puff is set not to loop and is destroyed after 1.5 s; the sound plays
        // with a random factor between 0.9 and 1.1.
        GameObject instantiatedPuffPrefab = Instantiate(game.smokePuffPrefab, symbolBillboard.position, game.smokePuffPrefab.transform.rotation);
        ParticleSystem puffsParticles = instantiatedPuffPrefab.GetComponent<ParticleSystem>();
        ParticleSystem.MainModule mainModule = puffsParticles.main;
        mainModule.loop = false;
        Destroy(instantiatedPuffPrefab, 1.5f);
        
        SoundEngine.Instance.Play(game.smokePuffSound, 1f, Random.Range(0.9f, 1.1f));
    }
    
    private void StopRotationAnim()
    {
        // Skipped when no rotation tween was recorded or GoKitLite no longer exists; clearing the
        // ID prevents a second stop.
        if (rotationTweenID > 0 && GoKitLite.HasInstance)
        {
            GoKitLite.instance.stopTween(rotationTweenID, false);
            rotationTweenID = 0;
        }
    }
    
    protected override void Activate()
    {
        gameObject.SetActive(true);
        
        symbolBillboard.gameObject.SetClickable(true);
        symbolBillboard.GetComponent<HoverPulse>().enabled = true;
        
        text.gameObject.SetClickable(true);
        text.GetComponent<HoverPulse>().enabled = true;

        BillboardColor = activatedColor;

        // Text answers hide the sprite symbol; symbol answers show it.
        ShowSymbol = !TextEnabled;
    }

    protected override void Deactivate()
    {
        // Unlike Disable, this hides the symbol but leaves the hover pulses and tint unchanged.
        symbolBillboard.gameObject.SetClickable(false);
        
        text.gameObject.SetClickable(false);
        
        ShowSymbol = false;
    }

    protected override void Disable()
    {
        // Keeps the symbol shown but turns off clicks and hover pulses and applies the deactivated
        // tint.
        symbolBillboard.gameObject.SetClickable(false);
        symbolBillboard.GetComponent<HoverPulse>().enabled = false;
        
        text.gameObject.SetClickable(false);
        text.GetComponent<HoverPulse>().enabled = false;

        BillboardColor = deactivatedColor;
    }
    
    public override void ResetTrialObject()
    {
        // The animator is re-enabled first; the reset trigger is sent only once it is initialized.
        animator.enabled = true;
        
        if (animator.isInitialized)
        {
            animator.SetTrigger(ANIM_RESET);
        }
            
        // The base reset runs before the object is deactivated and its sprites, tile, text and
        // listeners are cleared.
        base.ResetTrialObject();
        gameObject.SetActive(false);
        
        symbolRenderer.sprite = null;
        symbolBillboardRenderer.sprite = null;
        ShowSymbol = false;
        // Clearing the tile does not move the object.
        Tile = null;
        needToFaceCamera = true;
        StopRotationAnim();
        TextEnabled = false;
        text.text = null;
        text.color = Color.white;
        RemoveClickHandlers();
        symbolBillboard.GetComponent<HoverPulse>().enabled = false;
    }
}
