using QuateVia.avatar;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.adventuremap {
    /// <summary>
    /// Button shown while the avatar is scaled by a card: shows what was scaled (bigger or smaller,
    /// whole body or head) and, when clicked, ends the scaling.
    /// </summary>
    public class RevertAvatarScale : MonoBehaviour {
        public Image image;
        public Sprite avatarBigger;
        public Sprite avatarSmaller;
        public Sprite headBigger;
        public Sprite headSmaller;

        /// <summary>
        /// Picks the sprite for the scaled part and direction (the mean of the scale factors).
        /// </summary>
        public void SelectScalerSprite(AvatarBodyPart bodyPart, Vector3 scaleMul) {
            bool bigger = (scaleMul.x + scaleMul.y + scaleMul.z) / 3f >= 1f;
            Sprite sprite;
            if (bodyPart == AvatarBodyPart.Head) {
                sprite = bigger ? headBigger : headSmaller;
            } else {
                sprite = bigger ? avatarBigger : avatarSmaller;
            }
            if (image == null) { image = GetComponent<Image>(); }
            if (image != null) { image.sprite = sprite; }
        }

        /// <summary>
        /// Ends the running avatar scaling.
        /// </summary>
        public void RevertScale() {
            var scaler = FindObjectOfType<TimedAvatarScaler>();
            if (scaler != null) {
                Destroy(scaler);
            }
            if (AdventureMapLevelSelector.HasInstance) {
                AdventureMapLevelSelector.Instance.OnAvatarScaleFinished();
            }
        }
    }
}
