/*
 * Shows one banner when every collectible of a kind is found, and pays the reward when it closes.
 * The static Open reuses the live instance, or else loads the prefab asynchronously. Instantiating
 * that prefab runs its Awake, which sets _instance, and the callback then opens that copy. If no
 * instance appears, the reward is paid at once so it is not lost.
 */
using QuateVia.game;
using QuateVia.player;
using UnityEngine;

namespace QuateVia.adventuremap {
    /// <summary>
    /// Banner shown when every collectible of a kind on the map is found. Closing it gives the
    /// reward: coins (scaled by the game's collectible multiplier) or points.
    /// </summary>
    public class CollectibleCompletionBanner : AnimatedBannerPopup {
        public const int REWARD_COINS = 30;
        public const int REWARD_POINTS = 5000;

        private static CollectibleCompletionBanner _instance;
        private QuestAsset.QuestRewardType rewardType;

        protected override void Awake() {
            base.Awake();
            _instance = this;
        }

        protected override void OnDestroy() {
            base.OnDestroy();
            if (_instance == this) { _instance = null; }
        }

        /// <summary>
        /// Opens the banner (loading it by name the first time) after the delay.
        /// </summary>
        public static void Open(float bannerDelay, QuestAsset.QuestRewardType rewardType, string bannerName) {
            if (_instance != null) {
                _instance.OpenInternal(bannerDelay, rewardType);
                return;
            }
            string resource = string.IsNullOrEmpty(bannerName) ? "CollectibleCompletionBanner" : bannerName;
            Resources.LoadAsync<GameObject>(resource).completed += operation => {
                var prefab = ((ResourceRequest)operation).asset as GameObject;
                if (prefab != null) {
                    Instantiate(prefab);
                }
                if (_instance == null) {
                    Debug.LogError("Failed to load collectible banner " + resource);
                    // Without a banner there is nothing to close, so the reward would otherwise
                    // never be paid.
                    GiveReward(rewardType);
                    return;
                }
                // The banner is hidden first so it appears only when the delay in the base Open
                // ends.
                _instance.gameObject.SetActive(false);
                _instance.OpenInternal(bannerDelay, rewardType);
            };
        }

        private void OpenInternal(float bannerDelay, QuestAsset.QuestRewardType type) {
            rewardType = type;
            Open(bannerDelay);
        }

        public override void Close() {
            // Since base.Close clears IsOpen, a second Close pays nothing.
            if (IsOpen) {
                GiveReward(rewardType);
            }
            base.Close();
        }

        private static void GiveReward(QuestAsset.QuestRewardType type) {
            if (type == QuestAsset.QuestRewardType.Coins && PlayerHandler.CurrentPlayer != null) {
                // With a multiplier of 1.5, 30 coins become 45. Mathf.Max keeps the payout at one
                // coin or more when it would round to 0.
                int coins = Mathf.RoundToInt(REWARD_COINS * GameSettings.adventureMapSettings.CollectibleGemsMultiplier);
                PlayerHandler.CurrentPlayer.progress.ChangeCoinCount(Mathf.Max(1, coins));
            }
            // Points are added for every reward type, not only for points rewards.
            PointsCounter.Increase(REWARD_POINTS);
        }
    }
}
