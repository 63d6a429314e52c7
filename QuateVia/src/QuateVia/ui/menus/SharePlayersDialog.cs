using System.Collections.Generic;
using QuateVia.connection;
using QuateVia.user;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
    /// <summary>
    /// Shares the selected players (or groups) of the player manager with another user: the
    /// server makes a share and answers with its code, which is shown for the other user to enter
    /// (the share also reaches the e-mail address typed, when one is).
    /// </summary>
    public class SharePlayersDialog : BaseMenu
    {
        public enum ShareDialogType
        {
            SharePlayers,
            SharePlayerGroups
        }

        public TMP_Text titleText;
        public TMP_Text infoText;
        public TMP_InputField emailField;
        [Tooltip("Shows the code of the share made")]
        public TMP_InputField shareCodeField;
        public Button shareButton;
        public Button closeButton;

        public ShareDialogType DialogPurpose { get; set; }

        /// <summary>
        /// IDs of the players or groups shared.
        /// </summary>
        public List<long> SelectedIDs { get; set; }

        /// <summary>
        /// The code of the share made, or null before the server has made it.
        /// </summary>
        public string ShareCode { get; private set; }

        private void Awake()
        {
            emailField.contentType = TMP_InputField.ContentType.EmailAddress;
            shareCodeField.readOnly = true;
        }

        internal override void OnShowMenu()
        {
            bool groups = DialogPurpose == ShareDialogType.SharePlayerGroups;
            int count = SelectedIDs != null ? SelectedIDs.Count : 0;
            titleText.text = Language.Get(groups ? "sharing_ownerGroupsTitle" : "sharing_ownerPlayersTitle");
            infoText.text = string.Format(Language.Get(groups ? "sharing_unitGroups" : "sharing_unitPlayers"), count);
            ShareCode = null;
            emailField.text = string.Empty;
            shareCodeField.text = string.Empty;
            shareCodeField.gameObject.SetActive(false);
            shareButton.interactable = count > 0;
        }

        /// <summary>
        /// Asks the server to make the share; its code is shown when it answers.
        /// </summary>
        public void Share()
        {
            if (SelectedIDs == null || SelectedIDs.Count == 0 || ShareCode != null)
            {
                return;
            }
            User user = UserHandler.Instance.CurrentUser;
            string email = emailField.text.Trim();
            if (email.Length == 0)
            {
                email = null;
            }
            List<long> ids = new List<long>(SelectedIDs);
            shareButton.interactable = false;
            ProgressDialogUI.ShowProgressDialog(Language.Get("contactingServer", "Servers"), true, false);
            if (DialogPurpose == ShareDialogType.SharePlayerGroups)
            {
                // The other user may play and edit the groups shared.
                List<GroupRightsType> rights = new List<GroupRightsType>();
                foreach (long id in ids)
                {
                    rights.Add(GroupRightsType.MODIFY);
                }
                GameServer.Instance.QueueNetworkCall(() =>
                {
                    GameServer.Instance.SharePlayerGroup(user, user.UserName, ids, rights, email, ShareMade);
                }, 10d);
            }
            else
            {
                GameServer.Instance.QueueNetworkCall(() =>
                {
                    GameServer.Instance.SharePlayers(user, user.UserName, ids, email, ShareMade);
                }, 10d);
            }
        }

        private void ShareMade(GraphoStatusCode result, string authCode)
        {
            ProgressDialogUI.CloseProgressDialog();
            if (result == GraphoStatusCode.success && !string.IsNullOrEmpty(authCode))
            {
                Debug.Log("Share made, code " + authCode);
                ShareCode = authCode;
                shareCodeField.text = authCode;
                shareCodeField.gameObject.SetActive(true);
            }
            else
            {
                Debug.LogWarning("Sharing failed: " + result);
                shareButton.interactable = true;
                MenuManager.Instance.ShowErrorDialog(Language.Get("playerGroups_error"), Language.Get("sharing_shareFailed") + " " + result);
            }
        }

        public void Close()
        {
            CloseMenu();
        }
    }
}
