using QuateVia.player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.playerregistration
{
    /// <summary>
    /// A row of the player adopter: an unregistered player of this device with a toggle that
    /// chooses it for adoption.
    /// </summary>
    public class AdoptablePlayerEntry : MonoBehaviour
    {
        [SerializeField]
        private Toggle selectionToggle;
        [SerializeField]
        private TMP_Text nameText;
        [SerializeField]
        private TMP_Text infoText;

        private Player player;
        private long playerID;

        /// <summary>
        /// The toggle on this row's object.
        /// </summary>
        public Toggle toggle
        {
            get { return selectionToggle; }
        }

        /// <summary>
        /// The player of the row; setting it shows its name and when it was last played.
        /// </summary>
        public Player Player
        {
            get { return player; }
            set
            {
                player = value;
                playerID = player != null ? player.playerID : 0;
                nameText.text = player != null ? player.playerName : string.Empty;
                string info = string.Empty;
                if (player != null)
                {
                    if (player.progressOverview == null)
                    {
                        player.LoadLocalProgressOverview(false);
                    }
                    System.DateTime played = player.progressOverview != null ? player.progressOverview.lastPlayedTimeStamp : System.DateTime.MinValue;
                    info = (played > System.DateTime.MinValue ? played : player.createdTimeStamp).ToLocalTime().ToString("d");
                }
                infoText.text = info;
            }
        }

        /// <summary>
        /// The player's ID when the row was made: its local ID, kept when registration moves the
        /// player to the ID the server gives.
        /// </summary>
        public long PlayerID
        {
            get { return playerID; }
        }
    }
}
