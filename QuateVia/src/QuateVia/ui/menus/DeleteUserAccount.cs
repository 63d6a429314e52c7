/*
 * Deletes the current user's account through a chain of dialogs and one queued server call.
 * AskToDelete asks for confirmation, then collects the password in a masked text field. Only after
 * both steps succeed does it show a progress dialog and run TryToDeleteUserAccount. The server
 * result closes that progress dialog and picks an outcome: success removes the local user too and
 * returns to the login screen, and any failure shows an error dialog.
 */
using QuateVia.connection;
using QuateVia.user;
using System;
using UnityEngine;
using static QuateVia.connection.AuthServer;

namespace QuateVia.ui.menus
{
    public class DeleteUserAccount : MonoBehaviour
    {
        public void AskToDelete()
        {
            MenuManager.Instance.ShowConfirmDialog(Language.Get("deleteUserAccount", "Servers"),
                Language.Get("deleteUserAccountInfo", "Servers"), (accepted) =>
            {
                if (!accepted)
                {
                    return;
                }

                MenuManager.Instance.ShowTextFieldDialog(Language.Get("general_enter_password"),
                    Language.Get("loginscreen_passfield", "Servers"), (canceled, password) =>
                {
                    // If the dialog was canceled or no AuthServer exists, the flow ends here and
                    // no further dialog appears.
                    if (!canceled && AuthServer.hasInstance)
                    {
                        ProgressDialogUI.ShowProgressDialog(Language.Get("contactingServer", "Servers"));
                        TryToDeleteUserAccount(UserHandler.Instance.CurrentUser, password);
                    }
                }, string.Empty).IsPassword = true;
            });
        }

        private void TryToDeleteUserAccount(User user, string password)
        {
            AuthServer.Instance.QueueNetworkCall(() =>
            {
                AuthServer.Instance.DeleteUserAccount(user, password, (result) =>
                {
                    // The dialog is closed before the switch, so every result path, including the
                    // default, dismisses the progress dialog opened in AskToDelete.
                    ProgressDialogUI.CloseProgressDialog();
                    switch (result)
                    {
                        case DeleteUserAccountResult.succeeded:
                            // User account delete succeeded, delete local user account as well.
                            UserHandler.Instance.DeleteUser(user);
                            // The EMAIL placeholder in the success text is replaced with the
                            // user's UserName, and closing this dialog activates the login screen
                            // module.
                            MenuManager.Instance.ShowMessageDialog(Language.Get("deleteUserAccount", "Servers"),
                                Language.Get("deleteUserAccountSuccess", "Servers").Replace("EMAIL", user.UserName),
                                () =>
                                {
                                    Game.Instance.ActivateModule(SceneName.LoginScreen, true);
                                });
                            break;
                        // A down connection and invalid info both show the same password
                        // verification failure message.
                        case DeleteUserAccountResult.connectiondown:
                        case DeleteUserAccountResult.invalidinfo:
                            MenuManager.Instance.ShowErrorDialog(Language.Get("deleteUserAccount", "Servers"),
                                Language.Get("playerManager_passwordVerifyFailed"));
                            break;
                        default:
                            // Any other result appends the enum value's name to the failure text.
                            MenuManager.Instance.ShowErrorDialog(Language.Get("deleteUserAccount", "Servers"),
                                Language.Get("deleteUserAccountFailure", "Servers") + result);
                            break;
                    }
                });
            }, 10d);
        }
    }
}
