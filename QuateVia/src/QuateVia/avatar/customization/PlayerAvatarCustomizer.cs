/*
 * Drives avatar colour customisation. A button forwards clicks to the customisation module, found
 * on the current module when none is assigned. The abstract chooser rebuilds one button per
 * unlocked colour on Start and on each later enable, but only when the number of colours differs
 * from the last build. It highlights the avatar's current colour, or falls back to the first new
 * button, and applies that colour through the subclass's SetColor.
 */
using System;
using System.Collections.Generic;
using QuateVia.levelselector;
using QuateVia.player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.avatar.customization
{
    public class ApplyAvatarButton : MonoBehaviour
    {
        public PlayerAvatarCustomization module;

        void Start()
        {
            if (module == null)
            {
                // Assumes the current module carries a PlayerAvatarCustomization component.
                module = GameModule.FindModule().GetComponent<PlayerAvatarCustomization>();
            }
        }

        public void OnClick()
        {
            module.Apply();
        }
    }

    public abstract class BaseColorChooser : MonoBehaviour
    {
        /// <summary>Get list of available colors based on avatar's unlocked properties.</summary>
        public abstract List<ColorUnlock> GetColors(Player player);
        public abstract void SetColor(ColorUnlock colorUnlock);
        protected abstract ColorUnlock GetDefaultColor();

        /// <summary>The active avatar this script is customizing</summary>
        [HideInInspector]
        public PlayerAvatar avatar;

        public Transform selectionHighlight;

        public GameObject colorChooseButtonPrefab;
        public RectTransform colorsHolder;

        /// <summary>
        /// Only the count is compared, so a different set of colours with the same count does not
        /// trigger a rebuild.
        /// </summary>
        protected int lastUnlockedColors = 0; //cached value of unlocked colors so we don't need to change them always when they haven't changed.

        public Player playerData { get; set; }
        private bool started = false;

        /// <summary>
        /// Falls back to the current player when none was assigned, then builds the first set of
        /// colours.
        /// </summary>
        void Start()
        {
            if (avatar == null)
            {
                Debug.LogWarning("No avatar set");
            }

            if (playerData == null)
            {
                playerData = PlayerHandler.CurrentPlayer;
            }

            started = true;
            
            CreateColors(GetColors(playerData));
        }

        /// <summary>
        /// started keeps OnEnable from building before Start has run; later enables rebuild only
        /// when the count changed.
        /// </summary>
        void OnEnable()
        {
            if (started)
            {
                CreateColors(GetColors(playerData));
            }
        }
        
        protected virtual bool NeedToCreateColors(List<ColorUnlock> unlockedColors)
        {
            return !(lastUnlockedColors == unlockedColors.Count);
        }

        void CreateColors(List<ColorUnlock> unlockedColors)
        {
            if (!NeedToCreateColors(unlockedColors))
            {
                return;
            }

            // Moves the highlight back under this chooser before the old buttons are destroyed, so
            // it is not destroyed along with them.
            SetSelected(null);

            if (colorsHolder.transform.childCount > 0)
            {
                for (int i = colorsHolder.transform.childCount - 1; i >= 0; i--)
                {
                    Destroy(colorsHolder.transform.GetChild(i).gameObject);
                }
            }

            lastUnlockedColors = unlockedColors.Count;
            // The list must hold at least one colour, because index 0 is read; with an avatar set,
            // the subclass's default colour replaces it.
            ColorUnlock currentColor = unlockedColors[0];
            if (avatar != null)
            {
                currentColor = GetDefaultColor();
            }
            
            Transform activeColorTransform = null;

            for (int i = 0; i < unlockedColors.Count; i++)
            {
                var button = Instantiate(colorChooseButtonPrefab);

                button.name = "Color_" + i;
                button.transform.SetParent(colorsHolder, false);

                var img = button.GetComponent<Image>();
                var color = unlockedColors[i];
                button.GetComponent<ColorSelectionButton>().colorUnlock = color;
                img.color = color.color;

                // The current colour is matched by prefabID, not by colour value.
                if (currentColor.prefabID == color.prefabID)
                {
                    activeColorTransform = button.transform;
                }
                
                var robot = button.AddOrGetComponent<TestRobotClickable>();
                // Each button gets an equal share of robot clicks; for example, 4 colours give
                // 0.25 each.
                robot.ClickProbability = 1 / (float)unlockedColors.Count;
            }

            if (activeColorTransform == null)
            {
                Debug.LogWarning("Could not find current color " + currentColor.prefabID);

                // Destroy takes effect at the end of the frame, so old buttons still count as
                // children here. Subtracting the new count therefore lands on the first newly
                // created button.
                activeColorTransform = colorsHolder.GetChild(colorsHolder.childCount - unlockedColors.Count);
            }

            SetSelected(activeColorTransform);
            var lastSelectedItem = activeColorTransform.GetComponent<ColorSelectionButton>();
            if (lastSelectedItem != null)
            {
                SetColor(lastSelectedItem.colorUnlock);
            }
        }

        /// <summary>
        /// Null hides the highlight and parents it to this chooser. Otherwise the highlight is
        /// shown under t, and its Graphic is toggled off and on to force a redraw.
        /// </summary>
        public void SetSelected(Transform t)
        {
            if (t == null)
            {
                selectionHighlight.SetParent(transform, false);
                selectionHighlight.gameObject.SetActive(false);
            }
            else
            {
                selectionHighlight.gameObject.SetActive(true);
                selectionHighlight.SetParent(t, false);

                //HACK: force selection component to be redrawn.. Since otherwise it'll reset to wrong sprite when animator is enabled again.
                //will only occur when a shopping right is bought and applied and elements are recreated..
                var comp = selectionHighlight.GetComponent<Graphic>();
                comp.enabled = false;
                comp.enabled = true;
            }
        }
    }
}
