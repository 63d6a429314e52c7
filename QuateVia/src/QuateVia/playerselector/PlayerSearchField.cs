/*
 * Cleans text typed into a player search box and passes it to the PlayerSelector as the search
 * term. When nothing matches, it shows an exclamation icon and turns the field red. Ending the
 * edit while that error shows enables the shake component.
 */
using QuateVia.player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.playerselector {
    public class PlayerSearchField : MonoBehaviour {
        [SerializeField] private TMP_InputField inputField;
        [SerializeField] private PlayerSelector playerSelector;
        [SerializeField] private GameObject exclamation;
        [SerializeField] private Shake shake;
        private string previousRawText = string.Empty;

        [SerializeField] private Color normalColor = Color.white;
        [SerializeField] private Color errorColor = Color.red;

        public void Start() {
            if (!Game.IsMobile) {
                inputField.ActivateInputField();
            }
        }

        public void TextUpdated() {
            string newText = inputField.text;  // == rawText

            // Rewriting inputField.text below calls this method again; this check stops that
            // second call from filtering twice.
            if (previousRawText == newText) {
                return;
            }

            string cleanedText = Player.CleanPlayerName(newText);
            inputField.text = cleanedText;  // this may re-enter this method 1 time
            previousRawText = cleanedText;

            // A result of zero or less from UpdateSearchTerm counts as no match.
            ShowError(playerSelector.UpdateSearchTerm(cleanedText, true) <= 0);
        }

        private void ShowError(bool value) {
            exclamation.SetActive(value);
            inputField.image.color = value ? errorColor : normalColor;
        }

        public void EndEdit() {
            if (exclamation.activeSelf) {
                shake.enabled = true;
            }
        }
    }
}
