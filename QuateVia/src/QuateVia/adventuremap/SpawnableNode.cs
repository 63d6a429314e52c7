using UnityEngine;

namespace QuateVia.adventuremap {
    /// <summary>
    /// On an object a random node spawned: the ID of that random node, from where paths continue.
    /// </summary>
    public class SpawnableNode : serialization.SaveableScript {
        public int SpawnerObjectID { get; set; }

        public override byte[] SerializeBytes() {
            return System.BitConverter.GetBytes(SpawnerObjectID);
        }

        public override void DeserializeBytes(byte[] bytes) {
            SpawnerObjectID = bytes.Length >= 4 ? System.BitConverter.ToInt32(bytes, 0) : 0;
        }
    }
}
