using UnityEngine;
using System.Collections.Generic;
using System;
using TMPro;

namespace QuateVia.ingame {
    public class ItemTextResizer {
        /// <summary>
        /// Gathers the first text under each object; objects without one are skipped.
        /// </summary>
        internal static void NormalizeTextSize<T>(IList<T> textObjects) where T : MonoBehaviour {
            List<TMP_Text> texts = new List<TMP_Text> ();
            for (int i = 0; i < textObjects.Count; i++) {
                GameObject obj = textObjects [i].gameObject;
                TMP_Text text = obj.GetComponentInChildrenRecursive<TMP_Text> ();
                if (text != null) {
                    texts.Add (text);
                }
            }
            NormalizeTextSizeTMP (texts);
        }

        internal static void NormalizeTextSizeTMP(IList<TMP_Text> texts, bool applyWeight = true) {
			if (texts == null) {
				throw new ArgumentNullException ("texts must not be null");
			}
            if (texts.Count == 0) {
                return;
            }

			// Check whether we have more than one word in any of the texts
			bool enableWordWrap = false;
			foreach (TMP_Text text in texts) {
				// Nine characters or more with a space counts as multi-word text that needs
				// wrapping.
				if (text.text.Length >= 9 && text.text.Contains (" ")) {
					// Enable word wrap to make sure longer texts fit nicely inside bounds
					enableWordWrap = true;
					break;
				}
			}

            float maxWidth = 0f;
            float bestSize = 0f;
            int maxChars = 0;
			TMP_Text largestText = null;

            // Enable word wrapping for preferred width calculation (otherwise all words are checked against max width)
            for (int i = 0; i < texts.Count; i++) {
                TMP_Text text = texts [i];
                // Disable rendering, enable wordwrap, disable autosize and set to minimum size for preferred width calculation
                text.renderMode = TextRenderFlags.DontRender;
                text.enableWordWrapping = enableWordWrap;
                text.enableAutoSizing = false;
                // Measuring at the minimum size with auto-size off makes widths comparable across
                // texts.
                text.fontSize = text.fontSizeMin;
                // Calculate the preferred width of each text
                Vector2 preferredSize = text.GetPreferredValues ();
                float calcWidth = preferredSize.x;

                text.ForceMeshUpdate ();
                // Find out largest width
                if (calcWidth > maxWidth) {
                    maxWidth = calcWidth;
					largestText = text;
                }

                // Find out the maximum amount of chars.
                if (text.textInfo.characterCount > maxChars) {
                    maxChars = text.textInfo.characterCount;
                }
            }

			// Reached when no text measures wider than zero, for example when all are empty.
			if (largestText == null) {
				Debug.LogError ("Didn't find largest text!");
				return;
			}

			// Find the correct font size for the largest width object
			largestText.enableAutoSizing = true;
			largestText.renderMode = TextRenderFlags.DontRender;
			largestText.ForceMeshUpdate (true);
			bestSize = largestText.fontSize;
			largestText.enableAutoSizing = false;

			// Apply the same font size to all objects
			float fontWeight = applyWeight ? GetFontWeight (maxChars) : 1f;
			for (int i = 0; i < texts.Count; i++) {
				TMP_Text text = texts [i];
				text.renderMode = TextRenderFlags.Render;
				text.fontSize = bestSize * fontWeight;
			}
        }

        /// <summary>
        /// Counts under 2 keep full size; 2 gives 0.9, 3 and 4 give 0.8, 5 or more give 0.9.
        /// </summary>
        private static float GetFontWeight(int maxLetters) {
            float fontWeight = 1.0f;
            if (maxLetters >= 5) {
                fontWeight = 0.9f;
            } else if (maxLetters >= 4) {
                fontWeight = 0.8f;
            } else if (maxLetters >= 3) {
                fontWeight = 0.8f;
            } else if (maxLetters >= 2) {
                fontWeight = 0.9f;
            }
            return fontWeight;
        }
    }
}
