using Quatevia.debug;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuateVia.debug
{
    /// <summary>
    /// The keyboard part of the debug console's input field (on the console of the "DebugConsole"
    /// prefab): while the field has the focus, the typed text (Input.inputString, backspace
    /// included) goes into it, and the Submit button ends the edit, whose end-edit event calls
    /// DebugConsole.Submit. Makes an EventSystem when the scene has none, since the console
    /// selects its field through it.
    /// </summary>
    public class DebugConsoleInput : MonoBehaviour
    {
        public InputField inputField;

        private void Awake()
        {
            DebugConsole console = GetComponent<DebugConsole>();
            if (EventSystem.current == null)
            {
                gameObject.AddComponent<EventSystem>();
            }
            if (inputField.textComponent == null)
            {
                inputField.textComponent = inputField.GetComponentInChildren<Text>(true);
            }
            inputField.onEndEdit.AddListener(text => console.Submit());
        }

        private void Update()
        {
            if (!inputField.isFocused)
            {
                return;
            }
            string typed = Input.inputString;
            if (typed.Length > 0)
            {
                string text = inputField.text;
                foreach (char c in typed)
                {
                    if (c == '\b')
                    {
                        text = text.Length > 0 ? text.Substring(0, text.Length - 1) : text;
                    }
                    else if (c != '\n' && c != '\r')
                    {
                        text += c;
                    }
                }
                inputField.text = text;
                inputField.MoveTextEnd(false);
            }
            if (Input.GetButtonDown("Submit"))
            {
                inputField.DeactivateInputField();
            }
        }
    }
}
