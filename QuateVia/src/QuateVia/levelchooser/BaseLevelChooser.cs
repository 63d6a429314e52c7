using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.player;
using QuateVia.Protobuf.Player;

namespace QuateVia.levelchooser {
    /// <summary>
    /// Shared work of the level choosers: reading streams of GameLevels, telling which levels
    /// the current player has passed (from the progress's played levels) and handing out copies
    /// of the chosen levels with their Generic modules chosen.
    /// </summary>
    public abstract class BaseLevelChooser : LevelChooser {
        protected System.Random random = new System.Random();

        /// <summary>The levels to play next, best first; the base class copies and filters them.</summary>
        protected abstract List<GameLevel> ChooseLevels(int preferredCount);

        public List<GameLevel> FindNextPlayLevels(int preferredCount, IGenericModuleChooser genericModuleChooser, string[] restrictToLevels) {
            if (GameLevels.Instance == null) {
                return null;
            }
            List<GameLevel> chosen;
            playedSnapshot = null;
            keepSnapshot = true;
            try {
                if (CanSkipLevelsAfterTries()) {
                    SkipLevelsAfterTries();
                }
                chosen = ChooseLevels(System.Math.Max(1, preferredCount)) ?? new List<GameLevel>();
            } finally {
                keepSnapshot = false;
                playedSnapshot = null;
            }
            if (restrictToLevels != null) {
                HashSet<string> allowed = new HashSet<string>(restrictToLevels);
                chosen = chosen.FindAll(l => allowed.Contains(l.FullName));
            }
            List<GameLevel> copies = new List<GameLevel>();
            foreach (GameLevel level in chosen) {
                if (copies.Count < System.Math.Max(1, preferredCount) && !copies.Exists(c => c.FullName == level.FullName)) {
                    copies.Add(level.DeepCopy());
                }
            }
            if (genericModuleChooser != null) {
                foreach (GameLevel level in copies) {
                    genericModuleChooser.ChooseGenericModule(level, random);
                }
            }
            return copies;
        }

        public virtual void OnLevelSetChanged() {
        }

        public virtual bool CanRead(ContentType content) {
            return true;
        }

        public virtual bool CanSkipLevelsAfterTries() {
            return false;
        }

        public virtual bool NeedToAlwaysHaveLevels() {
            return false;
        }

        protected static PlayerProgress Progress {
            get { return PlayerHandler.CurrentPlayer != null ? PlayerHandler.CurrentPlayer.progress : null; }
        }

        private static Dictionary<string, ProtoPlayedLevel> playedSnapshot;
        private static PlayerProgress snapshotProgress;
        private static bool keepSnapshot;

        /// <summary>
        /// The player's counters of the level, from the progress's played levels (read once for
        /// the whole of a FindNextPlayLevels call, else on each query).
        /// </summary>
        private static ProtoPlayedLevel Played(GameLevel level) {
            PlayerProgress progress = Progress;
            if (progress == null) {
                return null;
            }
            Dictionary<string, ProtoPlayedLevel> levels = playedSnapshot;
            if (levels == null || snapshotProgress != progress) {
                ProtoPlayedLevels data = progress.playedLevels.ToProto();
                levels = data != null && data.levels != null ? data.levels : new Dictionary<string, ProtoPlayedLevel>();
                if (keepSnapshot) {
                    playedSnapshot = levels;
                    snapshotProgress = progress;
                }
            }
            ProtoPlayedLevel played;
            return levels.TryGetValue(level.FullName, out played) ? played : null;
        }

        protected static int TimesPassed(GameLevel level) {
            ProtoPlayedLevel played = Played(level);
            return played != null ? played.timesPassedOrSkipped : 0;
        }

        protected static int TimesTried(GameLevel level) {
            ProtoPlayedLevel played = Played(level);
            return played != null ? played.timesTried : 0;
        }

        protected static bool IsPassed(GameLevel level) {
            return TimesPassed(level) > 0;
        }

        /// <summary>
        /// Marks as skipped each level that the player has tried its skipLevelAfterTries times
        /// without passing it, so the choosers move past it.
        /// </summary>
        private static void SkipLevelsAfterTries() {
            foreach (GameLevel level in GameLevels.Instance.AllLevels) {
                int tries = level.settings.passSettings.skipLevelAfterTries;
                if (tries > 0 && !IsPassed(level) && TimesTried(level) >= tries) {
                    Progress.playedLevels.AddTimes(level.FullName, 0, 1);
                }
            }
        }

        /// <summary>Levels passed by the player in all, the sum over levels.</summary>
        protected static int TotalPassed {
            get { return Progress != null ? Progress.playedLevels.GetTimesPassed() : 0; }
        }

        /// <summary>The active levels of the stream (none when it does not exist).</summary>
        protected static List<GameLevel> StreamLevels(string streamName) {
            GameLevelStream stream = streamName != null && GameLevels.Instance != null ? GameLevels.Instance.GetStream(streamName) : null;
            return stream == null ? new List<GameLevel>() : stream.streamLevels.FindAll(l => !l.settings.inactive);
        }

        /// <summary>The stream's levels that the player has not passed, in order.</summary>
        protected static List<GameLevel> Unpassed(string streamName) {
            return StreamLevels(streamName).FindAll(l => !IsPassed(l));
        }

        /// <summary>Whether the stream has levels and the player has passed all of them.</summary>
        protected static bool IsCompleted(string streamName) {
            List<GameLevel> levels = StreamLevels(streamName);
            return levels.Count > 0 && levels.TrueForAll(IsPassed);
        }

        /// <summary>Up to count levels of the list in random order.</summary>
        protected List<GameLevel> RandomLevels(List<GameLevel> levels, int count) {
            List<GameLevel> pool = new List<GameLevel>(levels);
            List<GameLevel> picked = new List<GameLevel>();
            while (pool.Count > 0 && picked.Count < count) {
                int i = random.Next(pool.Count);
                picked.Add(pool[i]);
                pool.RemoveAt(i);
            }
            return picked;
        }

        /// <summary>
        /// The next levels of a stream: the unpassed ones in order; when all are passed, the
        /// least passed ones (random when loop is false).
        /// </summary>
        protected List<GameLevel> NextOfStream(string streamName, int count, bool loop) {
            List<GameLevel> unpassed = Unpassed(streamName);
            if (unpassed.Count > 0) {
                return unpassed.GetRange(0, System.Math.Min(count, unpassed.Count));
            }
            List<GameLevel> all = StreamLevels(streamName);
            if (!loop) {
                return RandomLevels(all, count);
            }
            all.Sort((a, b) => TimesPassed(a).CompareTo(TimesPassed(b)));
            return all.GetRange(0, System.Math.Min(count, all.Count));
        }
    }
}
