/*
 * One serialized entry of random-spawn configuration, grouping prefabs under one spawn type with a
 * relative probability and an optional per-map cap that is combined with the map's own limit.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace QuateVia.adventuremap {

    [Serializable]
    public class RandomSpawnList {
        [SerializeField]
        internal string filterName;

        [SerializeField]
        [Tooltip("If greater than zero, only allow spawning max this many instances of this spawn type on a single map. Note: the smaller number between this and the map specified limit takes preference!")]
        internal int maxSpawnCount;

        [SerializeField]
        internal MapRandomNode.RandomNodeSpawnType spawnType = MapRandomNode.RandomNodeSpawnType.Shop;

        [SerializeField]
        internal List<GameObject> spawnables;

        /// <summary>
        /// The Inspector restricts it to between 0.001 and 1.
        /// </summary>
        [SerializeField, Range(0.001f, 1f)]
        internal float probability = 1.0f;
    }
}
