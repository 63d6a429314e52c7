using System.Collections.Generic;
using Quatevia.levels;
using QuateVia.adaptation;
using QuateVia.game.Reward;
using QuateVia.levelchooser;
using QuateVia.player.stats;
using UnityEngine;

namespace QuateVia.game {

    /// <summary>
    /// Starting resources given to a newly created player: a coin count and the name of a treasure
    /// chest prefab.
    /// </summary>
    public struct NewPlayerReward {
        public int initialCoins;
        public string initialTreasureChestPrefab;

        public NewPlayerReward(int coins, string treasureChestPrefab) {
            this.initialCoins = coins;
            this.initialTreasureChestPrefab = treasureChestPrefab;
        }
    }

    public class CardSettings {

        internal CardSettings() {
            // Flag enums. The constructor starts from all categories and features enabled, then
            // clears bits.
            this.availableCardCategories = CardCategory.ALL;
            this.availableCardFeatures = CardFeature.ALL;

            // No random challenge cards.
            this.availableCardCategories &= ~CardCategory.randomChallenge;
        }

        public CardCategory availableCardCategories { get; internal set; }

        public CardFeature availableCardFeatures { get; internal set; }

        /// <summary>
        /// Stays null until BlacklistCardIDs is first called, so readers must handle null.
        /// Duplicate IDs are appended without any check.
        /// </summary>
        public List<int> BlacklistedCardIDs { get; private set; }

        protected internal void BlacklistCardIDs(params int[] cardIDs) {
            if (this.BlacklistedCardIDs == null) {
                this.BlacklistedCardIDs = new List<int>();
            }

            this.BlacklistedCardIDs.AddRange(cardIDs);
        }
    }

    public class ShopSettings {

        public enum ProgressType {
            PassedLevelsPercentage,
            Dynamic,
            PassedLevelCountPercentage,
            RandomAndFull
        }

        public enum ShopSystemType {
            NoShops,
            AppearingShopkeeper,
            MultipleShops
        }

        public enum ShopPriceType {
            Fixed,
            Adaptive
        }

        public ShopPriceType priceSystem = ShopPriceType.Fixed;

        public ShopSystemType shopSystem = ShopSystemType.MultipleShops;
        public ProgressType progressType;
        public bool showLockedItems;
        /// <summary>
        /// Target share of passed levels used for shop progress.
        /// </summary>
        public float passedLevelsTarget;

        public float dynamicLimit { get; internal set; }

        public float shopPriceMultiplier { get; internal set; }

        internal ShopSettings() {
            this.progressType = ProgressType.Dynamic;
            this.shopPriceMultiplier = 1f;
            // The defaults are Dynamic progress with a 0.5 dynamic limit and unscaled prices at
            // multiplier 1.
            this.dynamicLimit = 0.5f;
        }
    }

    public class OnlineSettings {
        public const string EKAPELI_PRIVACY_POLICY_URL = "http://www.research-site.example/reading/materials/privacy-notice";
        public const string RENVILOR_PRIVACY_POLICY_URL = "https://info.vendor.example/privacypolicy";

        /**
        * If true, players and localmode are available.
        * If false, local mode is not possible at all and user logins are required to play.
        */
        public bool AllowLocalMode {
            get {
                // forceLocalModeOnly overrides the stored value. Local mode is allowed whenever it
                // is forced, whatever was set.
                return this._allowLocalMode || this.forceLocalModeOnly;
            }
            internal set {
                this._allowLocalMode = value;
            }
        }

        /**
        * If true, logins are mandatory, local mode is never available
        * and data is not saved to the cloud and when turning fully offline.
        * (data is kept in loca storage, only pincode logic is changed to force registration.)
        * Used by AO-mode.
        */
        public bool forceLocalModeOnly { get; set; } = false;

        public bool allowIngameRegistration;

        /**
         * If true, data syncing from client to server is enabled.
         * Otherwise data is stored locally but not synced to the cloud.
         */
        public bool SyncAutomatically {
            get {
                // Forced local-only mode always disables syncing, whatever value was stored.
                return !this.forceLocalModeOnly && this._syncAutomatically;
            }
            internal set {
                this._syncAutomatically = value;
            }
        }

		public bool usePCAutoUpdater { get; internal set; } = false;

        public string updateInfoURL { get; internal set; }

        public string PrivacyPolicyURL { get; internal set; }

        /**
         * If true, calls to auth and data servers are enabled and will be performed.
         */
        public bool useServers {
            get {
                // Server use is computed on every read. It needs local-only mode off and an auth
                // server with a non-null name in LaunchConfig, and there is no setter.
                return !this.forceLocalModeOnly && LaunchConfig.Instance.AuthServerSettings != null && LaunchConfig.Instance.AuthServerSettings.ServerName != null;
            }
        }

        private bool _allowLocalMode = true;
        private bool _syncAutomatically = true;
    }

    public class AdventureMapSettings {

        private Dictionary<string, string> _prefabOverride = null;

        public Dictionary<string, string> PrefabOverride {
            get {
                // Null by default, so callers must check before looking up overrides.
                return this._prefabOverride;
            }
            internal set {
                this._prefabOverride = value;
            }
        }

