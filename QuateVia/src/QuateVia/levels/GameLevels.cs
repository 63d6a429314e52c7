using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace QuateVia.levels {
    /// <summary>
    /// All levels of the game, read from a levels file in the resources (LevelsResourcePath).
    /// The file is plain text:
    /// <code>
    /// # comment
    /// [Stream name]
    /// == Level name : TemplateName
    /// >> path = value      (a settings line, see LevelSettings.ApplyOverrideSettings;
    ///                       name, description and support set the level's own fields)
    /// any other line       (a content line, given to the adaptation as is)
    /// </code>
    /// </summary>
    public class GameLevels {
        public const string DEFAULT_LEVELS_PATH = "levels/levels.txt";

        private static string levelsResourcePath = DEFAULT_LEVELS_PATH;

        public static GameLevels Instance { get; private set; }

        /// <summary>The levels file read by CreateInstance, e.g. "levels/levels.txt".</summary>
        public static string LevelsResourcePath {
            get { return levelsResourcePath; }
            set { levelsResourcePath = value; }
        }

        private readonly List<GameLevelStream> streams = new List<GameLevelStream>();
        private readonly Dictionary<string, GameLevel> levels = new Dictionary<string, GameLevel>();

        /// <summary>
        /// Reads the levels of LevelsResourcePath into a new Instance. Templates are rebuilt, so
        /// the levels follow the current game id. A missing file leaves an empty instance.
        /// </summary>
        public static void CreateInstance() {
            LevelSettings.ClearTemplates();
            GameLevels instance = new GameLevels();
            string path = levelsResourcePath;
            string resource = Path.ChangeExtension(path, null).Replace('\\', '/');
            TextAsset asset = Resources.Load<TextAsset>(resource);
            if (asset == null || string.IsNullOrEmpty(asset.text)) {
                Debug.LogError("Levels file " + path + " not found");
            } else {
                instance.Parse(asset.text);
            }
            Instance = instance;
        }

        /// <summary>Reads levels from the text of a levels file into this instance.</summary>
        public void Parse(string text) {
            GameLevelStream stream = null;
            GameLevel level = null;
            string[] lines = text.Split('\n');
            for (int i = 0; i < lines.Length; i++) {
                string line = lines[i].Trim();
                if (line.Length == 0 || line.StartsWith("#")) {
                    continue;
                }
                try {
                    if (line.StartsWith("[") && line.EndsWith("]")) {
                        stream = GetOrAddStream(line.Substring(1, line.Length - 2).Trim());
                        level = null;
                    } else if (line.StartsWith("==")) {
                        if (stream == null) {
                            throw new FormatException("level outside a stream");
                        }
                        string header = line.Substring(2);
                        int colon = header.LastIndexOf(':');
                        if (colon < 0) {
                            throw new FormatException("level without a template");
                        }
                        level = new GameLevel(stream.streamName, header.Substring(0, colon).Trim(), header.Substring(colon + 1).Trim());
                        AddLevel(stream, level);
                    } else if (level == null) {
                        throw new FormatException("line outside a level");
                    } else if (line.StartsWith(">>")) {
                        ApplyLevelSetting(level, line.Substring(2).Trim());
                    } else {
                        level.AddContentRawData(line);
                    }
                } catch (Exception e) {
                    Debug.LogError("Levels file line " + (i + 1) + " '" + line + "': " + e.Message);
                }
            }
        }

        private static void ApplyLevelSetting(GameLevel level, string setting) {
            int eq = setting.IndexOf('=');
            string key = eq > 0 ? setting.Substring(0, eq).Trim() : setting;
            string value = eq > 0 ? setting.Substring(eq + 1).Trim() : string.Empty;
            switch (key) {
                case "name":
                    level.VisibleName = value;
                    break;
                case "description":
                    level.description = value;
                    break;
                case "support":
                    level.IsSupportLevel = value.Length == 0 || bool.Parse(value);
                    break;
                default:
                    if (level.overrideSettingsRawData == null) {
                        level.overrideSettingsRawData = new List<string>();
                    }
                    level.overrideSettingsRawData.Add(setting);
                    level.settings.ApplyOverrideSettings(new[] { setting });
                    break;
            }
        }

        private GameLevelStream GetOrAddStream(string name) {
            GameLevelStream stream = GetStream(name);
            if (stream == null) {
                stream = new GameLevelStream(name);
                streams.Add(stream);
            }
            return stream;
        }

        /// <summary>Adds a level to the end of a stream; a level of the same full name is replaced.</summary>
        public void AddLevel(GameLevelStream stream, GameLevel level) {
            GameLevel old;
            if (levels.TryGetValue(level.FullName, out old)) {
                stream.streamLevels.Remove(old);
            }
            stream.streamLevels.Add(level);
            levels[level.FullName] = level;
        }

        /// <summary>
        /// The level of the full name ("Stream:Level"), or null. The level is shared: callers
        /// that change it take a DeepCopy first. A miss is logged as a warning when asked.
        /// </summary>
        public GameLevel GetLevel(string fullName, bool warnIfMissing = false) {
            GameLevel level;
            if (fullName != null && levels.TryGetValue(fullName, out level)) {
                return level;
            }
            if (warnIfMissing) {
                Debug.LogWarning("Level " + fullName + " not found in " + levelsResourcePath);
            }
            return null;
        }

        /// <summary>The stream of the name, or null.</summary>
        public GameLevelStream GetStream(string streamName) {
            return streams.Find(s => s.streamName == streamName);
        }

        /// <summary>The streams themselves, in file order (not copies).</summary>
        public List<GameLevelStream> GetStreamsReference() {
            return streams;
        }

        /// <summary>
        /// A stream with its own level list; with deepCopy the levels are copies too.
        /// </summary>
        public GameLevelStream CopyStream(GameLevelStream stream, bool deepCopy) {
            GameLevelStream copy = new GameLevelStream(stream.streamName);
            foreach (GameLevel level in stream.streamLevels) {
                copy.streamLevels.Add(deepCopy ? level.DeepCopy() : level);
            }
            return copy;
        }

        /// <summary>Every level, stream by stream.</summary>
        public IEnumerable<GameLevel> AllLevels {
            get {
                foreach (GameLevelStream stream in streams) {
                    foreach (GameLevel level in stream.streamLevels) {
                        yield return level;
                    }
                }
            }
        }
    }
}
