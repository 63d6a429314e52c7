/*
 * Collectible on the adventure map. When collected, it counts the pickup per map instance and
 * collectible ID and shows a found/total label. On the last pickup it opens a completion banner;
 * earlier pickups add points instead. It destroys its own object at the end even when no level
 * selector exists, saves no state and never blocks paths.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Prime31.GoKitLite;
using QuateVia;
using QuateVia.sound;
using QuateVia.player;
using QuateVia.adventuremap.serialization;
using QuateVia.levels;

namespace QuateVia.adventuremap
{
    [DisallowMultipleComponent]
    public class MapCollectibleNode : MapNodeState, IPathBlockingObject
    {
        public override NodeType Type { get { return NodeType.Collectible; } }
        public GameObject textPrefab;
        public Sprite sprite;
        public string collectibleID;
        public AudioClip sound;
        public string allFoundBannerName;

        public void Collect()
        {
            if (AdventureMapLevelSelector.HasInstance)
            {
                if (string.IsNullOrEmpty(collectibleID))
                {
                    UnityEngine.Debug.LogError("Collectible must have an ID");
                }

                SoundEngine.Instance.Play(sound);

                // Keying on the current map instance keeps counts for the same ID on different
                // maps apart.
                string key = AdventureState.Instance.CurrentMapInstance + "-" + collectibleID;
                int count = player.PlayerHandler.CurrentPlayer.progress.GetFromDictionary(ProgressID.CollectiblesFromMap, key, 0);
                count++;
                player.PlayerHandler.CurrentPlayer.progress.PutToDictionary(ProgressID.CollectiblesFromMap, key, count);

                int amountTotal = 0;
                List<MapCollectibleNode> collectibles = new List<MapCollectibleNode>();
                global::GameObjectExtensions.FindObjectsOfType(true, collectibles);

                foreach (var col in collectibles)
                {
                    if (col.collectibleID == collectibleID)
                    {
                        amountTotal++;
                    }
                }

                // This node is still alive and was counted, so adding the count - 1 earlier
                // pickups restores the original total. With 5 placed, the third pickup finds 3
                // left and gets 3 + 2 = 5, showing 3/5.
                amountTotal += count - 1;


                MapText.ShowText(textPrefab, count + "/" + amountTotal, sprite, transform.position);
                // The banner opens only on the pickup that completes the set.
                if (count == amountTotal)
                {
                    if (AdventureMapLevelSelector.HasInstance)
                    {
                        CollectibleCompletionBanner.Open(3, QuestAsset.QuestRewardType.Coins, allFoundBannerName);
                    }
                }
                else
                {
                    global::PointsCounter.Increase(2000);
                }
            }
            Destroy(gameObject);

        }
        public override bool PostponeLevelCreation()
        {
            return false;
        }

        public bool BlocksPathUntilActivated()
        {
            return false;
        }

        public void UnblockPath()
        {
            
        }
        

        public override byte[] SerializeBytes()
        {
            return null;
        }

        public override void DeserializeBytes(byte[] bytes)
        {

        }
    }
}
