/*
 * A login failure dialog that records whether Cancel or Forgot Password closed it, and calls the
 * matching listener once CallListeners runs.
 */
using UnityEngine;

namespace QuateVia.ui.menus
{
    public class LoginFailDialog : BaseDialogUI
    {
        public TMPro.TextMeshProUGUI message;

        public DefaultDelegate cancelListener;
        public DefaultDelegate forgotPasswordListener;

        private bool canceled;
        private bool forgotPassword;

        internal override void OnShowMenu()
        {
            // Both flags reset on each show, so closing the dialog any other way calls neither
            // listener.
            canceled = false;
            forgotPassword = false;
        }

        public void Cancel()
        {
            canceled = true;
            CloseMenu();
        }

        public void ForgotPassword()
        {
            forgotPassword = true;
            CloseMenu();
        }

        internal override void CallListeners()
        {
            // Cancel is checked first, and the else-if means at most one listener runs, with
            // cancel taking precedence.
            if (canceled)
            {
                if (cancelListener != null)
                {
                    cancelListener();
                }
            }
            else if (forgotPassword && forgotPasswordListener != null)
            {
                forgotPasswordListener();
            }
        }
    }
}
