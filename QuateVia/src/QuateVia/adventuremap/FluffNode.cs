/*
 * Map node that does all its work as soon as it starts. It queues level creation when it borders a
 * closed path and spawns one randomly picked cosmetic effect, with optional 3D sound and timed
 * destruction. It then spawns reward gems whose value depends on the shop price system and removes
 * itself from the dynamic map. It keeps no saved state and never blocks paths, so its
 * serialization and path methods do nothing.
 */
using UnityEngine;
using QuateVia;
using QuateVia.adventuremap.serialization;
using QuateVia.sound;
using QuateVia.levels;
using Prime31.GoKitLite;

namespace QuateVia.adventuremap
{
    [DisallowMultipleComponent]
    public class FluffNode : MapNodeState, IPathBlockingObject
    {
        /// <summary>
        /// One possible effect. posOffset is added to the node position, and an
        /// autoDestroyAfterSeconds of zero or less keeps the instance alive.
        /// </summary>
        [System.Serializable]
        public struct FluffPrefab
        {
            public GameObject prefab;
            public AudioClip sound;
            public float autoDestroyAfterSeconds;
            public Vector3 posOffset;
        }

        [SerializeField]
        private FluffPrefab[] fluffPrefabs;

        [Header("Fluff effects")]
        [SerializeField]
        private int rewardGems = 10;

        void Start()
        {
            // Level creation is queued for this node only when it is next to a closed path.
            if (AdventureMap.Instance.PathManager.IsNextToAClosedPath(GetComponent<serialization.IdentifiableMapObject>()))
            {
                serialization.AdventureState.Instance.QueueLevelCreation(GetComponent<serialization.IdentifiableMapObject>());
            }

            if (fluffPrefabs != null && fluffPrefabs.Length > 0)
            {
                // The integer Random.Range excludes its upper bound, so every index from 0 to
                // Length - 1 can be picked.
                var fluffEffect = fluffPrefabs[UnityEngine.Random.Range(0, fluffPrefabs.Length)];
                var effectInstance = Instantiate<GameObject>(fluffEffect.prefab, transform.position + fluffEffect.posOffset, fluffEffect.prefab.transform.rotation);
                if (effectInstance != null && fluffEffect.autoDestroyAfterSeconds > 0)
                {
                    Destroy(effectInstance, fluffEffect.autoDestroyAfterSeconds);
                }
                if (fluffEffect.sound != null)
                {
                    // The sound is played in 3D on the spawned effect instance.
                    QuateVia.sound.SoundEngine.Instance.Play3D(fluffEffect.sound, effectInstance);
                }

                if (Game.IsDebugBuild)
                {
                    Debug.Log("Spawned FLUFF:\n" + effectInstance, effectInstance);
                }

                if (rewardGems > 0)
                {
                    var gemSpawner = GetComponent<GemSpawner>();
                    if (gemSpawner != null)
                    {
                        // Price stays 0 for any price system other than Fixed or Adaptive, so
                        // no gems are worth anything then.
                        var price = 0;
                        if (game.GameSettings.shopSettings.priceSystem == QuateVia.game.ShopSettings.ShopPriceType.Fixed)
                        {
                            price = ingame.BaseTrialGame.ConvertRewardCoins(rewardGems);
                        }
                        else if (game.GameSettings.shopSettings.priceSystem == QuateVia.game.ShopSettings.ShopPriceType.Adaptive)
                        {
                            price = global::ShopContents.ConvertCardPrice(rewardGems, null, CardPriceCategory.TRASH, false);
                        }
                        UnityEngine.Debug.Log("Giving money from fluff: " + price);
                        gemSpawner.SpawnRewardGems(price);
                    }
                    else
                    {
                        Debug.LogWarning("Missing GemSpawner-component to give reward gems!");
                    }
                }

                // The node removes itself only after an effect was spawned; with no prefabs set it
                // stays on the map.
                adventuremap.serialization.DynamicMapObject.DestroyDynamic(gameObject);
            }


        }

        public override NodeType Type { get { return NodeType.FluffNode; } }

        public override byte[] SerializeBytes()
        {
            // Returns null because this node has nothing to persist.
            return null;
        }

        public override void DeserializeBytes(byte[] bytes)
        {

        }

        public void UnblockPath()
        {
        }

        public bool BlocksPathUntilActivated()
        {
            // Fluff never stands in the avatar's way.
            return false;
        }
    }
}
