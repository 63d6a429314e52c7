using QuateVia.player;
using UnityEngine;

namespace QuateVia.adventuremap {
    /// <summary>
    /// Gives the player coins as gems bursting out of a map object: the coins are added at once,
    /// and up to maxVisibleGems gem objects fly up and vanish.
    /// </summary>
    public class GemSpawner : MonoBehaviour {
        public GameObject gemPrefab;
        public int maxVisibleGems = 10;
        public float gemLifetime = 1.5f;

        /// <summary>
        /// Adds the coins to the current player and shows the gems.
        /// </summary>
        public void SpawnRewardGems(int amount) {
            if (amount <= 0 || PlayerHandler.CurrentPlayer == null) { return; }

            PlayerHandler.CurrentPlayer.progress.ChangeCoinCount(amount);

            if (gemPrefab != null) {
                int visible = Mathf.Min(amount, maxVisibleGems);
                for (int i = 0; i < visible; i++) {
                    Vector3 offset = UnityEngine.Random.insideUnitSphere;
                    offset.y = Mathf.Abs(offset.y) + 1f;
                    GameObject gem = Instantiate(gemPrefab, transform.position + offset, Quaternion.identity);
                    Destroy(gem, gemLifetime);
                }
            }
        }
    }
}
