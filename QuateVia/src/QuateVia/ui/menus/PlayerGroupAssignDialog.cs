using System.Collections.Generic;
using QuateVia.connection;
using QuateVia.player;
using QuateVia.playerselector;
using QuateVia.user;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
    /// <summary>
    /// Lists the user's player groups as toggles. For a new player (or adopted players) the
    /// ticked groups are written into SelectedGroups, which the caller shares with the dialog;
    /// for players of the player manager the selected players are added to the groups ticked and
    /// taken out of the groups unticked, saved and sent to the server.
    /// </summary>
    public class PlayerGroupAssignDialog : BaseMenu
    {
        public enum GroupDialogType
        {
            PlayerGroupAssignment,
            NewPlayerGroupAssignment
        }

        [Tooltip("A toggle with a text child; copied for each group")]
        public Toggle groupToggleModel;
        public RectTransform groupsHolder;
        public Button applyButton;
        public Button cancelButton;

        public GroupDialogType DialogPurpose { get; set; }

        /// <summary>
        /// IDs of the players whose groups are changed (PlayerGroupAssignment).
        /// </summary>
        public List<long> SelectedPlayers { get; set; }

        /// <summary>
        /// IDs of the groups chosen (NewPlayerGroupAssignment); filled on apply.
        /// </summary>
        public List<long> SelectedGroups { get; set; }

        /// <summary>
        /// Whether the default group is listed (always ticked: every player is in it).
        /// </summary>
        public bool ShowDefaultGroup { get; set; }

        /// <summary>
        /// Whether the current group starts ticked for a new player.
        /// </summary>
        public bool ShouldSelectCurrentGroup { get; set; }

        /// <summary>
        /// The player manager to refresh after the groups changed.
        /// </summary>
        public PlayerManager Manager { get; set; }

        /// <summary>
        /// Called when the groups were applied, before the dialog closes.
        /// </summary>
        public DefaultDelegate OnPlayerGroupsAssigned;

        private readonly List<PlayerGroup> groups = new List<PlayerGroup>();
        private readonly List<Toggle> toggles = new List<Toggle>();
        private readonly List<bool> initialStates = new List<bool>();
        private int pendingUpdates;
        private int failedUpdates;

        /// <summary>
        /// The groups listed, in the order of Toggles.
        /// </summary>
        public IList<PlayerGroup> Groups
        {
            get { return groups; }
        }

        private void Awake()
        {
            groupToggleModel.gameObject.SetActive(false);
        }

        internal override void OnShowMenu()
        {
            Populate();
        }

        private void Populate()
        {
            foreach (Toggle toggle in toggles)
            {
                Destroy(toggle.gameObject);
            }
            toggles.Clear();
            groups.Clear();
            initialStates.Clear();

            User user = UserHandler.Instance.CurrentUser;
            List<PlayerGroup> userGroups = user.GetAllPlayerGroups();
            userGroups.Sort((a, b) =>
            {
                if (a.isDefault != b.isDefault)
                {
                    return a.isDefault ? -1 : 1;
                }
                return string.Compare(a.groupName, b.groupName, System.StringComparison.OrdinalIgnoreCase);
            });

            foreach (PlayerGroup group in userGroups)
            {
                if (group.isArchived || (group.isDefault && !ShowDefaultGroup))
                {
                    continue;
                }
                bool isOn = IsInitiallySelected(group, user);
                Toggle toggle = Instantiate(groupToggleModel, groupsHolder);
                toggle.gameObject.name = group.groupName;
                toggle.gameObject.SetActive(true);
                toggle.SetIsOnWithoutNotify(isOn);
                // Every player is in the default group: it is shown ticked and cannot be unticked.
                toggle.interactable = !group.isDefault;
                TMP_Text label = toggle.GetComponentInChildren<TMP_Text>(true);
                if (label != null)
                {
                    label.text = group.isDefault ? Language.Get("playerGroups_defaultGroupName") : group.groupName;
                }
                groups.Add(group);
                toggles.Add(toggle);
                initialStates.Add(isOn);
            }
        }

        private bool IsInitiallySelected(PlayerGroup group, User user)
        {
            if (group.isDefault)
            {
                return true;
            }
            if (DialogPurpose == GroupDialogType.NewPlayerGroupAssignment)
            {
                return (SelectedGroups != null && SelectedGroups.Contains(group.groupID))
                    || (ShouldSelectCurrentGroup && user.CurrentGroup.groupID == group.groupID);
            }
            if (SelectedPlayers == null || SelectedPlayers.Count == 0)
            {
                return false;
            }
            foreach (long playerID in SelectedPlayers)
            {
                if (!group.ContainsPlayerID(playerID))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Applies the ticked groups (see the class summary).
        /// </summary>
        public void Apply()
        {
            if (DialogPurpose == GroupDialogType.NewPlayerGroupAssignment)
            {
                if (SelectedGroups == null)
                {
                    SelectedGroups = new List<long>();
                }
                SelectedGroups.Clear();
                for (int i = 0; i < groups.Count; i++)
                {
                    if (toggles[i].isOn && !groups[i].isDefault)
                    {
                        SelectedGroups.Add(groups[i].groupID);
                    }
                }
                Assigned();
                return;
            }

            applyButton.interactable = false;
            pendingUpdates = 0;
            failedUpdates = 0;
            bool online = !UserHandler.Instance.CurrentUser.isLocal && GameServer.hasInstance;
            List<PlayerGroup> changedGroups = new List<PlayerGroup>();
            for (int i = 0; i < groups.Count; i++)
            {
                if (groups[i].isDefault || toggles[i].isOn == initialStates[i])
                {
                    continue;
                }
                if (MovePlayers(groups[i], toggles[i].isOn))
                {
                    changedGroups.Add(groups[i]);
                }
            }

            if (!online || changedGroups.Count == 0)
            {
                Assigned();
                return;
            }
            ProgressDialogUI.ShowProgressDialog(Language.Get("playerGroups_progressUpdatingGroups"), true, false);
            pendingUpdates = changedGroups.Count;
            foreach (PlayerGroup group in changedGroups)
            {
                PlayerGroup sent = group;
                GameServer.Instance.QueueNetworkCall(() =>
                {
                    GameServer.Instance.UpdatePlayerGroup(sent, GroupUpdated);
                }, 10d);
            }
        }

        /// <summary>
        /// Adds the selected players to the group or takes them out; saves it when it changed.
        /// </summary>
        private bool MovePlayers(PlayerGroup group, bool add)
        {
            bool changed = false;
            foreach (long playerID in SelectedPlayers)
            {
                if (add && !group.ContainsPlayerID(playerID))
                {
                    group.playerIDs.Add(playerID);
                    changed = true;
                }
                else if (!add && group.RemovePlayer(playerID))
                {
                    changed = true;
                }
            }
            if (changed)
            {
                group.SaveToFile();
                Debug.Log((add ? "Added " : "Removed ") + SelectedPlayers.Count + " players " + (add ? "to " : "from ") + group.groupName);
            }
            return changed;
        }

        private void GroupUpdated(GraphoStatusCode result, PlayerGroup group)
        {
            if (result != GraphoStatusCode.success)
            {
                Debug.LogError("Failed to update player group " + group.groupName + " on the server: " + result);
                failedUpdates++;
            }
            pendingUpdates--;
            if (pendingUpdates <= 0)
            {
                ProgressDialogUI.CloseProgressDialog();
                if (failedUpdates > 0)
                {
                    MenuManager.Instance.ShowErrorDialog(Language.Get("playerGroups_error"), Language.Get("playerGroups_errorUpdatingGroups"), null);
                }
                Assigned();
            }
        }

        /// <summary>
        /// Tells the caller (before this dialog closes, so the menu under it resumes knowing) and
        /// refreshes the screens that show groups.
        /// </summary>
        private void Assigned()
        {
            if (OnPlayerGroupsAssigned != null)
            {
                OnPlayerGroupsAssigned();
            }
            if (Manager != null)
            {
                Manager.OnPlayerGroupChanged(UserHandler.Instance.CurrentUser.CurrentGroup.groupID);
                if (Manager.playerGroupList != null)
                {
                    Manager.playerGroupList.PopulateList();
                }
            }
            CloseMenu();
        }

        public void Cancel()
        {
            CloseMenu();
        }

        internal override void OnLeavingMenus()
        {
            base.OnLeavingMenus();
            applyButton.interactable = true;
        }
    }
}
