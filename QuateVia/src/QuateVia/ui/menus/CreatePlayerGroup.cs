using System;
using QuateVia.connection;
using QuateVia.user;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
    /// <summary>
    /// Dialog that names a new player group, or renames one, on the server. The name must not
    /// be empty nor the name of another group of the user. OnGroupUpdated is called after the
    /// server has made the change.
    /// </summary>
    public class CreatePlayerGroup : BaseMenu
    {
        public enum DialogPurpose
        {
            CreateNewGroup,
            RenameGroup
        }

        public TMP_Text titleText;
        public TMP_InputField groupNameField;
        public Button acceptButton;
        public Button cancelButton;

        [HideInInspector]
        public DialogPurpose dialogPurpose;

        /// <summary>
        /// The group renamed (RenameGroup).
        /// </summary>
        public PlayerGroup GroupToRename { get; set; }

        /// <summary>
        /// Called once the group has been made or renamed.
        /// </summary>
        public DefaultDelegate OnGroupUpdated;

        private bool updated;

        private void Awake()
        {
            groupNameField.onValueChanged.AddListener(delegate { UpdateAcceptButton(); });
        }

        internal override void OnShowMenu()
        {
            updated = false;
            bool rename = dialogPurpose == DialogPurpose.RenameGroup && GroupToRename != null;
            titleText.text = Language.Get(rename ? "playerGroups_renameGroup" : "playerGroups_newGroup");
            groupNameField.text = rename ? GroupToRename.groupName : string.Empty;
            UpdateAcceptButton();
        }

        /// <summary>
        /// The name typed, trimmed.
        /// </summary>
        public string GroupName
        {
            get { return groupNameField.text.Trim(); }
        }

        /// <summary>
        /// Whether the name typed may be given: not empty, and not taken by another group.
        /// </summary>
        public bool IsNameOK()
        {
            string name = GroupName;
            if (name.Length == 0)
            {
                return false;
            }
            foreach (PlayerGroup group in UserHandler.Instance.CurrentUser.GetAllPlayerGroups())
            {
                if (!group.isDefaultOrArchived && group != GroupToRename && string.Equals(group.groupName, name, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            return dialogPurpose != DialogPurpose.RenameGroup || GroupToRename == null || name != GroupToRename.groupName;
        }

        private void UpdateAcceptButton()
        {
            acceptButton.interactable = IsNameOK();
        }

        /// <summary>
        /// Makes or renames the group on the server; the dialog closes when the server has done it.
        /// </summary>
        public void Accept()
        {
            if (!IsNameOK())
            {
                return;
            }
            if (UserHandler.Instance.CurrentUser.isLocal || !GameServer.hasInstance)
            {
                MenuManager.Instance.ShowErrorDialog(Language.Get("playerGroups_error"), Language.Get("playerGroups_errorUpdatingGroups"));
                return;
            }

            string name = GroupName;
            acceptButton.interactable = false;
            ProgressDialogUI.ShowProgressDialog(Language.Get("playerGroups_progressUpdatingGroups"), true, false);
            if (dialogPurpose == DialogPurpose.RenameGroup)
            {
                PlayerGroup group = GroupToRename;
                GameServer.Instance.QueueNetworkCall(() =>
                {
                    GameServer.Instance.RenamePlayerGroup(group, name, (result, renamed) => GroupUpdated(result, name));
                }, 10d);
            }
            else
            {
                GameServer.Instance.QueueNetworkCall(() =>
                {
                    GameServer.Instance.AddPlayerGroup(name, (result, groupName, groupID) => GroupUpdated(result, name));
                }, 10d);
            }
        }

        private void GroupUpdated(GraphoStatusCode result, string name)
        {
            ProgressDialogUI.CloseProgressDialog();
            if (result == GraphoStatusCode.success)
            {
                Debug.Log("Player group " + (dialogPurpose == DialogPurpose.RenameGroup ? "renamed to " : "created: ") + name);
                updated = true;
                CloseMenu();
            }
            else
            {
                Debug.LogWarning("Player group update failed: " + result);
                UpdateAcceptButton();
                MenuManager.Instance.ShowErrorDialog(Language.Get("playerGroups_error"), Language.Get("playerGroups_errorUpdatingGroups") + " " + result);
            }
        }

        public void Cancel()
        {
            updated = false;
            CloseMenu();
        }

        internal override void CallListeners()
        {
            if (updated && OnGroupUpdated != null)
            {
                OnGroupUpdated();
            }
        }
    }
}
