/*
 * Serialized minimum and maximum spawn counts for one random spawn type; each bound applies only
 * when its enforce flag is set.
 */
using System;
using UnityEngine;

namespace QuateVia.adventuremap {

    [Serializable]
    public class SpawnRequirement {
        public MapRandomNode.RandomNodeSpawnType spawnType;

        public bool enforceMin;
        public int minSpawns;
        [Space]
        public bool enforceMax;
        public int maxSpawns;

        public SpawnRequirement() {
            // Zero sets no spawn type flag.
            spawnType = (MapRandomNode.RandomNodeSpawnType)0;

            enforceMin = enforceMax = false;
            minSpawns = maxSpawns = 0;
        }

        /// <summary>
        /// Copies all five fields.
        /// </summary>
        public SpawnRequirement(SpawnRequirement r) {
            spawnType = r.spawnType;
            enforceMin = r.enforceMin;
            enforceMax = r.enforceMax;
            minSpawns = r.minSpawns;
            maxSpawns = r.maxSpawns;
        }
    }
}
