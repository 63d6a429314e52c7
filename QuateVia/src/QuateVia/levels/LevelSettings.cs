using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using QuateVia.adaptation;
using QuateVia.game.Reward;
using QuateVia.ingame;
using UnityEngine;

namespace QuateVia.levels {
    /// <summary>
    /// How a level's results are analysed. Default leaves the analysis to the game.
    /// </summary>
    public enum AnalysisMethod {
        Default, ClickMap, AnswerMap, ManualEdit, SAT_NO_CORRECT_ITEMS
    }

    /// <summary>
    /// Holds the reward types under the name Reward.RewardType, so level code can write
    /// Reward.RewardType.X for the values of QuateVia.game.Reward.RewardType.
    /// </summary>
    public static class Reward {
        public static class RewardType {
            public const game.Reward.RewardType None = game.Reward.RewardType.None;
            public const game.Reward.RewardType Coins = game.Reward.RewardType.Coins;
            public const game.Reward.RewardType CollectCoins = game.Reward.RewardType.CollectCoins;
            public const game.Reward.RewardType StickerBook = game.Reward.RewardType.StickerBook;
            public const game.Reward.RewardType ConstantCoins = game.Reward.RewardType.ConstantCoins;
        }
    }

    /// <summary>
    /// Named parameters of a module or an adaptation, keyed by the parameter enum. A key is the
    /// enum's owner class and member, e.g. "BubbleGame.bubblingDuration", so two classes may use
    /// the same member name. Values from level files arrive as strings and are converted to the
    /// asked type when read.
    /// </summary>
    public class ParamSet {
        private Dictionary<string, object> values = new Dictionary<string, object>();

        public static string KeyOf(Enum key) {
            Type type = key.GetType();
            return (type.DeclaringType ?? type).Name + "." + key;
        }

        public void Set(Enum key, object value) {
            values[KeyOf(key)] = value;
        }

        /// <summary>Sets a value by its text key, as written in a level file.</summary>
        public void Set(string key, object value) {
            values[key.Trim()] = value;
        }

        public bool Contains(Enum key) {
            return values.ContainsKey(KeyOf(key));
        }

        public T Get<T>(Enum key, T defaultValue) {
            object value;
            if (!values.TryGetValue(KeyOf(key), out value) || value == null) {
                return defaultValue;
            }
            if (value is T) {
                return (T)value;
            }
            try {
                return (T)LevelSettings.ConvertValue(value.ToString(), typeof(T));
            } catch (Exception) {
                Debug.LogWarning("Parameter " + KeyOf(key) + " value '" + value + "' is not a " + typeof(T).Name);
                return defaultValue;
            }
        }

        public ParamSet Copy() {
            ParamSet copy = new ParamSet();
            copy.values = new Dictionary<string, object>(values);
            return copy;
        }
    }

    public class ModuleSettings {
        public IngameModule gameModule = IngameModule.Generic;
        /// <summary>The modules that a Generic level picks its game from.</summary>
        public IngameModule[] possibleGameModules = new IngameModule[0];
        /// <summary>-1 lets the module decide.</summary>
        public int maxItemsOnScreen = -1;
        /// <summary>Kind of progress feedback shown for the level; negative for none.</summary>
        public int progressType = -1;
        internal ParamSet moduleParams = new ParamSet();

        public void AddModuleParam(Enum key, object value) {
            moduleParams.Set(key, value);
        }

        public T GetModuleParam<T>(Enum key, T defaultValue) {
            return moduleParams.Get(key, defaultValue);
        }

        public bool HasModuleParam(Enum key) {
            return moduleParams.Contains(key);
        }
    }

    public class AdaptationSettings {
        public AdaptationType adaptation = AdaptationType.UNDEFINED;
        /// <summary>Trials in the level; 0 lets the adaptation decide, -1 means no limit.</summary>
        public int trialCount;
        /// <summary>Upper bound of trials; 0 for none.</summary>
        public int maximumTrialCount;
        public int minItems = 2;
        public int maxItems = 4;
        /// <summary>How many times the item count of a trial is multiplied on screen.</summary>
        public int itemCountMultiplier = 1;
        public int practiceTrialsInBeginning;
        public bool CountOnlyCorrectTrialsForLevelEnding;
        internal ParamSet adaptationParams = new ParamSet();

        public void AddAdaptationParam(Enum key, object value) {
            adaptationParams.Set(key, value);
        }

