using System.Collections.Generic;
using System.IO;
using QuateVia.adventuremap.serialization;
using UnityEngine;

namespace QuateVia.adventuremap {
    /// <summary>
    /// The opened (finished) paths of a map, kept on the level node holder and saved with it. On
    /// load the opened paths are made walkable again.
    /// </summary>
    public class LevelPathState : SaveableScript {
        private readonly HashSet<long> finishedPaths = new HashSet<long>();

        /// <summary>
        /// Key of a node pair, the same either way round.
        /// </summary>
        private static long Key(int a, int b) {
            int low = Mathf.Min(a, b), high = Mathf.Max(a, b);
            return ((long)low << 32) | (uint)high;
        }

        public void AddFinishedPath(MapPath path) {
            finishedPaths.Add(Key(path.fromID, path.toID));
        }

        public bool HasFinishedPath(MapPath path) {
            return path != null && finishedPaths.Contains(Key(path.fromID, path.toID));
        }

        /// <summary>
        /// Colours the lines of the finished paths of the map.
        /// </summary>
        public void ColorFinishedPaths(AdventureMap map, Color color) {
            foreach (MapPath path in map.PathManager.paths) {
                if (HasFinishedPath(path)) {
                    path.SetRuntimePathColor(color);
                }
            }
        }

        public override byte[] SerializeBytes() {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream)) {
                writer.Write((byte)0); // version
                writer.Write(finishedPaths.Count);
                foreach (long key in finishedPaths) {
                    writer.Write(key);
                }
                writer.Flush();
                return stream.ToArray();
            }
        }

        public override void DeserializeBytes(byte[] bytes) {
            finishedPaths.Clear();
            using (var reader = new BinaryReader(new MemoryStream(bytes))) {
                reader.ReadByte(); // version
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++) {
                    finishedPaths.Add(reader.ReadInt64());
                }
            }

            AdventureMap map = GetComponentInParent<AdventureMap>(true) ?? AdventureMap.Instance;
            if (map != null) {
                foreach (MapPath path in map.PathManager.paths) {
                    if (HasFinishedPath(path)) {
                        path.SetNavMeshWalkable();
                    }
                }
                ColorFinishedPaths(map, MapPath.OPEN_PATH_COLOR);
            }
        }
    }
}
