using System.Collections.Generic;
using QuateVia.connection;
using QuateVia.player;
using QuateVia.playerselector;
using QuateVia.user;
using UnityEngine;

namespace QuateVia.ui.menus
{
    /// <summary>
    /// Base of the dialogs where shares from other users are accepted (entering a share code,
    /// the list of pending shares). An accepted share gives the user new groups or players: they
    /// are fetched from the server and the screens that show groups and players are refreshed.
    /// </summary>
    public abstract class ShareBaseMenu : BaseMenu
    {
        /// <summary>
        /// After an accepted share, reloads the user's groups and players from the server; a
        /// declined share changes nothing.
        /// </summary>
        protected void HandleShareAccepted(bool accepted)
        {
            if (!accepted)
            {
                return;
            }
            Debug.Log("Share accepted, reloading player groups");
            // The player selector fetches the groups again the next time it opens.
            PlayerSelector.ForcePlayersReload();

            ProgressDialogUI.ShowProgressDialog(Language.Get("contactingServer", "Servers"), true, false);
            GameServer.Instance.QueueNetworkCall(() =>
            {
                GameServer.Instance.GetGroupsAndPlayers((result, statusByte, players, rights) =>
                {
                    if (result != GraphoStatusCode.success)
                    {
                        Debug.LogError("Could not reload player groups after accepting a share: " + result);
                        ProgressDialogUI.CloseProgressDialog();
                        SharedDataReloaded();
                    }
                    else
                    {
                        LoadProfiles(players);
                    }
                });
            }, 10d);
        }

        /// <summary>
        /// Fetches the profiles (names, settings) of the shared players, which the group list
        /// only gives as IDs.
        /// </summary>
        private static void LoadProfiles(List<Player> players)
        {
            if (players == null || players.Count == 0)
            {
                ProgressDialogUI.CloseProgressDialog();
                SharedDataReloaded();
                return;
            }
            GameServer.Instance.QueueNetworkCall(() =>
            {
                GameServer.Instance.UpdatePlayerProfiles(players, (result, updatedPlayers) =>
                {
                    if (result != GraphoStatusCode.success)
                    {
                        Debug.LogError("Could not load the shared player profiles: " + result);
                    }
                    ProgressDialogUI.CloseProgressDialog();
                    SharedDataReloaded();
                });
            }, 10d);
        }

        private static void SharedDataReloaded()
        {
            PlayerGroupList.PopulateListStatic();
            PlayerManager manager = FindObjectOfType<PlayerManager>();
            if (manager != null)
            {
                manager.OnPlayerGroupChanged(UserHandler.Instance.CurrentUser.CurrentGroup.groupID);
            }
            else if (FindObjectOfType<PlayerSelector>() != null)
            {
                // Player selection shows the new groups (its group list) and players when it opens.
                PlayerSelector.StartPlayerSelector();
            }
        }
    }
}
