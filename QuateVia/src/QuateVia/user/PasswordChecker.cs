using System;
using QuateVia.connection;
using QuateVia.ui.menus;
using UnityEngine;

namespace QuateVia.user
{
    /// <summary>
    /// Asks the signed-in user's password again before a protected change (such as a player's
    /// PIN) and checks it by logging in with it on the auth server.
    /// </summary>
    public static class PasswordChecker
    {
        public enum PasswordResult
        {
            CorrectPassword,
            WrongPassword,
            Canceled,
            ConnectionFailed
        }

        /// <summary>
        /// Shows the password dialog; resultListener gets the result once the server has answered
        /// (or at once when the dialog is canceled). A wrong password or a failed connection is
        /// also shown to the user. The local user has no password: it passes at once.
        /// </summary>
        public static void PasswordCheck(Action<PasswordResult> resultListener)
        {
            User user = UserHandler.Instance.CurrentUser;
            if (user.isLocal)
            {
                resultListener(PasswordResult.CorrectPassword);
                return;
            }

            MenuManager.Instance.ShowTextFieldDialog(Language.Get("general_enter_password"),
                Language.Get("loginscreen_passfield", "Servers"), delegate (bool canceled, string password)
                {
                    if (canceled || !AuthServer.hasInstance)
                    {
                        resultListener(PasswordResult.Canceled);
                        return;
                    }
                    CheckPassword(user, password, resultListener);
                }, string.Empty).IsPassword = true;
        }

        private static void CheckPassword(User user, string password, Action<PasswordResult> resultListener)
        {
            // Logging in again keeps the stored auto login as it was.
            var autoLogin = UserHandler.Instance.autoLoginManager.GetAutoLogin();
            bool permanent = autoLogin != null && autoLogin.userID == user.UserID;

            ProgressDialogUI.ShowProgressDialog(Language.Get("contactingServer", "Servers"), true, false);
            AuthServer.Instance.QueueNetworkCall(() =>
            {
                AuthServer.Instance.LoginWithPassword(user.UserName, password, Ekapeli.deviceName, permanent,
                    delegate (GraphoStatusCode result, long secondsLeftToLoginAgain)
                    {
                        ProgressDialogUI.CloseProgressDialog();
                        if (result == GraphoStatusCode.INIT_OK || result == GraphoStatusCode.SETUP_REQUIRED)
                        {
                            resultListener(PasswordResult.CorrectPassword);
                        }
                        else if (result == GraphoStatusCode.TEST_NO_RESPONSE || result == GraphoStatusCode.ConnectionFailed)
                        {
                            Debug.LogWarning("Password check failed, no connection: " + result);
                            MenuManager.Instance.ShowErrorDialog(null, Language.Get("playerGroups_error") + " " + result);
                            resultListener(PasswordResult.ConnectionFailed);
                        }
                        else
                        {
                            Debug.Log("Wrong password: " + result);
                            MenuManager.Instance.ShowErrorDialog(null, Language.Get("playerManager_passwordVerifyFailed"));
                            resultListener(PasswordResult.WrongPassword);
                        }
                    });
            }, 10d);
        }
    }
}
