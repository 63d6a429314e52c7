/*
 * Opens the group assignment dialog for a new player and, in the menu switch callback, sets it up
 * with the creation form's selected groups, the default group shown, and the static flag below.
 */
using TMPro;
using UnityEngine;
using QuateVia.playerselector;
using QuateVia.playercreation;
using QuateVia.ui.menus;

public class NewPlayerAssignGroupsButton : MonoBehaviour
{
	/// <summary>
	/// This is read each time the dialog opens, so whatever value it holds at the click is what the
	/// dialog receives.
	/// </summary>
	public static bool ShouldSelectCurrentGroup;
	
	public void ChooseNewPlayerGroups() {
		MenuManager.Instance.SwitchMenu("PlayerGroupAssignDialog",
										delegate(GameObject dialogObj) {
											QuateVia.ui.menus.PlayerGroupAssignDialog dialog =
												dialogObj.GetComponent<QuateVia.ui.menus.PlayerGroupAssignDialog>();
											dialog.DialogPurpose = QuateVia.ui.menus.PlayerGroupAssignDialog.GroupDialogType.NewPlayerGroupAssignment;
											dialog.SelectedGroups = BasePlayerCreationForm.SelectedGroupsForNewPlayer;
											dialog.ShowDefaultGroup = true;
											dialog.ShouldSelectCurrentGroup = ShouldSelectCurrentGroup;
										});
	}

}