        public bool collectPoints = false;

        public bool collectProgress = false;
        
        /// <summary>
        /// Starts as an empty set, not null.
        /// </summary>
        public HashSet<string> allowedRandomSpawns = new HashSet<string>();


        private bool _enableQuests = true;

        public bool EnableQuests {
            get {
                return this._enableQuests;
            }
            internal set {
                this._enableQuests = value;
            }
        }
        
        /// <summary>
        /// Restrict player free roaming, i.e. to levels at least one quest has been played?
        /// </summary>
        public bool RestrictPlayerFreeRoaming { get; internal set; } = false;

        /// <summary>
        /// How many levels need to be played before quests start appearing.
        /// </summary>
        public int RequireLevelsPlayedBeforeQuests { get; internal set; } = 0;

        /// <summary>
        /// How often quests spawn (level count).
        /// Use with SpawnMethodCircular2 to configure the use of quest (quests spawn less if quests are not done).
        /// </summary>
        public int QuestSpawnInterval {
            get {
                return this._questSpawnInterval;
            }
            internal set {
                this._questSpawnInterval = value;
            }
        }

        /// <summary>
        /// The default is a quest spawn interval of 2 levels.
        /// </summary>
        private int _questSpawnInterval = 2;

        public bool HyphenateConversationTexts {
            get {
                return this._hyphenate;
            }
            internal set {
                this._hyphenate = value;
            }
        }

        public float CollectibleGemsMultiplier {
            get {
                return this._collectibleGemsMultiplier;
            }
            internal set {
                this._collectibleGemsMultiplier = value;
            }
        }

        public QuestChooser questChooser = new QuestChooser();

        private bool _hyphenate = true;
        /// <summary>
        /// The default 0.25 scales collectible gems to a quarter.
        /// </summary>
        private float _collectibleGemsMultiplier = 0.25f;


    }

    public class LoggingSettings {

        /// <summary>
        /// Send log for each level separately into dataaccess? (in addition to the whole session)
        /// (only effective with LoggingModuleTimeBelt?)
        /// </summary>
        public bool sendLogsAfterEachLevel { get; internal set; } = false;

        /// <summary>
        /// Send any type of xAPI statements into dataaccess?
        /// </summary>
        public bool sendLogs { get; internal set; } = false;

        /// <summary>
        /// Save entire mouse and click paths to game logs?
        /// </summary>
        public bool fullLogs = false;

        /// <summary>
        /// Downsample mouse and click paths in game logs?
        /// </summary>

        public bool miniLogs = true;
    }

    public class TextSettings {
        /// <summary>
        /// The default Both applies unless it is changed.
        /// </summary>
        public adaptation.ItemCase letterCase = ItemCase.Both;

        /// <summary>
        /// If true, player's preferred letter case will be ignored
        /// and the case from LetterCase setting will be used instead.
        /// </summary>
        public bool showPlayerLetterCaseSetting { get; internal set; }

        /// <summary>
        /// Show syllable on the tailset?
        /// </summary>
        public bool showSyllableSetting { get; internal set; }
            
        /// <summary>
        /// Sets the default font for UI elements, it will only override the default value ("Arial SDF")
        /// if the What Exists Where instance has loaded and the font in question is loaded)
        /// </summary>
        public string defaultFont { get; internal set; }

        /// <summary>
        /// If true, font texture pages are loaded as sprites.
        /// </summary>
        public bool allowTextSprites { get; internal set; }
    }


    public class UISettings {
	    
	    private bool showFeedbackScreen = true;

        public bool askForParentalGate = false;

        private bool _showNaggingScreen = false;

        private bool _showIdInPlayerSelectorIfSameNames;
        public bool ShowFeedbackScreen {
            get { return showFeedbackScreen; }
            internal set { showFeedbackScreen = value; }
        }

        /// <summary>
        /// Show nagging screens about hitting payment model limits and instead player is allowed to continue?
        /// </summary>
        public bool showNaggingScreen {
		    get { return _showNaggingScreen; }
		    internal set { _showNaggingScreen = value; }
	    }

	    public bool creditsButtonEnabled = true;

	    private bool _allowCreditsWithoutPlayer = true;

	    /// <summary>
        /// Allow opening the credits menu without player selected?
        /// </summary>
        public bool allowCreditsWithoutPlayer {
            get { return this._allowCreditsWithoutPlayer; }
            internal set { this._allowCreditsWithoutPlayer = value; }
        }

	    private ScoreMeterType scoreMeterType = ScoreMeterType.RADIAL;

	    public ScoreMeterType ScoreMeterType {
		    get { return scoreMeterType; }
		    internal set { scoreMeterType = value; }
	    }


	    private ScoreMeterProgressType scoreMeterProgressType = ScoreMeterProgressType.ONLY_CORRECT;

	    public ScoreMeterProgressType ScoreMeterProgressType {
		    get { return scoreMeterProgressType; }
		    internal set { scoreMeterProgressType = value; }
	    }

