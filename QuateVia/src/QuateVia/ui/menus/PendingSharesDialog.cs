/*
 * Lists either the shares offered to the current user or the shares the user created, fetched from
 * the server and shown as rows cloned from a hidden template. Init sets the mode and requests a
 * fetch, which runs only on the next OnShowMenu, so returning from a detail dialog does not
 * refetch by itself. Each row's details button opens ConfirmShareDialog. Its outcome goes to
 * HandleShareAccepted for received shares, and a refetch follows for received shares or for a
 * removed created share.
 */
using System.Collections.Generic;
using QuateVia.connection;
using QuateVia.player;
using QuateVia.user;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
    public class PendingSharesDialog : ShareBaseMenu
    {
        public enum ShareDialogType
        {
            PendingShares,
            SentShares
        }

        [SerializeField] private GameObject shareItemModel;
        [SerializeField] private RectTransform sharesListContents;
        [SerializeField] private Button doneButton;
        [SerializeField] private TMP_Text infoText;

        /// <summary>
        /// Set by Init and consumed on the first show after it.
        /// </summary>
        private bool fetchShares;
        private List<PendingShareUIEntry> entries = new List<PendingShareUIEntry>();

        public ShareDialogType dialogPurpose { get; set; }
        
        public void Init(ShareDialogType purpose)
        {
            dialogPurpose = purpose;
            shareItemModel.SetActive(false);
            fetchShares = true;
            // Done stays disabled until the first list reply arrives, whether it succeeds or
            // fails.
            doneButton.interactable = false;
        }

        internal override void OnShowMenu()
        {
            base.OnShowMenu();

            if (fetchShares)
            {
                FetchShares();
                fetchShares = false;
            }

            infoText.text = Language.Get(dialogPurpose == ShareDialogType.PendingShares ? "sharing_incomingShares" : "sharing_createdShares");
        }

        private void FetchShares()
        {
            ClearShares();

            ProgressDialogUI.ShowProgressDialog(Language.Get("contactingServer", "Servers"), true);
            if (dialogPurpose == ShareDialogType.PendingShares)
            {
                GameServer.Instance.QueueNetworkCall(
                    delegate
                    {
                        // The same server call as the code lookup in EnterSharedCodeDialog, here
                        // with a null code.
                        GameServer.Instance.ListPendingShares(UserHandler.Instance.CurrentUser, null, ListSharesCallback);
                    }
                    , 10
                );
            }
            else if (dialogPurpose == ShareDialogType.SentShares)
            {
                GameServer.Instance.QueueNetworkCall(
                    delegate
                    {
                        GameServer.Instance.ListCreatedShares(UserHandler.Instance.CurrentUser, ListSharesCallback);
                    }
                    , 10
                );
            }
        }

        private void ListSharesCallback(GraphoStatusCode result, List<PendingShare> shares)
        {
            ProgressDialogUI.CloseProgressDialog();
            doneButton.interactable = true;

            if (result == GraphoStatusCode.OK)
            {
                print("List shares: " + result + ", " + shares.Count + " shares");
                // Populate shares modal
                PopulateShares(shares);
            }
            else
            {
                Debug.LogError("Could not get pending/created shares: " + result);
                // On failure an empty list is shown, which clears any earlier rows.
                PopulateShares(new List<PendingShare>());
            }
        }

        internal override void OnLeavingMenus()
        {
            base.OnLeavingMenus();
            ClearShares();
        }

        private void PopulateShares(List<PendingShare> shares)
        {
            // The template is active only while cloning, so the clones start active; it is hidden
            // again afterwards.
            shareItemModel.SetActive(true);

            ClearShares();
            
            if (shares != null)
            {
                foreach (var share in shares)
                {
                    AddShare(share);
                }
            }

            shareItemModel.SetActive(false);
        }

        /// <summary>
        /// Runs from the last child down to index 1, leaving index 0 in place. Unity defers Destroy
        /// to the end of the frame, so the children do not shift during the loop.
        /// </summary>
        private void ClearShares()
        {
            // Skip the first child
            for (int i = sharesListContents.childCount - 1; i > 0; --i)
            {
                Destroy(sharesListContents.GetChild(i).gameObject);
            }
            entries.Clear();
        }

        private void AddShare(PendingShare share)
        {
            print(" - got share: " + share.authCode + ", " + share.sharerName);
            
            GameObject shareItem = Instantiate(shareItemModel);
            PendingShareUIEntry uie = shareItem.GetComponent<PendingShareUIEntry>();

            // A share counts as a group share only when its group list is non-empty; otherwise the
            // player list is counted and must not be null. For example, an empty group list with
            // three player names gives the players title with 3.
            bool groupShare = share.groupNames != null && share.groupNames.Count > 0;
            int unitCount = groupShare ? share.groupNames.Count : share.playerNames.Count;

            string shareTitle = string.Format(Language.Get(groupShare ? "sharing_unitGroups" : "sharing_unitPlayers"), unitCount);
            if (dialogPurpose == ShareDialogType.PendingShares)
            {
                uie.shareName.text = shareTitle;
                uie.shareInfo.text = string.Format(Language.Get("sharing_fromUser"), share.sharerName);
                
                uie.detailsButton.gameObject.SetActive(true);
                uie.shareCode.gameObject.SetActive(false);
            }
            else if (dialogPurpose == ShareDialogType.SentShares)
            {
                // A created share with no target email shows a dash; the row's code field shows
                // the auth code.
                uie.shareName.text = string.IsNullOrEmpty(share.targetEmail) ? "-" : share.targetEmail;
                uie.shareInfo.text = shareTitle;
                uie.shareCode.text = share.authCode;
                
                uie.detailsButton.gameObject.SetActive(true);
                uie.shareCode.gameObject.SetActive(true);
            }
            // The delegate captures the share given to this call, so each row opens its own share.
            uie.detailsButton.onClick.AddListener(delegate { ViewShare(share); });
            
            shareItem.transform.SetParent(sharesListContents, false);

            entries.Add(uie);
        }

        /// <summary>
        /// For created shares the dialog opens in owner mode, offering removal instead of accept
        /// and decline.
        /// </summary>
        private void ViewShare(PendingShare share)
        {
            MenuManager.Instance.SwitchMenu("ConfirmShareDialog", delegate(GameObject go)
            {
                ConfirmShareDialog message = go.GetComponent<ConfirmShareDialog>();
                message.Init(share, dialogPurpose == ShareDialogType.SentShares);
                message.listener = delegate(bool accepted)
                {
                    // Received shares are refetched after any outcome, including cancel; created
                    // shares are refetched only when the confirm callback reported true.
                    if (dialogPurpose == ShareDialogType.PendingShares)
                    {
                        HandleShareAccepted(accepted);
                        FetchShares();
                    }
                    else if (accepted)
                    {
                        // Remove & update
                        FetchShares();
                    }
                };
            });
        }
    }
}
