/*
 * Each key maps to a pair of ints, with correct answers at index 0 and total answers at index 1.
 * Load reads the pairs from the overview's bytes under a data key and Save writes them back, so
 * callers load, add the trials of one mini log, then save. A key that was never added reads as 0
 * correct of 0.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace QuateVia.player.stats
{
    /// <summary>
    /// Correct and total answer counts per key (an item, a letter, or "" for all trials), kept
    /// as bytes under a key of the progress overview's varying data.
    /// </summary>
    public class TrialCounts
    {
        private readonly Dictionary<string, int[]> counts = new Dictionary<string, int[]>();

        public void Add(string key, bool correct)
        {
            int[] count;
            if (!counts.TryGetValue(key, out count))
            {
                // A new key starts at 0 correct of 0 before this answer is added.
                count = new int[2];
                counts[key] = count;
            }
            if (correct)
            {
                count[0]++;
            }
            count[1]++;
        }

        public int GetCorrect(string key)
        {
            int[] count;
            return counts.TryGetValue(key, out count) ? count[0] : 0;
        }

        public int GetTotal(string key)
        {
            int[] count;
            return counts.TryGetValue(key, out count) ? count[1] : 0;
        }

        /// <summary>
        /// Correct answers as a fraction of all (0 when there are none).
        /// </summary>
        public float GetFraction(string key)
        {
            int total = GetTotal(key);
            // For example, 3 correct of 4 gives 0.75; a key with no answers gives 0 rather than
            // dividing by zero.
            return total > 0 ? (float)GetCorrect(key) / total : 0f;
        }

        public IEnumerable<string> Keys
        {
            // This is the dictionary's live key view, so it changes as Add is called.
            get { return counts.Keys; }
        }

        public static TrialCounts Load(ProgressOverview overview, string dataKey)
        {
            TrialCounts result = new TrialCounts();
            byte[] bytes = overview.GetData(dataKey);
            if (bytes == null)
            {
                // When nothing is stored under the data key, the result is empty counts.
                return result;
            }
            using (BinaryReader reader = new BinaryReader(new MemoryStream(bytes)))
            {
                // The layout must match Save: the entry count, then for each entry a
                // length-prefixed string key followed by the correct and total ints.
                int n = reader.ReadInt32();
                for (int i = 0; i < n; i++)
                {
                    string key = reader.ReadString();
                    // The array initializer reads its two ints left to right, so correct is read
                    // before total.
                    result.counts[key] = new int[] { reader.ReadInt32(), reader.ReadInt32() };
                }
            }
            return result;
        }

        public void Save(ProgressOverview overview, string dataKey)
        {
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(counts.Count);
                foreach (KeyValuePair<string, int[]> pair in counts)
                {
                    writer.Write(pair.Key);
                    writer.Write(pair.Value[0]);
                    writer.Write(pair.Value[1]);
                }
                writer.Flush();
                // Flush comes before ToArray so that every byte the writer still holds is
                // included.
                overview.SetData(dataKey, stream.ToArray());
            }
        }
    }
}
