/*
 * Shows one share's group or player names and sends the user's decision to the server. Init must
 * run before the dialog is used: it fills the texts and shows either accept and decline buttons
 * for a received share, or only a remove button for the owner's own share. ConfirmShare queues the
 * server call, and its callback records the outcome and leaves the menu. CallListeners then passes
 * that outcome to the listener the opener assigned.
 */
using QuateVia.connection;
using QuateVia.player;
using QuateVia.user;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
    /// <summary>
    /// Confirm incoming share dialog. Also used to remove a share made by you.
    /// </summary>
    public class ConfirmShareDialog : BaseMenu
    {
        [SerializeField]
        private TMP_Text shareTitle;
        [SerializeField]
        private TMP_Text shareNames;
        [SerializeField]
        private TMP_Text shareQuestion;
        [SerializeField]
        private Button acceptButton;
        [SerializeField]
        private Button declineButton;
        [SerializeField]
        private Button removeButton;
        // Either groups or players
        private PendingShare share;
        /// <summary>
        /// Assigned by the opener after Init; it receives wasAccepted and is called without a null
        /// check.
        /// </summary>
        public BoolDelegate listener;
        // Used on the creators side
        private bool ownerDialog;
        /// <summary>
        /// Reset to false by Init and Cancel, so leaving without a successful server reply reports
        /// false.
        /// </summary>
        private bool wasAccepted;

        public void Init(PendingShare share, bool ownerDialog = false)
        {
            this.share = share;
            this.ownerDialog = ownerDialog;
            wasAccepted = false;
            
            if (ownerDialog)
            {
                // For created share
                if (share.groupNames != null)
                {
                    shareTitle.text = Language.Get("sharing_ownerGroupsTitle");
                    shareNames.text = share.groupNames.ListToString("\n");
                }
                else if (share.playerNames != null)
                {
                    shareTitle.text = Language.Get("sharing_ownerPlayersTitle");
                    shareNames.text = share.playerNames.ListToString("\n");
                }

                shareQuestion.text = Language.Get("sharing_ownerRemoveQuestion");
                
                acceptButton.gameObject.SetActive(false);
                declineButton.gameObject.SetActive(false);
                removeButton.gameObject.SetActive(true);
            }
            else
            {
                // Normal share
                if (share.groupNames != null)
                {
                    // The localized title takes the sharer's name as its format argument.
                    shareTitle.text = string.Format(Language.Get("sharing_confirmGroupShare"), share.sharerName);
                    shareNames.text = share.groupNames.ListToString("\n");
                }
                else if (share.playerNames != null)
                {
                    shareTitle.text = string.Format(Language.Get("sharing_confirmPlayerShare"), share.sharerName);
                    shareNames.text = share.playerNames.ListToString("\n");
                }

                shareQuestion.text = Language.Get("sharing_confirmShareQuestion");
                
                acceptButton.gameObject.SetActive(true);
                declineButton.gameObject.SetActive(true);
                removeButton.gameObject.SetActive(false);
            }
        }

        internal override void CallListeners()
        {
            listener(wasAccepted);
        }

        /// <summary>
        /// Sends accept or decline for this share's auth code through the queued network call; the
        /// progress dialog stays until ConfirmShareCallback closes it.
        /// </summary>
        public void ConfirmShare(bool accept)
        {
            Debug.Log("Accept share: " + accept);

            ProgressDialogUI.ShowProgressDialog(string.Empty, true);
            GameServer.Instance.QueueNetworkCall(
                delegate
                {
                    GameServer.Instance.ConfirmShare(UserHandler.Instance.CurrentUser, share.authCode, accept, ConfirmShareCallback);
                }
                , 10
            );
        }
        
        /// <summary>
        /// On failure the dialog stays open with an error, so the user can try again or cancel;
        /// wasAccepted is left unchanged.
        /// </summary>
        private void ConfirmShareCallback(GraphoStatusCode result, bool accepted)
        {
            ProgressDialogUI.CloseProgressDialog();
            if (result == GraphoStatusCode.OK)
            {
                if (ownerDialog)
                {
                    // Always undo confirmed sharing
                    wasAccepted = true;
                }
                else
                {
                    wasAccepted = accepted;
                }
                
                BackToPreviousMenu();
            }
            else
            {
                Debug.LogError("Failed to confirm share on the server: " + result);
                MenuManager.Instance.ShowErrorDialog(Language.Get("playerGroups_error"), Language.Get("sharing_confirmShareFailed") + " " + result);
            }
        }

        /// <summary>
        /// Leaves without a server call and reports false to the listener.
        /// </summary>
        public void Cancel()
        {
            wasAccepted = false;
            BackToPreviousMenu();
        }
    }
}
