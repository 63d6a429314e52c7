/*
 * Shows either the local or the online user panel, depending on whether the current user is local.
 * It fills the user name label and shows or hides the connection warnings to match. This runs once
 * in Start, and only when online servers are enabled in the game settings; otherwise the panels
 * keep their scene state.
 */
using TMPro;
using UnityEngine;

namespace QuateVia.playerselector {
    public class LoggedUserName : MonoBehaviour {
    	public GameObject onlinePanel;
    	public GameObject localPanel;
    	public TextMeshProUGUI userName;
    	public ConnectionWarnings warnings;

        // Start is called before the first frame update
        void Start()
        {
            if (game.GameSettings.onlineSettings.useServers) {
                UpdateUserNamePanel();
            } 
    	}

        private void UpdateUserNamePanel() {
            // Every reference is optional and null ones are skipped, so partial layouts work.
            if (user.UserHandler.Instance.CurrentUser.isLocal) {
                if (localPanel != null) {
                    localPanel.SetActive(true);
                }
                if (onlinePanel != null) {
                    onlinePanel.SetActive(false);
                }
                if (userName != null) {
                    // Local users have no name to show, so the label is emptied.
                    userName.text = null;
                }
                if (warnings != null) {
                    warnings.gameObject.SetActive(false);
                }
            } else {
                if (userName != null) {
                    userName.text = user.UserHandler.Instance.CurrentUser.UserName;
                }
                if (onlinePanel != null) {
                    onlinePanel.SetActive(true);
                }
                if (localPanel != null) {
                    localPanel.SetActive(false);
                }
                if (warnings != null) {
                    warnings.gameObject.SetActive(true);
                }
            }
        }
    }
}