        public T GetAdaptationParam<T>(Enum key, T defaultValue) {
            return adaptationParams.Get(key, defaultValue);
        }
    }

    public class AnalysisSettings {
        public LevelIntention levelIntention = LevelIntention.LEVEL;
        public AnalysisMethod analysisMethod = AnalysisMethod.Default;
        public bool logItems = true;
    }

    public class PassSettings {
        public LevelPassType levelPassType = LevelPassType.AdaptationDetermines;
        /// <summary>The number that the pass type reads: a percentage, a count or a mistake limit.</summary>
        public int levelPassParameter;
        /// <summary>Seconds without input before the level pauses; 0 for never.</summary>
        public float levelPauseTimeout;
        /// <summary>Seconds between trials.</summary>
        public float trialPauseTimeout = 1f;
        /// <summary>Seconds the level may last; 0 for no limit.</summary>
        public float levelTimeOut;
        /// <summary>True ends the level at the time-out even in the middle of a trial.</summary>
        public bool strictLevelTimeOut;
        /// <summary>Seconds of content the adaptation aims at; 0 for none.</summary>
        public float desiredContentTime;
        /// <summary>Mistakes allowed per item; -1 for no limit.</summary>
        public int maxMistakesPerItem = -1;
        /// <summary>Tries after which the level may be skipped; 0 for never.</summary>
        public int skipLevelAfterTries;
        public bool unplayableAfterMaxStars;
    }

    /// <summary>
    /// The level's own reward: what a pass and a failure give.
    /// </summary>
    public class LevelRewardSettings {
        public RewardType rewardType = RewardType.GameDefault;
        /// <summary>Amount for the reward type, e.g. coins, as text.</summary>
        public string rewardParameter;
        public RewardType failedRewardType = RewardType.GameDefault;
        public string failedRewardParameter;
        public ScoreMeterType scoreMeterType = ScoreMeterType.GAME_DEFAULT;
        public ScoreMeterProgressType scoreMeterProgressType = ScoreMeterProgressType.GAME_DEFAULT;
    }

    public class TrialSettings {
        /// <summary>Times the player may replay the stimulus; -1 for no limit.</summary>
        public int allowedSoundReplays = -1;
        /// <summary>Seconds without an answer after which the stimulus replays; 0 for never.</summary>
        public float automatedReplayStimuliTime;
        public bool hourglassVisible;
        public string imageFolder = "graphics";
        public string soundFolder = "sound";
        /// <summary>Seconds a trial may last; 0 for no limit.</summary>
        public float trialTimeout;
        public float trialTimeoutDelay;
        public bool fadeTexts;
        public bool adaptiveTimeout;
    }

    public class ItemSettings {
        public bool allowChangeItemCase = true;
        /// <summary>A case forced on the items; NONE keeps the player's case.</summary>
        public ItemCase overrideItemCase = ItemCase.NONE;
    }

    /// <summary>
    /// Everything that makes a level play the way it does: the module, the adaptation, the pass
    /// rule, the reward and the trial, item and analysis options. Templates (LevelTemplates) fill
    /// it; a level's own settings lines override single fields on top.
    /// </summary>
    public class LevelSettings {
        private static readonly Dictionary<string, LevelSettings> templates = new Dictionary<string, LevelSettings>();

        public string templateName;
        public string levelIcon;
        public string background;
        /// <summary>Name of the visual theme of the level, or null for the module's own.</summary>
        public string theme;
        /// <summary>An inactive level is not offered by the level choosers.</summary>
        public bool inactive;
        public ModuleSettings moduleSettings = new ModuleSettings();
        public AdaptationSettings adaptationSettings = new AdaptationSettings();
        public AnalysisSettings analysisSettings = new AnalysisSettings();
        public PassSettings passSettings = new PassSettings();
        public LevelRewardSettings rewardSettings = new LevelRewardSettings();
        public TrialSettings trialSettings = new TrialSettings();
        public ItemSettings itemSettings = new ItemSettings();

        public LevelSettings(string templateName) {
            this.templateName = templateName;
        }

        /// <summary>Registers (or replaces) a template under its name.</summary>
        public static void AddTemplate(LevelSettings settings) {
            templates[settings.templateName] = settings;
        }

