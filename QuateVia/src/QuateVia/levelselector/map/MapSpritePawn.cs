/*
 * Draws a map pawn through a SpriteRenderer, which is found among its children the first time it
 * is needed. Picture and alpha both go through that renderer, and the saved data is the object
 * name plus its grid cell.
 */
using UnityEngine;

namespace QuateVia.levelselector.map
{
    /// <summary>
    /// A map pawn drawn as a picture; it saves its name as its ID and its grid cell.
    /// </summary>
    public class MapSpritePawn : MapPawn
    {
        [SerializeField]
        private SpriteRenderer spriteRenderer;

        private SpriteRenderer Renderer
        {
            get
            {
                if (spriteRenderer == null)
                {
                    // The result is cached. GetComponentInChildren also searches this object, so
                    // the renderer may sit here or on a child.
                    spriteRenderer = GetComponentInChildren<SpriteRenderer>();
                }
                return spriteRenderer;
            }
        }

        public Sprite Picture
        {
            get { return Renderer.sprite; }
            set { Renderer.sprite = value; }
        }

        public override float Alpha
        {
            get { return Renderer.color.a; }
            set
            {
                // Color is a struct, so it is copied, changed and assigned back. Changing the
                // copy's alpha alone would not reach the renderer.
                Color color = Renderer.color;
                color.a = value;
                Renderer.color = color;
            }
        }

        public override MapLevelProgress.Pawn GetProgressData()
        {
            return new MapLevelProgress.Pawn(name, Positioner.GetPosition());
        }
    }
}
