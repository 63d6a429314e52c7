using QuateVia.avatar;
using QuateVia.player;
using TMPro;
using UnityEngine;

namespace QuateVia.playerselector
{
    /// <summary>
    /// One entry of the player selector's scrolling list: a player's avatar and name, or (with a
    /// player of ID -1) the new player button. A click tells the player selector, which scrolls to
    /// the entry or selects its player.
    /// </summary>
    public class SelectablePlayer : MonoBehaviour
    {
        /// <summary>
        /// Parent of the avatar model (or its replacement).
        /// </summary>
        public Transform avatarHolder;
        public TMP_Text playerName;

        [HideInInspector]
        public PlayerSelector playerSelector;
        [HideInInspector]
        public PlayerAvatar playerAvatar;
        [HideInInspector]
        public BaseAvatarExpressions avatarExpressions;
        [HideInInspector]
        public AvatarExpressions legacyAvatarExpressions;

        /// <summary>
        /// The player of this entry; ID -1 for the new player button.
        /// </summary>
        public Player PlayerData { get; set; }

        public RectTransform rectTrans
        {
            get { return gameObject.AddOrGetComponent<RectTransform>(); }
        }

        /// <summary>
        /// The entry was clicked: the selector scrolls to it, or selects it when it is centred.
        /// </summary>
        public void OnClick()
        {
            if (playerSelector == null)
            {
                playerSelector = FindObjectOfType<PlayerSelector>();
            }
            if (playerSelector != null)
            {
                playerSelector.PlayerClicked(this);
            }
        }

        /// <summary>
        /// Runs or stops the avatar's animators (stopped while the entry is off the centre).
        /// </summary>
        public void EnableAnimation(bool enable)
        {
            foreach (Animator animator in avatarHolder.GetComponentsInChildren<Animator>(true))
            {
                animator.enabled = enable;
            }
        }

        /// <summary>
        /// Shows or hides the avatar; the name stays, so the list keeps its layout.
        /// </summary>
        public void SetVisible(bool visible)
        {
            if (avatarHolder.gameObject.activeSelf != visible)
            {
                avatarHolder.gameObject.SetActive(visible);
            }
        }
    }
}
