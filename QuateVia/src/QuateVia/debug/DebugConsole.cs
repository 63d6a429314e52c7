/*
 * Drives an in-game text console: submitted input is echoed in green, passed to ConsoleCommands,
 * and the result appended to a length-capped StringBuilder shown in the Text component. The static
 * instance field tracks the live console so other code can toggle it. Clearing the input is
 * deferred to LateUpdate two frames after a submit, and Tab asks ConsoleCommands for an
 * autocompletion.
 */
using System.Collections;
using UnityEngine;
using System.Text;
using QuateVia;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Quatevia.debug
{
    public class DebugConsole : MonoBehaviour
    {
        public static DebugConsole instance = null;

        public ScrollRect scrollRect;
        public InputField inputField;
        public Text text;
        private int reset = 0;

        private StringBuilder sb = new StringBuilder();
        private int maxLength = 5000;

        ConsoleCommands consoleCommands;

        private const string userTypeStart = "<color=\"green\">";
        private const string userTypeEnd = "</color>";
        private const string typeMarker = "> ";
        private const string unknownError = "<color=\"red\">Unknown command</color>";

        private void Awake()
        {
            instance = this;
            // The close callback given to ConsoleCommands destroys the console's parent object,
            // not just this one.
            consoleCommands = new ConsoleCommands(() =>
            {
                Destroy(gameObject.transform.parent.gameObject);
            });
            // Seeds the history with whatever text the prefab already shows.
            sb.AppendLine(text.text);
        }

        private void OnEnable()
        {
            if (!Game.IsMobile)
                StartCoroutine(ActivateInput());
        }

        /// <summary>
        /// On non-mobile platforms the input field is focused after waiting two frames.
        /// </summary>
        IEnumerator ActivateInput()
        {
            yield return null;
            yield return null;
            inputField.ActivateInputField();
        }

        private void OnDestroy()
        {
            instance = null;
        }

        public void Submit()
        {
            // Ignored while the EventSystem is mid-selection; only a Submit button press in this
            // frame triggers handling.
            if (EventSystem.current.alreadySelecting) return;
            if (Input.GetButtonDown("Submit"))
            {
                HandleInput();
                // LateUpdate counts this down and clears and refocuses the input when it reaches
                // zero.
                reset = 2;
            }
        }

        void HandleInput()
        {
            Input.ResetInputAxes();
            // Blank or whitespace-only input is ignored and leaves the history unchanged.
            if (string.IsNullOrEmpty(inputField.text.Trim()))
            {
                return;
            }
            sb.Append("\n");
            sb.Append(userTypeStart);
            sb.Append(typeMarker);
            string inputtedCommand = inputField.text;
            sb.Append(inputtedCommand);
            sb.Append(userTypeEnd);

            // Do actual command execution and show result
            string result = consoleCommands.ParseCommand(inputtedCommand);
            if (!string.IsNullOrEmpty(result))
            {
                sb.Append("\n");
                sb.Append(result);
            }

            // Trims from the front up to the first newline at or after the overflow count, so only
            // whole lines are dropped; for example, at length 5200 everything through the first
            // newline at or after index 200 goes. If no newline follows, IndexOf gives -1 and
            // nothing is removed.
            if (sb.Length > maxLength)
            {
                int charactersToRemove = sb.Length - maxLength;
                string s = sb.ToString();
                int indexToCutFrom = s.IndexOf('\n', charactersToRemove);
                sb.Remove(0, indexToCutFrom + 1);
            }

            text.text = sb.ToString();
        }

        // BUG FIX: inputField.text was being set to multiple values on change (for example calling it in Submit would cause number of characters to double)
        private void LateUpdate()
        {
            // Reset
            if (reset > 0)
            {
                reset--;
                if (reset == 0)
                {
                    inputField.text = string.Empty;
                    inputField.ActivateInputField();
                    inputField.Select();
                    scrollRect.verticalNormalizedPosition = 0;    // Fixes "disappear bug"
                    inputField.text = string.Empty;
                    inputField.textComponent.text = string.Empty;
                    return;
                }
            }

            // Accept autocomplete on tab key
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                Input.ResetInputAxes();
                // A null result leaves the text unchanged; otherwise the caret moves to the end of
                // the completed text.
                string autocompletedText = consoleCommands.AutoCompleteCommand(inputField.text);
                if (autocompletedText != null)
                {
                    inputField.text = autocompletedText;
                    inputField.MoveTextEnd(false);
                }
            }
        }
    }
}
