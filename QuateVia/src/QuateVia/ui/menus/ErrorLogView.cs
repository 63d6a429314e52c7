/*
 * Mirrors log messages into an on-screen list in debug builds, opening the view as a menu when
 * text arrives. A static reference to the live instance is set in Awake and cleared in OnDestroy.
 * This reference lets the static logging methods reach the content holder and the text template.
 */
using TMPro;
using UnityEngine;

namespace QuateVia.ui.menus
{
    public class ErrorLogView : BaseMenu
    {
        [SerializeField]
        private Transform content;

        [SerializeField]
        private TMP_Text messageTextModel;

        private static ErrorLogView _instance;
        public static bool HasInstance => _instance != null;

        private void Awake()
        {
            _instance = this;
            messageTextModel.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            _instance = null;
        }

        internal override bool HandleESCPress()
        {
            // ESC in this view quits the application instead of going back.
            QuitGame();
            return true;
        }

        public static void Open()
        {
            if (MenuManager.Instance.CanSwitchToMenu("ErrorLogView"))
            {
                MenuManager.Instance.SwitchMenu("ErrorLogView");
            }
        }

        public static void AppendText(string text)
        {
            if (!Game.IsDebugBuild)
                return;

            Open();

            // If no instance exists after Open, the text is not shown on screen, though the Log
            // wrappers have already sent it to the console.
            if (_instance == null)
                return;

            var entry = Instantiate(_instance.messageTextModel, _instance.content);
            entry.text = text;
            entry.gameObject.SetActive(true);
        }

        public static void Log(string text, Object context = null)
        {
            Debug.Log(text, context);
            AppendText(text);
        }

        public static void LogWarning(string text, Object context = null)
        {
            Debug.LogWarning(text, context);
            // The opening color tag is left unclosed, so it tints the whole entry, which is its
            // own text object.
            AppendText("<color=orange>" + text);
        }

        public static void LogError(string text, Object context = null)
        {
            Debug.LogError(text, context);
            AppendText("<color=red>" + text);
        }

        public static void LogException(System.Exception ex, Object context = null)
        {
            Debug.LogException(ex, context);
            // Only the exception message is shown on screen; the console receives the full
            // exception.
            AppendText("<color=red>" + ex.Message);
        }

        public void QuitGame()
        {
            Application.Quit();
        }
    }
}
