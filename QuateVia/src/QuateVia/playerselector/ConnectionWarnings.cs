using QuateVia.connection;
using UnityEngine;

namespace QuateVia.playerselector
{
    /// <summary>
    /// Warnings beside the logged-in user's name: one while the game server is unreachable, one
    /// while the connection is poor. Checked every frame.
    /// </summary>
    public class ConnectionWarnings : MonoBehaviour
    {
        public GameObject offlineWarning;
        public GameObject poorConnectionWarning;

        void Update()
        {
            GameServer server = GameServer.Instance;
            bool offline = server != null && server.ServerUnReachable();
            bool poor = server != null && !offline && server.PoorConnection;
            if (offlineWarning != null && offlineWarning.activeSelf != offline)
                offlineWarning.SetActive(offline);
            if (poorConnectionWarning != null && poorConnectionWarning.activeSelf != poor)
                poorConnectionWarning.SetActive(poor);
        }
    }
}
