using UnityEngine;

namespace QuateVia.ingame
{
    /// <summary>
    /// An item object drawn as a sprite (a bubble, a letter block) with its text on top. The
    /// background sprite and its colour can be changed for feedback; ResetTrialObject restores
    /// the ones the object was made with.
    /// </summary>
    public class SpriteTrialObject : TrialObject
    {
        private static readonly Color DISABLED_COLOR = new Color(0.6f, 0.6f, 0.6f, 1f);

        [Header("SpriteTrialObject")]
        [Tooltip("The background sprite; the object's own SpriteRenderer when not set.")]
        [SerializeField]
        private SpriteRenderer backRenderer;

        private Sprite defaultSprite;
        private Color defaultColor = Color.white;

        /// <summary>
        /// True keeps a disabled object in its own colours instead of greying it out (used when
        /// the object's looks tell something else, e.g. a block lying in a slot).
        /// </summary>
        public bool IgnoreDisabledGreyout { get; set; }

        public Sprite BackSprite
        {
            get { return backRenderer != null ? backRenderer.sprite : null; }
            set
            {
                if (backRenderer != null)
                {
                    backRenderer.sprite = value;
                }
            }
        }

        public Color BackSpriteColor
        {
            get { return backRenderer != null ? backRenderer.color : Color.white; }
            set
            {
                if (backRenderer != null)
                {
                    backRenderer.color = value;
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();
            if (backRenderer == null)
            {
                backRenderer = GetComponent<SpriteRenderer>();
            }
            if (backRenderer != null)
            {
                defaultSprite = backRenderer.sprite;
                defaultColor = backRenderer.color;
            }
        }

        protected override void Activate()
        {
            base.Activate();
            if (!IgnoreDisabledGreyout)
            {
                BackSpriteColor = defaultColor;
            }
        }

        protected override void Disable()
        {
            base.Disable();
            if (!IgnoreDisabledGreyout)
            {
                BackSpriteColor = defaultColor * DISABLED_COLOR;
            }
        }

        public override void ResetTrialObject()
        {
            base.ResetTrialObject();
            IgnoreDisabledGreyout = false;
            BackSprite = defaultSprite;
            BackSpriteColor = defaultColor;
        }
    }
}
