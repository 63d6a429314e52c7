/*
 * Fills a dropdown with the current user's player groups and switches the current group when a
 * different entry is picked. The list is rebuilt on every enable, or from elsewhere through
 * PopulateListStatic. Entry 0 is a localized default-group label paired with ID -1. After it come
 * non-default, non-archived groups sorted by name, optionally without empty groups or groups whose
 * players all sit in the archived group. groupIDs maps dropdown indices back to group IDs, so
 * GroupChanged relies on PopulateList having run; the dropdown is locked while any server request
 * is in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuateVia.connection;
using QuateVia.player;
using QuateVia.user;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace QuateVia.playerselector {
    /// <summary>
    /// Carries the ID of the newly selected group.
    /// </summary>
    [System.Serializable]
    public class PlayerGroupChangedEvent : UnityEvent<long> { }
    /// <summary>
    /// Reports after each rebuild whether the group selector is shown.
    /// </summary>
    [System.Serializable]
    public class PlayerGroupsAvailableEvent : UnityEvent<bool> { }

    public class PlayerGroupList : MonoBehaviour {
        public TMP_Dropdown groupsDropdown;

        [SerializeField, Tooltip("Hide empty groups (including groups with all players archived)?")]
        private bool hideEmptyGroups = false;

        [Space]
        [SerializeField] private PlayerGroupChangedEvent onPlayerGroupChanged;
        [SerializeField] private PlayerGroupsAvailableEvent onPlayerGroupsAvailable;

        // Groups in same order as in dropdown list
        private long[] groupIDs;

        private void OnEnable() {
            PopulateList();
        }

        public static void PopulateListStatic() {
            // FindObjectOfType only finds active objects, so a list that hid itself is not found
            // and nothing happens.
            PlayerGroupList list = FindObjectOfType<PlayerGroupList>();
            if (list != null) {
                list.PopulateList();
            }
        }

        public void PopulateList() {
            // With two or fewer group rights the selector hides itself, and
            // onPlayerGroupsAvailable then receives false.
            if (UserHandler.Instance.CurrentUser.playerGroupRights.Count <= 2) {
                Debug.Log("User doesn't have multiple groups, hiding group selection. Current group: " + UserHandler.Instance.CurrentUser.CurrentGroup.groupName);
                // Only 2 groups, don't show anything.
                gameObject.SetActive(false);
            } else {
                // Multiple groups, show dropdown so the user can pick the one wanted.
                gameObject.SetActive(true);
                // Clearing first keeps repeated enables from appending duplicate options.
                groupsDropdown.options.Clear();

                string defaultGroupName = Language.Get("playerGroups_defaultGroupName", null);
                groupsDropdown.options.Add(new TMP_Dropdown.OptionData(defaultGroupName));

                int currentIndex = 0;
                List<PlayerGroup> groupList = UserHandler.Instance.CurrentUser.GetAllPlayerGroups();
                groupList.Sort((a, b) => a.groupName.CompareTo(b.groupName));
                groupIDs = new long[groupList.Count];
                // Slot 0 pairs with the default label added above, which keeps dropdown and array
                // indices aligned; slots left unfilled stay 0.
                groupIDs[0] = -1;
                PlayerGroup hiddenPlayerGroup = null;
                // Only the first archived group in sorted order is used for the player check
                // below.
                if (hideEmptyGroups) {
                    // Get archived group (and hide all of their players)
                    foreach (PlayerGroup group in groupList) {
                        if (group.isArchived) {
                            hiddenPlayerGroup = group;
                            break;
                        }
                    }
                }
                // j counts shown entries from 1, after the default label, and serves as both the
                // dropdown index and the groupIDs index.
                int j = 1;
                foreach (PlayerGroup group in groupList) {
                    string name = group.groupName;
                    // Default and archived groups never get their own entry; the default is
                    // covered by index 0.
                    if (group.isDefault) {
                        continue;
                    }
                    if (group.isArchived) {
                        continue;
                    }
                    if (hideEmptyGroups) {
                        // Leave out groups without players
                        if (group.count == 0) {
                            continue;
                        }

                        // Don't show groups whose players are all in the archived group
                        if (hiddenPlayerGroup != null) {
                            int playersFoundInHiddenGroups = 0;
                            foreach (Player player in group.iterablePlayers) {
                                if (hiddenPlayerGroup.ContainsPlayerID(player.playerID)) {
                                    playersFoundInHiddenGroups++;
                                }
                            }
                            // Example: a group of 3 whose 3 players are all in the archived group
                            // gives 3 >= 3 and is skipped, while 2 of 3 keeps it.
                            if (playersFoundInHiddenGroups >= group.count) {
                                continue;
                            }
                        }
                    }

                    // If the current group was filtered out, currentIndex stays 0 and the default
                    // label is shown.
                    if (group.groupID == UserHandler.Instance.CurrentUser.CurrentGroup.groupID) {
                        Debug.Log("Current group: " + name);
                        currentIndex = j;
                    }

                    groupsDropdown.options.Add(new TMP_Dropdown.OptionData(name));
                    groupIDs[j] = group.groupID;
                    j++;
                }
         
                // The caption is set directly too, because assigning an unchanged value does not
                // refresh it.
                groupsDropdown.captionText.text = groupsDropdown.options[currentIndex].text;
                groupsDropdown.value = currentIndex;
            }

            if (onPlayerGroupsAvailable != null) {
                // Runs after either branch and reports whether the selector ended up visible.
                onPlayerGroupsAvailable.Invoke(gameObject.activeSelf);
            }
        }

        void Update() {
            // Polled every frame, so the dropdown stays locked while any of the three servers is
            // processing.
            groupsDropdown.interactable = !AuthServer.InstanceProcessing && !GameServer.InstanceProcessing && !LogServer.InstanceProcessing;
        }

        /// <summary>
        /// newVal is a dropdown index looked up in groupIDs; picking the current group again does
        /// nothing.
        /// </summary>
        public void GroupChanged(int newVal) {
            long playerGroupID = groupIDs[newVal];
            if (playerGroupID != UserHandler.Instance.CurrentUser.CurrentGroup.groupID) {
                ReloadPlayerGroup(playerGroupID);
            }
        }

        private void ReloadPlayerGroup(long groupID) {
            Debug.Log("Loading group " + groupID);
            PlayerGroup newGroup = UserHandler.Instance.CurrentUser.LoadPlayerGroup(groupID);
            if (newGroup == null) {
                // A failed load is treated as missing rights and thrown before the current group
                // or the saved file changes.
                throw new ArgumentException("User does not have rights to group " + groupID);
            }
            UserHandler.Instance.CurrentUser.CurrentGroup = newGroup;
            // The choice is saved before listeners are notified, so handlers see the stored
            // selection.
            UserHandler.Instance.SaveToFile();
            Debug.Log("Current group: " + UserHandler.Instance.CurrentUser.CurrentGroup.groupName);

            if (onPlayerGroupChanged != null) {
                onPlayerGroupChanged.Invoke(groupID);
            }
        }
    }
}
