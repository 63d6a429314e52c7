/*
 * Keeps the quest assets, gives their IDs for choosing and finds one by ID, skipping null entries.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.adventuremap {
    /// <summary>
    /// The quests a game's map can give.
    /// </summary>
    [CreateAssetMenu(menuName = "Adventure Map/Quest List")]
    public class QuestAssets : ScriptableObject {
        public List<QuestAsset> quests = new List<QuestAsset>();

        /// <summary>
        /// Builds a fresh list on each read; a quest with no questID gives its asset name.
        /// </summary>
        public List<string> QuestIDs {
            get {
                var ids = new List<string>();
                foreach (var quest in quests) {
                    if (quest != null) { ids.Add(quest.ID); }
                }
                return ids;
            }
        }

        public QuestAsset GetQuest(string questID) {
            // The first match wins, so a duplicate ID hides later quests; null when none matches.
            return quests.Find(q => q != null && q.ID == questID);
        }
    }
}