	    /// <summary>
        /// Show menu option to edit player info (when clicking player avatar in player selector)
        /// </summary>
        public bool showPlayerInfoMenu { get; internal set; } = false;

        /// <summary>
        /// Show avatar image in player selector. If disabled, the avatar gets replaced with default avatar.
        /// (This is useful in case avatars are not wanted for some reason.)
        /// </summary>
        private bool _showAvatarInPlayerSelector = true;
        public bool showAvatarInPlayerSelector {
            get { return this._showAvatarInPlayerSelector; }
            internal set { this._showAvatarInPlayerSelector = value; }
        }

        /// <summary>
        /// Show player IDs in player selector if multiple players exist with the same name
        /// </summary>
        public bool showIdInPlayerSelectorIfSameNames {
            get { return this._showIdInPlayerSelectorIfSameNames; }
            internal set { this._showIdInPlayerSelectorIfSameNames = value; }
        }

        private bool _showStickerBook = true;

        public bool showStickerBook {
            get { return this._showStickerBook; }
            internal set { this._showStickerBook = value; }
        }

        public bool showHeadPhoneReminder { get; internal set; }

        public InstructorType instructorType { get; internal set; }

        public bool showPetSilhouettes { get; internal set; }

        /// <summary>
        /// Minimum button size in centimetres, so the physical size stays the same across screen
        /// densities.
        /// </summary>
        public float minButtonSizeCM = 1.35f;

        /// <summary>
        /// The two strings replace the opening and closing braces in item text. The pair must stay
        /// a matching open and close tag so the color markup wraps the enclosed text.
        /// </summary>
        public string itemTextBraceReplacement1 = "<color=#850000>";
        public string itemTextBraceReplacement2 = "</color>";

        /// <summary>
        /// Hide dropdown in player selector allowing to browse players from all groups?
        /// </summary>
        public bool hidePlayerGroupDropdownInPlayerSelector { get; internal set; }

        public bool userEditableLevelQueue { get; internal set; }
    }

	public class SoundSettings {

	    /// <summary>
	    /// These properties hold no state. Reads and writes go straight to LocalSettingsManager, so
	    /// a set takes effect for every reader of those defaults.
	    /// </summary>
	    public float DefaultMasterVolume {
		    get {
			    return files.LocalSettingsManager.DefaultMasterVolume;
		    }
		    internal set {
			    files.LocalSettingsManager.DefaultMasterVolume = value;
		    }
	    }

	    public float DefaultEffectsVolume {
		    get {
			    return files.LocalSettingsManager.DefaultEffectsVolume;
		    }
		    internal set {
			    files.LocalSettingsManager.DefaultEffectsVolume = value;
		    }
	    }

	    public float DefaultMusicVolume {
		    get {
			    return files.LocalSettingsManager.DefaultMusicVolume;
		    }
		    internal set {
			    files.LocalSettingsManager.DefaultMusicVolume = value;
		    }
	    }
    }

	public class GeneralSettings {
        /// <summary>
        /// Starts at -1, which is distinct from any real non-negative seconds value.
        /// </summary>
        private long sessionLevelTimeSeconds = -1;
	    float _defaultWaitAfterWrong = 1f;
	    private bool _isEkapeli = false;

	    internal GeneralSettings() {
		    PlayerDataProcessor = new PlayerDataProcessor();
            // No stats provider is set by default, so users must handle null.
            this.PlayerStatsProvider = null;
		}

		public float maxSessionTime;

		public long SessionLevelTimeSeconds {
            get { return this.sessionLevelTimeSeconds; }
            internal set { this.sessionLevelTimeSeconds = value; }
        }
		
		/// <summary>
		/// List of supported reading levels
		/// </summary>
		public ReadingLevelSetting[] ReadingLevelSettingsAvailable = null;
		
		public string defaultSoundFolder { get; internal set; }
		
		public string[] letterScreenLetters { get; internal set; }
		
		public int expirationDays { get; internal set; }
		
		public float defaultWaitAfterWrong {
			get {
				return _defaultWaitAfterWrong;
			}
			internal set {
				_defaultWaitAfterWrong = value;
			}
		}
		
		public float limitExtraActivitySecondsPerLevel = 0f;
		
		public bool strictLimitExtraActivities = false;
		
		public bool isGame = true;
		
		/// <summary>
		/// Pause timeout in minutes. It is separate from autoPauseSeconds, which is in seconds.
		/// </summary>
		public float gamePauseTimeoutMins = 30f;
		
		/// <summary>
		/// If positive, force user log-in and log back in if inactive for X seconds.
		/// </summary>
		public float autoPauseSeconds = 60f;

	    public PlayerDataProcessor PlayerDataProcessor { get; internal set; }

        public IPlayerStatsProvider PlayerStatsProvider { get; internal set; }

	    public bool isEkapeli {
		    get { return _isEkapeli; }
		    internal set { _isEkapeli = value; }
	    }
	    /// <summary>
	    /// Derived as the negation of isEkapeli, so exactly one of the two is true.
	    /// </summary>
	    public bool isQuateVia => !_isEkapeli;
    }
}