        /// <summary>
        /// A copy of the named template, built through LevelTemplates the first time it is asked.
        /// Throws ArgumentException for a name that no template has.
        /// </summary>
        public static LevelSettings GetTemplate(string templateName) {
            LevelSettings template;
            if (templateName == null || !templates.TryGetValue(templateName, out template)) {
                template = LevelTemplates.AddTemplate(templateName);
            }
            return template.DeepCopy();
        }

        /// <summary>
        /// Forgets the built templates, so the next levels are built for the current game id.
        /// </summary>
        public static void ClearTemplates() {
            templates.Clear();
        }

        public LevelSettings DeepCopy() {
            LevelSettings copy = (LevelSettings)MemberwiseClone();
            copy.moduleSettings = (ModuleSettings)Clone(moduleSettings);
            copy.moduleSettings.possibleGameModules = (IngameModule[])moduleSettings.possibleGameModules.Clone();
            copy.moduleSettings.moduleParams = moduleSettings.moduleParams.Copy();
            copy.adaptationSettings = (AdaptationSettings)Clone(adaptationSettings);
            copy.adaptationSettings.adaptationParams = adaptationSettings.adaptationParams.Copy();
            copy.analysisSettings = (AnalysisSettings)Clone(analysisSettings);
            copy.passSettings = (PassSettings)Clone(passSettings);
            copy.rewardSettings = (LevelRewardSettings)Clone(rewardSettings);
            copy.trialSettings = (TrialSettings)Clone(trialSettings);
            copy.itemSettings = (ItemSettings)Clone(itemSettings);
            return copy;
        }

        private static readonly MethodInfo memberwiseClone =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        private static object Clone(object o) {
            return memberwiseClone.Invoke(o, null);
        }

        /// <summary>
        /// Applies a level's settings lines on top of the template. Each line is "path = value":
        /// a field of the settings ("levelIcon", "passSettings.levelPassParameter",
        /// "moduleSettings.possibleGameModules = ClassicGame, FlowGame"), or a parameter
        /// ("moduleParam.BubbleGame.bubblingDuration", "adaptationParam.PseudoRandomAdaptation.itemOccurs").
        /// A line that names nothing known is reported and skipped.
        /// </summary>
        public void ApplyOverrideSettings(IList<string> lines) {
            if (lines == null) {
                return;
            }
            foreach (string line in lines) {
                int eq = line.IndexOf('=');
                if (eq <= 0) {
                    Debug.LogWarning("Level setting '" + line + "' has no value");
                    continue;
                }
                string path = line.Substring(0, eq).Trim();
                string value = line.Substring(eq + 1).Trim();
                try {
                    ApplySetting(path, value);
                } catch (Exception e) {
                    Debug.LogWarning("Level setting '" + line + "' was not applied: " + e.Message);
                }
            }
        }

        private void ApplySetting(string path, string value) {
            if (path.StartsWith("moduleParam.")) {
                moduleSettings.moduleParams.Set(path.Substring("moduleParam.".Length), value);
                return;
            }
            if (path.StartsWith("adaptationParam.")) {
                adaptationSettings.adaptationParams.Set(path.Substring("adaptationParam.".Length), value);
                return;
            }
            object target = this;
            string[] parts = path.Split('.');
            for (int i = 0; i < parts.Length; i++) {
                FieldInfo field = target.GetType().GetField(parts[i], BindingFlags.Instance | BindingFlags.Public);
                if (field == null) {
                    throw new ArgumentException("unknown setting " + parts[i]);
                }
                if (i == parts.Length - 1) {
                    field.SetValue(target, ConvertValue(value, field.FieldType));
                } else {
                    target = field.GetValue(target);
                }
            }
        }

        /// <summary>
        /// Converts a setting's text to a type: numbers in invariant culture, enums by name,
        /// arrays as comma-separated lists.
        /// </summary>
        public static object ConvertValue(string text, Type type) {
            if (type == typeof(string)) {
                return text;
            }
            if (type.IsArray) {
                string[] parts = text.Length == 0 ? new string[0] : text.Split(',');
                Array array = Array.CreateInstance(type.GetElementType(), parts.Length);
                for (int i = 0; i < parts.Length; i++) {
                    array.SetValue(ConvertValue(parts[i].Trim(), type.GetElementType()), i);
                }
                return array;
            }
            if (type.IsEnum) {
                return Enum.Parse(type, text.Trim(), true);
            }
            return Convert.ChangeType(text.Trim(), type, CultureInfo.InvariantCulture);
        }
    }
}
