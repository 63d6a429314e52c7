/*
 * Opens the player-creation module. It opens directly when the current group has fewer than seven
 * players, and otherwise only after the parental gate succeeds.
 */
using QuateVia.ui.menus;
using UnityEngine;

namespace QuateVia.playerselector {
    public class NewPlayerButton : MonoBehaviour {

        public void OnClick() {
            OpenNewPlayerCreation();
        }

        public static void OpenNewPlayerCreation() {
            if (user.UserHandler.Instance.CurrentUser.CurrentGroup.playerIDs.Count < 7) {
                StartNewPlayerCreation();
            } else {
                // A false result leaves the current screen as it is.
                ParentalGate.ShowParentalGate(delegate (bool result) {
                    if (result) {
                        StartNewPlayerCreation();
                    }
                });
            }
        }

        private static void StartNewPlayerCreation() {
            Game.Instance.ActivateModule(game.GameSettings.playerCreation.playerCreationScene, false);
        }
    }
}
