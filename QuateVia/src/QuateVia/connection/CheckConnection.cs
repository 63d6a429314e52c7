/*
 * Keeps a cached internet-reachability flag, refreshed every second by a coroutine on a component
 * that Init adds once to Game.PersistentObject; the static InternetReachable property reads it.
 */
using QuateVia;
using UnityEngine;

namespace QuateVia.connection
{
    class CheckConnection : MonoBehaviour
    {

        /// <summary>
        /// Starts true, so the flag reads reachable before the first check.
        /// </summary>
        private bool internetReachable = true;
        private static CheckConnection connectionChecker = null;
        private WaitForSeconds waitFor;

        private void Start()
        {
            waitFor = new WaitForSeconds(1);
            StartCoroutine(verifyConnection());
        }

        private System.Collections.IEnumerator verifyConnection()
        {
            // Polls until Game.Exited is set.
            while (!Game.Exited)
            {
                internetReachable = Ekapeli.EkapeliInstance.InternetReachable();
                yield return waitFor;
            }
        }

        internal static bool InternetReachable
        {
            get
            {
                if (connectionChecker != null)
                {
                    return connectionChecker.internetReachable;
                }
                else {
                    // Before Init has run, reachability reports true.
                    return true;
                }
            }
        }

        internal static void Init()
        {
            if (connectionChecker == null)
            {
                connectionChecker = Game.PersistentObject.AddComponent<CheckConnection>();
            }
        }

    }
}
