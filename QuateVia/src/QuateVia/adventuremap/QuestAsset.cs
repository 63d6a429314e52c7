using UnityEngine;

namespace QuateVia.adventuremap {
    /// <summary>
    /// One quest of the map: the texts (keys in the "Quests" localization), the object the player
    /// has to find or help (spawned near the quest node) and the reward for finishing it.
    /// </summary>
    [CreateAssetMenu(menuName = "Adventure Map/Quest")]
    public class QuestAsset : ScriptableObject {
        public enum QuestRewardType {
            Coins,
            Points,
            Card
        }

        [Tooltip("Saved ID of the quest. Do not change to keep saves compatible!")]
        public string questID;

        public string introTextKey;

        [Tooltip("Object of the quest, spawned near the quest node; the quest is done when it is gone.")]
        public GameObject targetPrefab;
        public Vector3 targetOffset = new Vector3(4f, 0f, 0f);

        public QuestRewardType rewardType = QuestRewardType.Coins;
        [Tooltip("Coins or points given, or the card's prefab ID.")]
        public int rewardAmount = 20;

        /// <summary>
        /// The quest's ID, its asset name when none is set.
        /// </summary>
        public string ID {
            get { return string.IsNullOrEmpty(questID) ? name : questID; }
        }

        public string IntroText {
            get { return string.IsNullOrEmpty(introTextKey) ? string.Empty : Language.Get(introTextKey, "Quests"); }
        }

    }
}
