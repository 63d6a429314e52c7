/*
 * Dialog menus that record which button closed them and report that choice to a delegate when
 * CallListeners runs. ConfirmDialog reports a bool, while MessageDialogUI only signals that it
 * closed.
 */
using QuateVia.connection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
    public abstract class BaseDialogUI : BaseMenu
    {
        public TextMeshProUGUI title;
    }

    public class ConfirmDialog : BaseDialogUI
    {
        public BoolDelegate resultListener;
        public TextMeshProUGUI question;

        private bool result;

        public void Accept()
        {
            result = true;
            CloseMenu();
        }

        public void Cancel()
        {
            result = false;
            CloseMenu();
        }

        internal override void OnShowMenu()
        {
            // The result is reset on each show, so a dialog closed without Accept or Cancel
            // reports false to its listener.
            result = false;
        }

        internal override void CallListeners()
        {
            if (resultListener != null)
            {
                resultListener(result);
            }
        }
    }

    public class MessageDialogUI : BaseDialogUI
    {
        public TextMeshProUGUI message;

        public DefaultDelegate closeEvent;

        internal override void CallListeners()
        {
            if (closeEvent != null)
            {
                closeEvent();
            }
        }

        /// <summary>
        /// Entry point for a close button; closeEvent fires once CallListeners runs.
        /// </summary>
        public void CloseDialog()
        {
            CloseMenu();
        }
    }
}
