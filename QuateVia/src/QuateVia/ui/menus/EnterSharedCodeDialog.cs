/*
 * Lets the user type a share code, checks its format locally, then asks the server for the pending
 * share matching it. The validator's result drives the accept button through UpdateButtonStatus,
 * and VerifyCode queues the lookup. A reply with exactly one share opens ConfirmShareDialog, whose
 * listener returns here and passes the outcome to HandleShareAccepted.
 */
using System.Text.RegularExpressions;
using QuateVia.connection;
using QuateVia.player;
using QuateVia.user;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace QuateVia.ui.menus
{
    /// <summary>
    /// Open "Enter code" dialog where groups/players that are shared needs to be retrieved by entering the correct code.
    /// </summary>
    public class EnterSharedCodeDialog : ShareBaseMenu
    {
        [SerializeField] private TMP_InputField codeField;
        [SerializeField] private TMPInputFieldValidator validator;
        [SerializeField] private Button acceptButton;

        private string enteredCode;

        private void Awake()
        {
            // Registered once in Awake, so the validator applies this format check on each edit.
            validator.textValidator += ValidateCode;
        }

        private bool ValidateCode(string text)
        {
            // After trimming, accepts three blocks of four word characters with an optional hyphen
            // between blocks, for example ABCD-1234-EFGH or ABCD1234EFGH; \w already matches
            // digits and underscores.
            if (Regex.IsMatch(text.Trim(), @"\A(\w|\d){4}-?(\w|\d){4}-?(\w|\d){4}\Z"))
            {
                return true;
            }

            return false;
        }

        internal override void OnShowMenu()
        {
            base.OnShowMenu();
            
            // Disabled on each show until UpdateButtonStatus sees a valid code.
            acceptButton.interactable = false;
        }

        public void UpdateButtonStatus()
        {
            acceptButton.interactable = validator.isValid;
        }

        public void VerifyCode()
        {
            // Kept so the callback can log it; the untrimmed field text is what gets sent.
            enteredCode = codeField.text;
            ProgressDialogUI.ShowProgressDialog(string.Empty, true);
            GameServer.Instance.QueueNetworkCall(
                delegate
                {
                    GameServer.Instance.ListPendingShares(UserHandler.Instance.CurrentUser, enteredCode, PendingShareCallback);
                }
                , 10
            );
        }

        private void PendingShareCallback(GraphoStatusCode result, System.Collections.Generic.List<PendingShare> share)
        {
            ProgressDialogUI.CloseProgressDialog();

            // A reply with zero or several shares for one code falls to the last branch and is
            // logged as an error even though the status was OK.
            if (result == GraphoStatusCode.OK && share.Count == 1)
            {
                // Cleared only on success, so a mistyped code stays in the field for correction.
                codeField.text = string.Empty;
                ConfirmShare(share[0]);
            }
            else if (result == GraphoStatusCode.ShareNotFoundOnServer)
            {
                // Expected failure, log without an error
                Debug.Log("Failed to retrieve the share " + enteredCode + " from the server: " + result);
                MenuManager.Instance.ShowErrorDialog(Language.Get("playerGroups_error"), Language.Get("sharing_failedToGetShare"));
            }
            else
            {
                Debug.LogError("Failed to retrieve the share " + enteredCode + " from the server: " + result);
                MenuManager.Instance.ShowErrorDialog(Language.Get("playerGroups_error"), Language.Get("sharing_failedToGetShare"));
            }
        }

        private void ConfirmShare(PendingShare share)
        {
            MenuManager.Instance.SwitchMenu("ConfirmShareDialog", delegate(GameObject dialog) 
            {
                ConfirmShareDialog cfDialog = dialog.GetComponent<ConfirmShareDialog>();
                cfDialog.Init(share);
                cfDialog.listener = delegate(bool accepted)
                {
                    // Leaves the confirm dialog first, then hands the outcome to the shared
                    // handler.
                    BackToPreviousMenu();
                    HandleShareAccepted(accepted);
                };
            });
        }
    }
}
