using System.Collections.Generic;
using QuateVia.levelselector;
using UnityEngine;

namespace QuateVia.levels {
    /// <summary>
    /// A playable level: its place in a stream, its settings (a template with the level's own
    /// settings lines on top) and its raw content lines, which the adaptation turns into trials.
    /// </summary>
    public class GameLevel {
        public string StreamName;
        public string LevelName;
        private string visibleName;
        public string description;
        /// <summary>A support level is an extra level for players who need more practice.</summary>
        public bool IsSupportLevel;
        /// <summary>True for a copy started from the player's level queue.</summary>
        public bool IsFromLevelQueue;
        public LevelSettings settings;
        public List<string> contentRawData = new List<string>();
        /// <summary>The level's settings lines ("path = value"), applied over its template.</summary>
        public List<string> overrideSettingsRawData;

        /// <summary>A level made from the named template (see LevelTemplates).</summary>
        public GameLevel(string templateName) {
            settings = LevelSettings.GetTemplate(templateName);
        }

        public GameLevel(string streamName, string levelName, string templateName) : this(templateName) {
            StreamName = streamName;
            LevelName = levelName;
        }

        /// <summary>
        /// "Stream:Level", the name that identifies the level in progress and queues. Setting it
        /// splits the name at the first ':' (a name without one has no stream).
        /// </summary>
        public string FullName {
            get { return StreamName + ":" + LevelName; }
            set {
                int colon = value.IndexOf(':');
                StreamName = colon >= 0 ? value.Substring(0, colon) : string.Empty;
                LevelName = colon >= 0 ? value.Substring(colon + 1) : value;
            }
        }

        /// <summary>The name shown to the player; the level's name unless set.</summary>
        public string VisibleName {
            get { return string.IsNullOrEmpty(visibleName) ? LevelName : visibleName; }
            set { visibleName = value; }
        }

        public ModuleSettings moduleSettings {
            get { return settings.moduleSettings; }
        }

        public AnalysisSettings analysisSettings {
            get { return settings.analysisSettings; }
        }

        public void AddContentRawData(string line) {
            contentRawData.Add(line);
        }

        /// <summary>A copy that can be changed without touching the shared level.</summary>
        public GameLevel DeepCopy() {
            GameLevel copy = (GameLevel)MemberwiseClone();
            copy.settings = settings.DeepCopy();
            copy.contentRawData = new List<string>(contentRawData);
            if (overrideSettingsRawData != null) {
                copy.overrideSettingsRawData = new List<string>(overrideSettingsRawData);
            }
            return copy;
        }

        /// <summary>
        /// The icon path of the level: its own icon, the module's override icon, or the module's
        /// default "LevelIcons/&lt;module&gt;".
        /// </summary>
        public string LevelIconPath {
            get {
                if (!string.IsNullOrEmpty(settings.levelIcon)) {
                    return settings.levelIcon;
                }
                return LevelSettingsExtensions.GetOverrideLevelIcon(settings.moduleSettings.gameModule)
                    ?? "LevelIcons/" + settings.moduleSettings.gameModule;
            }
        }

        /// <summary>
        /// The level's icon from the collection; the demo sprite for a demo level without an icon
        /// of its own, the missing sprite when the collection has none.
        /// </summary>
        public Sprite GetLevelPicture(LevelIconCollection icons, Sprite missingIcon, Sprite demoIcon) {
            Sprite icon = icons != null ? icons.GetLevelIcon(LevelIconPath) : null;
            if (icon == null && settings.analysisSettings.levelIntention == LevelIntention.DEMO && demoIcon != null) {
                return demoIcon;
            }
            return icon != null ? icon : missingIcon;
        }

        /// <summary>
        /// The icon layers of the level (the first is the icon, later ones overlays); empty when
        /// the collection has no icon for it.
        /// </summary>
        public Sprite[] GetLevelPicture(LevelIconCollection icons) {
            List<Sprite> pictures = new List<Sprite>();
            Sprite icon = GetLevelPicture(icons, icons != null ? icons.missingLevelIcon : null, null);
            if (icon != null) {
                pictures.Add(icon);
            }
            return pictures.ToArray();
        }

        public override string ToString() {
            return FullName;
        }
    }
}
