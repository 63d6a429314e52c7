using System;
using System.Collections.Generic;
using QuateVia.Protobuf.Player;

namespace QuateVia.player
{
    /// <summary>
    /// How many times the player has tried and passed (or skipped) each level, with the results
    /// of the tries. Part of PlayerProgress and saved with it as ProtoPlayedLevels.
    /// </summary>
    public class PlayedLevels
    {
        private readonly PlayerProgress owner;
        private readonly Dictionary<string, ProtoPlayedLevel> levels = new Dictionary<string, ProtoPlayedLevel>();

        internal PlayedLevels(PlayerProgress owner, ProtoPlayedLevels data)
        {
            this.owner = owner;
            if (data != null && data.levels != null)
            {
                foreach (KeyValuePair<string, ProtoPlayedLevel> pair in data.levels)
                {
                    if (pair.Value.levelResults == null)
                    {
                        pair.Value.levelResults = new List<ProtoPlayedLevelResult>();
                    }
                    levels[pair.Key] = pair.Value;
                }
            }
        }

        /// <summary>
        /// Adds tries and passes to the level's counters (the counters stop at short.MaxValue).
        /// </summary>
        public void AddTimes(string levelName, int timesTried, int timesPassedOrSkipped)
        {
            ProtoPlayedLevel level = GetOrCreate(levelName);
            level.timesTried = ClampToShort(level.timesTried + timesTried);
            level.timesPassedOrSkipped = ClampToShort(level.timesPassedOrSkipped + timesPassedOrSkipped);
            owner.OnChanged(DataChangeImportance.Normal);
        }

        /// <summary>
        /// Passes summed over all levels.
        /// </summary>
        public int GetTimesPassed()
        {
            int total = 0;
            foreach (ProtoPlayedLevel level in levels.Values)
            {
                total += level.timesPassedOrSkipped;
            }
            return total;
        }

        /// <summary>
        /// Tries summed over all levels.
        /// </summary>
        public int GetTimesTriedAllLevels()
        {
            int total = 0;
            foreach (ProtoPlayedLevel level in levels.Values)
            {
                total += level.timesTried;
            }
            return total;
        }

        internal ProtoPlayedLevels ToProto()
        {
            if (levels.Count == 0)
            {
                return null;
            }
            ProtoPlayedLevels data = new ProtoPlayedLevels();
            data.levels = new Dictionary<string, ProtoPlayedLevel>(levels);
            return data;
        }

        private ProtoPlayedLevel GetOrCreate(string levelName)
        {
            ProtoPlayedLevel level;
            if (!levels.TryGetValue(levelName, out level))
            {
                level = new ProtoPlayedLevel();
                level.levelName = levelName;
                levels[levelName] = level;
            }
            return level;
        }

        private static short ClampToShort(int value)
        {
            return (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, value));
        }
    }
}
