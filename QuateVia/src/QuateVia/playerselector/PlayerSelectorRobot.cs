using System.Collections;
using UnityEngine;

namespace QuateVia.playerselector
{
    /// <summary>
    /// The test robot of the player selector: once a second it clicks the player named
    /// <see cref="selectPlayerName"/> (the player that NewPlayerFormRobot created) until the
    /// selector takes it, or the new player button when there is no such player.
    /// </summary>
    public class PlayerSelectorRobot : Robot
    {
        /// <summary>The name of the player to pick; set by the player creation robot.</summary>
        public static string selectPlayerName;

        [SerializeField]
        private PlayerSelector module;

        private void OnEnable()
        {
            StartCoroutine(RunRobot());
        }

        IEnumerator RunRobot()
        {
            while (true)
            {
                yield return new WaitForSeconds(1f);
                if (module == null)
                {
                    module = GameModule.FindModule<PlayerSelector>();
                }
                if (module == null || module.visibleSelectablePlayers == null)
                {
                    continue;
                }
                SelectablePlayer target = module.newPlayerButtonInScroll;
                if (!string.IsNullOrEmpty(selectPlayerName))
                {
                    foreach (SelectablePlayer player in module.visibleSelectablePlayers)
                    {
                        if (player != null && player != module.newPlayerButtonInScroll && player.PlayerData != null && player.PlayerData.playerName == selectPlayerName)
                        {
                            target = player;
                            break;
                        }
                    }
                }
                // A tap on a player goes to PlayerClicked; that call is made directly when the
                // player object has no click handler of its own.
                if (target != null && !Click(target.gameObject))
                {
                    module.PlayerClicked(target);
                }
            }
        }
    }
}
