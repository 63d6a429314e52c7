using QuateVia.adventuremap.serialization;
using QuateVia.game;
using QuateVia.levelchooser;
using QuateVia.player;
using UnityEngine;

namespace QuateVia.adventuremap {
    /// <summary>
    /// On a random node: when the node is activated, a quest may start here instead of the node's
    /// spawn. The node then blocks its paths until the quest is done.
    /// </summary>
    [DisallowMultipleComponent]
    public class QuestTrigger : MonoBehaviour {
        private int MapObjectID {
            get {
                var mapObject = GetComponent<IdentifiableMapObject>();
                return mapObject != null ? mapObject.mapObjectID : 0;
            }
        }

        /// <summary>
        /// True while the quest started here is not done.
        /// </summary>
        public bool IsQuestTriggerBlockingPath() {
            if (!AdventureState.HasInstance()) { return false; }
            var quest = AdventureState.Instance.QuestState.ActiveQuest;
            return quest != null && quest.introObjectID == MapObjectID &&
                quest.mapInstance == AdventureState.Instance.CurrentMapInstance;
        }

        /// <summary>
        /// Starts a quest when quests are on, enough levels are played, none is running and the
        /// quest chooser gives one. True when a quest started.
        /// </summary>
        public bool OnActivate() {
            var settings = GameSettings.adventureMapSettings;
            if (!settings.EnableQuests || !AdventureState.HasInstance() || !AdventureMapLevelSelector.HasInstance) {
                return false;
            }
            QuestAssets questAssets = AdventureMapLevelSelector.Instance.questAssets;
            QuestState questState = AdventureState.Instance.QuestState;
            if (questAssets == null || questState.ActiveQuest != null) { return false; }

            Player player = PlayerHandler.CurrentPlayer;
            int played = player != null ? player.playedLevels.GetTimesPassed() : 0;
            if (played < settings.RequireLevelsPlayedBeforeQuests ||
                (settings.QuestSpawnInterval > 1 && played - questState.LevelsPassedAtLastQuest < settings.QuestSpawnInterval)) {
                return false;
            }

            QuestChooser chooser = settings.questChooser ?? new QuestChooser();
            string questID = chooser.ChooseQuest(questAssets.QuestIDs, questState.CompletedQuests, new System.Random());
            QuestAsset quest = questID != null ? questAssets.GetQuest(questID) : null;
            if (quest == null) { return false; }

            int targetID = 0;
            AdventureMap map = AdventureMap.Instance;
            if (quest.targetPrefab != null && map != null) {
                GameObject target = DynamicMapObject.InstantiatePrefab(quest.targetPrefab, map);
                target.transform.position = transform.position + quest.targetOffset;
                targetID = target.GetComponent<IdentifiableMapObject>().mapObjectID;
            }

            questState.StartQuest(quest, AdventureState.Instance.CurrentMapInstance, MapObjectID, targetID, played);
            QuestState.DisplayQuestText(quest.IntroText, null, gameObject, () => {
                // A quest without an object to find is done once it has been told.
                if (targetID == 0) {
                    questState.CompleteActiveQuest();
                }
            });
            return true;
        }
    }
}
