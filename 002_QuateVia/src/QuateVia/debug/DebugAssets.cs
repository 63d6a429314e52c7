using Quatevia.debug;
using QuateVia.RobotRunner;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuateVia.debug
{
    /// <summary>
    /// The debug layer's prefabs and the robot runner. DebugCommands instantiates the prefabs
    /// "DebugConsole" and "FPSDebugCanvas" from Resources; where they come back blank (no asset
    /// file), Ensure fills the loaded prefab with what the console and the overlay need, as the
    /// prefab asset holds it. It also puts the RobotBatchRunner on the persistent object.
    /// </summary>
    internal static class DebugAssets
    {
        internal static void Ensure()
        {
            FillConsolePrefab(Resources.Load("DebugConsole") as GameObject);
            FillFPSPrefab(Resources.Load<GameObject>("FPSDebugCanvas"));
            Game.PersistentObject.AddOrGetComponent<RobotBatchRunner>();
        }

        /// <summary>
        /// A canvas holding the console: its scrolling log text and its input field, and the
        /// ConsoleKeys that types into the field and submits it.
        /// </summary>
        private static void FillConsolePrefab(GameObject prefab)
        {
            if (prefab == null || prefab.GetComponentInChildren<DebugConsole>(true) != null)
            {
                return;
            }
            prefab.AddComponent<Canvas>().sortingOrder = 1000;
            GameObject consoleObject = NewChild(prefab, "Console");
            ScrollRect scrollRect = consoleObject.AddComponent<ScrollRect>();
            Text log = NewChild(consoleObject, "Log").AddComponent<Text>();
            log.text = "Debug console: \"list\" shows the commands, Tab completes a command";
            scrollRect.content = log.rectTransform;
            InputField inputField = NewChild(consoleObject, "Input").AddComponent<InputField>();
            inputField.textComponent = NewChild(inputField.gameObject, "Text").AddComponent<Text>();
            DebugConsole console = consoleObject.AddComponent<DebugConsole>();
            console.scrollRect = scrollRect;
            console.text = log;
            console.inputField = inputField;
            consoleObject.AddComponent<ConsoleKeys>().inputField = inputField;
        }

        /// <summary>A canvas with the FPSScript and the text that DebugCommands writes the rate to.</summary>
        private static void FillFPSPrefab(GameObject prefab)
        {
            if (prefab == null || prefab.GetComponent<FPSScript>() != null)
            {
                return;
            }
            prefab.AddComponent<Canvas>().sortingOrder = 1000;
            prefab.AddComponent<FPSScript>();
            NewChild(prefab, "FPSText").AddComponent<Text>();
        }

        /// <summary>A UI child; under a prefab it is part of the asset (not in a scene).</summary>
        private static GameObject NewChild(GameObject parent, string name)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            child.AddComponent<RectTransform>();
            return child;
        }

        /// <summary>
        /// The keyboard part of the console's input field: while the field has the focus, the typed
        /// text (Input.inputString, backspace included) goes into it, and the Submit button ends
        /// the edit, which calls DebugConsole.Submit as the prefab's end-edit event does. Makes an
        /// EventSystem when the scene has none, since the console selects its field through it.
        /// </summary>
        internal class ConsoleKeys : MonoBehaviour
        {
            public InputField inputField;

            private void Awake()
            {
                DebugConsole console = GetComponent<DebugConsole>();
                if (EventSystem.current == null)
                {
                    gameObject.AddComponent<EventSystem>();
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
}
