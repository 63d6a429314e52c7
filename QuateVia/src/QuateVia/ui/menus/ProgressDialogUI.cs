using TMPro;
using UnityEngine;

namespace QuateVia.ui.menus
{
    /// <summary>
    /// The "please wait" dialog shown while the servers work. There is one, kept across scenes;
    /// a blocking one takes all input (as a modal object) until it closes. HideDialog takes it
    /// off the screen for a moment (to show another dialog) and RestoreDialog brings it back.
    /// </summary>
    public class ProgressDialogUI : MonoBehaviour
    {
        public const string PREFAB = "GUI/ProgressDialog";

        public TMP_Text messageText;
        public GameObject closeButton;

        private static ProgressDialogUI instance;
        private static bool hiddenForNow;

        private bool blocking;
        private bool modal;

        public static bool progressDialogVisible
        {
            get { return instance != null && instance.gameObject.activeSelf; }
        }

        /// <summary>
        /// Shows the dialog with the message; blockInput takes all other input, showCloseButton
        /// lets the user close it.
        /// </summary>
        public static void ShowProgressDialog(string message = "", bool blockInput = false, bool showCloseButton = true)
        {
            ProgressDialogUI dialog = GetInstance();
            if (dialog.messageText != null)
            {
                dialog.messageText.text = message;
            }
            if (dialog.closeButton != null)
            {
                dialog.closeButton.SetActive(showCloseButton);
            }
            dialog.blocking = blockInput;
            hiddenForNow = false;
            dialog.gameObject.SetActive(true);
            dialog.SetModal(blockInput);
        }

        public static void CloseProgressDialog()
        {
            hiddenForNow = false;
            if (instance != null)
            {
                instance.SetModal(false);
                instance.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Takes a visible dialog off the screen until RestoreDialog.
        /// </summary>
        public static void HideDialog()
        {
            if (progressDialogVisible)
            {
                instance.SetModal(false);
                instance.gameObject.SetActive(false);
                hiddenForNow = true;
            }
        }

        /// <summary>
        /// Shows again a dialog that HideDialog took off the screen.
        /// </summary>
        public static void RestoreDialog()
        {
            if (hiddenForNow && instance != null)
            {
                hiddenForNow = false;
                instance.gameObject.SetActive(true);
                instance.SetModal(instance.blocking);
            }
        }

        /// <summary>
        /// The close button's action.
        /// </summary>
        public void Close()
        {
            CloseProgressDialog();
        }

        private void SetModal(bool value)
        {
            if (value == modal)
            {
                return;
            }
            modal = value;
            if (value)
            {
                GUIHandler.BeginModalObject(gameObject);
            }
            else
            {
                GUIHandler.EndModalObject(gameObject);
            }
        }

        private static ProgressDialogUI GetInstance()
        {
            if (instance == null)
            {
                GameObject go = Instantiate(Resources.Load<GameObject>(PREFAB));
                go.name = "ProgressDialog";
                DontDestroyOnLoad(go);
                instance = go.GetComponent<ProgressDialogUI>();
            }
            return instance;
        }

        private void OnDestroy()
        {
            if (modal)
            {
                GUIHandler.EndModalObject(gameObject);
            }
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}
