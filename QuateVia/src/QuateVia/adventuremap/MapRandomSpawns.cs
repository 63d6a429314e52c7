using System.Collections.Generic;
using QuateVia.adventuremap.serialization;
using QuateVia.game;
using UnityEngine;

namespace QuateVia.adventuremap {
    /// <summary>
    /// What random nodes may turn into: weighted lists of prefabs per spawn type, limits per map,
    /// and the fluff spawner used for quest nodes. A list with a filter name is used only when
    /// the game allows that spawn (GameSettings.adventureMapSettings.allowedRandomSpawns).
    /// </summary>
    [CreateAssetMenu(menuName = "Adventure Map/Random Spawns")]
    public class MapRandomSpawns : ScriptableObject {
        [SerializeField]
        internal List<RandomSpawnList> spawnLists = new List<RandomSpawnList>();

        [SerializeField]
        internal List<SpawnRequirement> spawnRequirements = new List<SpawnRequirement>();

        [Tooltip("Spawned in place of a random node with a quest, until the quest opens it.")]
        public GameObject fluffSpawnerPrefab;

        /// <summary>
        /// Picks a prefab for a random node allowing the given types, or null when a level node
        /// should come instead. Types below their required minimum on the map go first; lists at
        /// their maximum are skipped; otherwise a list is drawn by probability, where the share
        /// missing up to 1 in total stands for a level node.
        /// </summary>
        public GameObject ChooseSpawnable(MapRandomNode.RandomNodeSpawnType allowed, Vector3 position, GameObject spawner) {
            AdventureMap map = AdventureMap.Instance;
            var candidates = new List<RandomSpawnList>();
            foreach (var list in spawnLists) {
                if ((list.spawnType & allowed) == 0 || list.spawnables == null || list.spawnables.Count == 0) {
                    continue;
                }
                if (!string.IsNullOrEmpty(list.filterName) &&
                    !GameSettings.adventureMapSettings.allowedRandomSpawns.Contains(list.filterName)) {
                    continue;
                }
                int spawned = CountSpawned(list.spawnType, map);
                int max = MaxSpawns(list);
                if (max > 0 && spawned >= max) {
                    continue;
                }
                candidates.Add(list);
            }
            if (candidates.Count == 0) {
                return null;
            }

            foreach (var requirement in spawnRequirements) {
                if (requirement.enforceMin && CountSpawned(requirement.spawnType, map) < requirement.minSpawns) {
                    var needed = candidates.Find(l => l.spawnType == requirement.spawnType);
                    if (needed != null) {
                        return PickPrefab(needed);
                    }
                }
            }

            float total = 0f;
            foreach (var list in candidates) {
                total += list.probability;
            }
            float roll = UnityEngine.Random.value * Mathf.Max(1f, total);
            foreach (var list in candidates) {
                roll -= list.probability;
                if (roll < 0f) {
                    return PickPrefab(list);
                }
            }
            return null;
        }

        /// <summary>
        /// A prefab of the lists (or the fluff spawner) by name.
        /// </summary>
        internal GameObject FindPrefab(string prefabName) {
            if (fluffSpawnerPrefab != null && fluffSpawnerPrefab.name == prefabName) {
                return fluffSpawnerPrefab;
            }
            foreach (var list in spawnLists) {
                if (list.spawnables == null) { continue; }
                foreach (var prefab in list.spawnables) {
                    if (prefab != null && prefab.name == prefabName) {
                        return prefab;
                    }
                }
            }
            return null;
        }

        private static GameObject PickPrefab(RandomSpawnList list) {
            return list.spawnables[UnityEngine.Random.Range(0, list.spawnables.Count)];
        }

        /// <summary>
        /// The smaller of the list's and the requirement's maximum (0 = none).
        /// </summary>
        private int MaxSpawns(RandomSpawnList list) {
            int max = list.maxSpawnCount;
            foreach (var requirement in spawnRequirements) {
                if (requirement.enforceMax && requirement.spawnType == list.spawnType &&
                    (max <= 0 || requirement.maxSpawns < max)) {
                    max = requirement.maxSpawns;
                }
            }
            return max;
        }

        /// <summary>
        /// How many objects from the lists of the type the map holds now.
        /// </summary>
        private int CountSpawned(MapRandomNode.RandomNodeSpawnType type, AdventureMap map) {
            if (map == null) { return 0; }
            var names = new HashSet<string>();
            foreach (var list in spawnLists) {
                if (list.spawnType != type || list.spawnables == null) { continue; }
                foreach (var prefab in list.spawnables) {
                    if (prefab != null) { names.Add(prefab.name); }
                }
            }
            int count = 0;
            foreach (var mapObject in map.MapObjects) {
                var dynamicObject = mapObject as DynamicMapObject;
                if (dynamicObject != null && names.Contains(dynamicObject.prefabPath)) {
                    count++;
                }
            }
            return count;
        }
    }
}
