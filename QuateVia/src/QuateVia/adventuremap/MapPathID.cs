using UnityEngine;

namespace QuateVia.adventuremap {
    /// <summary>
    /// Marks a nav path mesh with the two nodes whose path it covers. A walkable one is part of the
    /// nav mesh (its path is open).
    /// </summary>
    public class MapPathID : MonoBehaviour {
        public int from;
        public int to;

        [Tooltip("True once the path is open and the avatar may walk on this mesh.")]
        public bool walkable;

        public bool Matches(int nodeA, int nodeB) {
            return (from == nodeA && to == nodeB) || (from == nodeB && to == nodeA);
        }
    }
}
