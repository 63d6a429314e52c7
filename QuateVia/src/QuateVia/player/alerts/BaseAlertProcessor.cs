using System.Collections.Generic;
using System.IO;
using QuateVia.Protobuf.Logging;

namespace QuateVia.player.alerts {
    /// <summary>
    /// An alert processor that keeps recent values (answers as 1/0, times, ...) in windows of a
    /// fixed size, stored under "alert." + AlertName in the player's progress overview, so an
    /// alert follows how the player is doing now rather than all it has ever done.
    /// </summary>
    public abstract class BaseAlertProcessor : IPlayerAlertProcessor {
        public abstract string AlertName { get; }

        public abstract void ProcessMiniLog(Player player, ProtoMiniLog miniLog);

        public abstract PlayerAlertLevel GetAlertLevel(Player player);

        private string DataKey {
            get { return "alert." + AlertName; }
        }

        public virtual void ResetPlayerData(Player player) {
            player.progressOverview.SetData(DataKey, null);
        }

        /// <summary>
        /// The level of a value by three thresholds, high first; higher values are worse when
        /// highIsWorse, else lower values are.
        /// </summary>
        protected static PlayerAlertLevel LevelOf(float value, float high, float medium, float low, bool highIsWorse) {
            if (highIsWorse ? value >= high : value < high) return PlayerAlertLevel.HighAlert;
            if (highIsWorse ? value >= medium : value < medium) return PlayerAlertLevel.MediumAlert;
            if (highIsWorse ? value >= low : value < low) return PlayerAlertLevel.LowAlert;
            return PlayerAlertLevel.NoAlert;
        }

        protected Dictionary<string, List<float>> LoadWindows(Player player) {
            Dictionary<string, List<float>> windows = new Dictionary<string, List<float>>();
            byte[] bytes = player.progressOverview == null ? null : player.progressOverview.GetData(DataKey);
            if (bytes == null) {
                return windows;
            }
            using (BinaryReader reader = new BinaryReader(new MemoryStream(bytes))) {
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++) {
                    string key = reader.ReadString();
                    int length = reader.ReadInt32();
                    List<float> values = new List<float>(length);
                    for (int j = 0; j < length; j++) {
                        values.Add(reader.ReadSingle());
                    }
                    windows[key] = values;
                }
            }
            return windows;
        }

        protected void SaveWindows(Player player, Dictionary<string, List<float>> windows) {
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream)) {
                writer.Write(windows.Count);
                foreach (KeyValuePair<string, List<float>> pair in windows) {
                    writer.Write(pair.Key);
                    writer.Write(pair.Value.Count);
                    foreach (float value in pair.Value) {
                        writer.Write(value);
                    }
                }
                writer.Flush();
                player.progressOverview.SetData(DataKey, stream.ToArray());
            }
        }

        /// <summary>
        /// Adds the value to the named window, dropping the oldest values beyond size.
        /// </summary>
        protected static void Push(Dictionary<string, List<float>> windows, string key, float value, int size) {
            List<float> window;
            if (!windows.TryGetValue(key, out window)) {
                window = new List<float>();
                windows[key] = window;
            }
            window.Add(value);
            if (window.Count > size) {
                window.RemoveRange(0, window.Count - size);
            }
        }

        protected static List<float> GetWindow(Dictionary<string, List<float>> windows, string key) {
            List<float> window;
            return windows.TryGetValue(key, out window) ? window : new List<float>();
        }

        protected static float Average(List<float> values) {
            if (values.Count == 0) {
                return 0f;
            }
            float sum = 0f;
            foreach (float value in values) {
                sum += value;
            }
            return sum / values.Count;
        }
    }
}
