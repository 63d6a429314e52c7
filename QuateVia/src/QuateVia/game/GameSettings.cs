/*
 * Builds the process-wide game configuration for one edition chosen by a GameID. LoadSettings
 * first creates the launch configuration, switches the language and creates data storage from it.
 * It then replaces every static settings object with a freshly constructed default, and a large
 * switch overrides fields per edition, with several cases sharing one body and refining it through
 * nested gameID checks. Most cases also install a player-stats provider and register listeners on
 * the player data processor. A block after the switch derives a few values from each edition's
 * final settings, and other code reads the static properties, so LoadSettings must run before any
 * of them is used.
 */
using Quatevia.levels;
using QuateVia.adaptation;
using QuateVia.adaptation.dimension;
using QuateVia.avatar;
using QuateVia.files;
using QuateVia.game.Reward;
using QuateVia.levelchooser;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.player.alerts;
using QuateVia.player.stats;
using UnityEngine;

namespace QuateVia.game
{
  /// <summary>
  /// Holds only static state: every settings object sits in a static auto-property with a private
  /// setter, so only LoadSettings swaps the objects, while the objects themselves stay mutable, as
  /// the field assignments in LoadSettings show.
  /// </summary>
  public class GameSettings
  {
    /// <summary>
    /// Level selector type and level chooser for the edition. LoadSettings first assigns a
    /// parameterless default and most cases then replace the whole object, so a reference read
    /// before a later LoadSettings call keeps pointing at the discarded instance.
    /// </summary>
    public static Quatevia.levels.LevelSelectionSettings levelSelection
    {
      get;
      private set;
    }

    /// <summary>
    /// Adaptation triggers and limits live here; only the Grimaki case adds to this object and
    /// calls Activate, every other edition keeps it as freshly constructed.
    /// </summary>
    public static DimensionSettings dimensionSettings
    {
      get;
      private set;
    }

    /// <summary>
    /// Starts each load as default(ResearchSettings), which is null if the type is a class and a
    /// zeroed value if it is a struct. Only the cases that assign a new ResearchSettings give it
    /// content, so readers must cope with the default for editions such as the Ekapeli family,
    /// TaitoLibrary, Milazo and the test editions.
    /// </summary>
    public static ResearchSettings researchSettings
    {
      get;
      private set;
    }

    /// <summary>
    /// Like researchSettings it starts as default(NewPlayerReward); only the Grimaki case gives it
    /// a value, built from an amount of 50 and a prefab name.
    /// </summary>
    public static NewPlayerReward newPlayerReward
    {
      get;
      private set;
    }

    public static Quatevia.levels.PlayerCreationSettings playerCreation
    {
      get;
      private set;
    }

    public static CardSettings cardSettings
    {
      get;
      private set;
    }

    public static ShopSettings shopSettings
    {
      get;
      private set;
    }

    public static RewardSettings rewardSettings
    {
      get;
      private set;
    }

    public static OnlineSettings onlineSettings
    {
      get;
      private set;
    }

    public static TextSettings textSettings
    {
      get;
      private set;
    }

    public static LoggingSettings logging
    {
      get;
      private set;
    }

    public static UISettings uiSettings
    {
      get;
      private set;
    }

    public static SoundSettings soundSettings
    {
      get;
      private set;
    }

    public static AdventureMapSettings adventureMapSettings
    {
      get;
      private set;
    }

    public static GeneralSettings generalSettings
    {
      get;
      private set;
    }

    /// <summary>
    /// These four read through generalSettings, which is null until LoadSettings has run, so
    /// reading them earlier throws a NullReferenceException. isGame is cleared only by the Quatevia
    /// and Test cases, and isEkapeli is set only by the seven-edition Ekapeli case.
    /// </summary>
    public static bool isGame
    {
      get { return generalSettings.isGame; }
    }

    public static bool isEkapeli
    {
      get { return generalSettings.isEkapeli; }
    }

    public static bool isQuateVia
    {
      get { return generalSettings.isQuateVia; }
    }

    public static string defaultSoundFolder
    {
      get { return generalSettings.defaultSoundFolder; }
    }

    /// <summary>
    /// Stored on generalSettings rather than in a field of its own, so the new GeneralSettings
    /// created by each LoadSettings call drops any provider set before. Cases that assign it do so
    /// before calling AddListener with it, which hands the processor that same instance.
    /// </summary>
    public static IPlayerStatsProvider PlayerStatsProvider
    {
      get { return generalSettings.PlayerStatsProvider; }

      // The internal setter limits writes to this assembly; inside LoadSettings every assignment
      // comes after generalSettings is created, since it writes through that object.
      internal set { generalSettings.PlayerStatsProvider = value; }
    }

    /// <summary>
    /// Also kept on generalSettings. LoadSettings calls AddListener on it right after creating a
    /// new GeneralSettings and nothing in between assigns a processor, so those calls depend on the
    /// GeneralSettings constructor already providing one.
    /// </summary>
    public static PlayerDataProcessor PlayerDataProcessor
    {
      get { return generalSettings.PlayerDataProcessor; }
      internal set { generalSettings.PlayerDataProcessor = value; }
    }



    private static DefaultDelegate ann;

    /// <summary>
    /// Rebuilds all settings for gameID, which defaults to GameID.Ekapeli. The phases must stay in
    /// this order: launch setup, defaults, per-edition overrides in the switch, then cross-edition
    /// adjustments that read the overridden values. Calling it again replaces every settings object
    /// and the stats provider, and registers listeners on the processor of the new GeneralSettings.
    /// </summary>
    public static void LoadSettings(GameID gameID = GameID.Ekapeli)
    {
      // LaunchConfig.Instance must exist first because the next two calls read it: the language
      // comes from its Locale and DataStorage is created from it.
      LaunchConfig.Instance = new LaunchConfig(gameID);
      Language.SwitchLanguage(LaunchConfig.Instance.Locale);
      DataStorage.CreateInstance(LaunchConfig.Instance);

      //*************Default settings**************
      levelSelection = new Quatevia.levels.LevelSelectionSettings();
      // Defaults for every settings object are created before the switch so each case only states
      // its differences; any field a case leaves alone keeps its constructor value.
      dimensionSettings = new DimensionSettings();
      researchSettings = default(ResearchSettings);
      newPlayerReward = default(NewPlayerReward);
      playerCreation = new Quatevia.levels.PlayerCreationSettings();
      cardSettings = new CardSettings();
      shopSettings = new ShopSettings();
      rewardSettings = new RewardSettings();
      onlineSettings = new OnlineSettings();
      textSettings = new TextSettings();
      logging = new LoggingSettings();
      uiSettings = new UISettings();
      soundSettings = new SoundSettings();
      adventureMapSettings = new AdventureMapSettings();
      // Must be assigned before the switch because the PlayerStatsProvider and PlayerDataProcessor
      // properties used in most cases read and write through it.
      generalSettings = new GeneralSettings();
      //*************Default settings**************

      switch (gameID)
      {
        // Shared body for seven editions. Common values come first, then an if/else chain picks
        // letter case, level selection and alphabet per edition, and later ifs override again; a
        // field's final value is the last assignment on that edition's path. For EkapeliAlku,
        // levelSelection is set to MAP in the final else branch and then replaced by ADVENTURE_MAP
        // at the check further down.
        case GameID.Ekapeli://Ekapeli
        case GameID.EkapeliMaahanmuuttajat://Ekapeli maahanmuuttajat
        case GameID.SpelSwedish://Spel swedish
        case GameID.Ekapeli2://Ekapeli 2
        case GameID.SpelSwedish2://Spel swedish 2
        case GameID.EkapeliAlku://Ekapeli Alku (Betatesti)
        case GameID.EkapeliAlkuSE://Ekapeli Alku Sv
          generalSettings.isEkapeli = true;
          uiSettings.ShowFeedbackScreen = true;
          uiSettings.askForParentalGate = true;
          textSettings.showPlayerLetterCaseSetting = true;
          textSettings.showSyllableSetting = true;
          playerCreation.allowRenamingPlayers = true;

          onlineSettings.updateInfoURL = "http://updates.example/updateInfoEkapeli.xml";
          // Only these three editions get a privacy policy address; the other four keep whatever
          // OnlineSettings constructs.
          if (gameID == GameID.Ekapeli
              || gameID == GameID.EkapeliMaahanmuuttajat
              || gameID == GameID.SpelSwedish)
          {
            onlineSettings.PrivacyPolicyURL = "http://www.reading-research.example/lukeminen/materiaalit/ekapeli/ekapeli-rekisteriseloste";
          }

          // Adaptive pricing with RandomAndFull progress and the appearing shopkeeper, with locked
          // items hidden. AWSBaloons, AWSIsland, AWSIslandSE and Milazo also pair Adaptive pricing
          // with RandomAndFull progress.
          shopSettings.priceSystem = ShopSettings.ShopPriceType.Adaptive;
          // Scales collectible gems to roughly one third. For example, 30 base gems become about
          // 10. The AWS and Milazo editions use 1f instead.
          adventureMapSettings.CollectibleGemsMultiplier = 0.333f;
          shopSettings.progressType = ShopSettings.ProgressType.RandomAndFull;
          shopSettings.shopSystem = ShopSettings.ShopSystemType.AppearingShopkeeper;
          shopSettings.showLockedItems = false;
          // allowedRandomSpawns is appended to rather than replaced, so these two entries stay for
          // all seven editions alongside anything the block after the switch adds.
          adventureMapSettings.allowedRandomSpawns.Add("goldbonus");
          adventureMapSettings.allowedRandomSpawns.Add("hideandseek");
          // EkapeliMaahanmuuttajat, SpelSwedish, EkapeliAlkuSE, EkapeliAlku and Ekapeli2 turn
          // EnableQuests off further down, so these quest values and the chooser matter for
          // Ekapeli, which never sets EnableQuests and keeps the constructor value, and for
          // SpelSwedish2, which sets it back to true.
          adventureMapSettings.RequireLevelsPlayedBeforeQuests = 0;
          adventureMapSettings.QuestSpawnInterval = 1;
          adventureMapSettings.questChooser = new EkapeliQuestChooser();

          // Local mode and in-game registration are allowed for the whole group; only
          // EkapeliAlkuSE turns local mode off in its branch.
          onlineSettings.AllowLocalMode = true;
          onlineSettings.allowIngameRegistration = true;
          onlineSettings.forceLocalModeOnly = false;
          // CorrectAndWrong summaries are the group default; SpelSwedish and EkapeliAlku switch to
          // Stars and EkapeliAlkuSE to None.
          rewardSettings.levelSummary = LevelSummaryType.CorrectAndWrong;
          rewardSettings.hideLevelSummaryDetails = true;
          // The 23-letter default alphabet; SpelSwedish and EkapeliAlkuSE replace it with a
          // 25-letter one that adds X and Å. It must be final before the stats provider and the
          // listeners after the branch, since four of them receive the array.
          generalSettings.letterScreenLetters = new string[]
          {
            "A", "B", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "R",
            "S", "T", "U", "V", "Y", "Ä", "Ö"};

          // Exactly one branch runs per edition; Ekapeli, Ekapeli2, SpelSwedish2 and EkapeliAlku
          // all fall through to the final else.
          if (gameID == GameID.EkapeliMaahanmuuttajat)
          {
            textSettings.letterCase = ItemCase.Upper;
            // Named-argument call: only the selector type and chooser are passed, every other
            // constructor parameter takes its default.
            levelSelection = new Quatevia.levels.LevelSelectionSettings(LevelSelectorType.MAP, levelChooser: new EkapeliMaahanmuuttajaLevelChooser("Practice", "StoryRewards"));
            generalSettings.defaultSoundFolder = "sound";
            adventureMapSettings.EnableQuests = false;
            adventureMapSettings.collectProgress = false;
          }

          else if (gameID == GameID.SpelSwedish)
          {
            textSettings.letterCase = ItemCase.LowerSyllabified;
            levelSelection = new Quatevia.levels.LevelSelectionSettings(LevelSelectorType.ADVENTURE_MAP, levelChooser: new SpelEttLevelChooser("letters", "words"));

            adventureMapSettings.EnableQuests = false;
            adventureMapSettings.collectProgress = false;

            generalSettings.defaultSoundFolder = "sound";
            generalSettings.letterScreenLetters = new string[]
            {
              "A", "B", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "R",
              "S", "T", "U", "V", "X", "Y", "Å", "Ä", "Ö"};

            // Overrides the true set at the top of the case; EkapeliAlkuSE does the same in its
            // branch.
            textSettings.showSyllableSetting = false;
            rewardSettings.levelSummary = LevelSummaryType.Stars;
          }
          else if (gameID == GameID.EkapeliAlkuSE)
          {
            // EkapeliAlkuSE disallows local mode and asks for an unvalidated research code;
            // because its selector is ADVENTURE_MAP, the block after the switch also makes its
            // level queue user-editable.
            textSettings.letterCase = ItemCase.Lower;
            levelSelection = new Quatevia.levels.LevelSelectionSettings(LevelSelectorType.ADVENTURE_MAP, levelChooser: new DefaultLevelChooser());

            adventureMapSettings.EnableQuests = false;


            generalSettings.defaultSoundFolder = "sound";
            generalSettings.letterScreenLetters = new string[]
            {
              "A", "B", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "R",
              "S", "T", "U", "V", "X", "Y", "Å", "Ä", "Ö"};

            textSettings.showSyllableSetting = false;

            uiSettings.creditsButtonEnabled = false;
            rewardSettings.levelSummary = LevelSummaryType.None;
            playerCreation.askPlayerResearchCode = true;
            playerCreation.validatePlayerCode = false;
            onlineSettings.AllowLocalMode = false;
          }
          else
          {
            // Reached by Ekapeli, Ekapeli2, SpelSwedish2 and EkapeliAlku. Only Ekapeli keeps this
            // MAP selection; the other three are switched to ADVENTURE_MAP with the same streams
            // and chooser further down.
            textSettings.letterCase = ItemCase.LowerSyllabified;
            adventureMapSettings.collectProgress = true;
            levelSelection = new Quatevia.levels.LevelSelectionSettings(LevelSelectorType.MAP, "Practice", "Assessment", -1, false, new EkapeliAlkuLevelChooser("Practice", "Words", "Fluency", "DurationPractice"));
            generalSettings.defaultSoundFolder = "sound/kirjainaanet";
            // Only the editions reaching this branch get a reading-level list; the other branches
            // leave ReadingLevelSettingsAvailable as constructed.
            generalSettings.ReadingLevelSettingsAvailable = new ReadingLevelSetting[]
            {
              ReadingLevelSetting.Automatic,
              ReadingLevelSetting.Letters,
              ReadingLevelSetting.Words,
              ReadingLevelSetting.AuditoryDuration,
              ReadingLevelSetting.Fluency};
          }

          // From here the values apply to all seven editions again.
          uiSettings.ScoreMeterType = ScoreMeterType.RADIAL;
          uiSettings.showHeadPhoneReminder = true;

          rewardSettings.defaultReward = RewardType.CollectCoins;

          // All seven editions send logs with both mini and full logs on; sendLogsAfterEachLevel
          // is not set in this case and keeps its default.
          logging.sendLogs = true;
          logging.miniLogs = true;
          logging.fullLogs = true;

          generalSettings.defaultWaitAfterWrong = 2f;

          //*************Default settings**************
          playerCreation.PinSettingType = PINType.HousePassCode;
          uiSettings.showPlayerInfoMenu = true;

          // Created after the branch so it receives the alphabet that branch chose. Assigning it
          // stores it on generalSettings, and the next line passes the same instance to the
          // processor.
          PlayerStatsProvider = new EkapeliAlkuPlayerStatsProvider(generalSettings.letterScreenLetters);

          PlayerDataProcessor.AddListener(PlayerStatsProvider);
          PlayerDataProcessor.AddListener(new CurrentPlayerKnowledge(generalSettings.letterScreenLetters));
          PlayerDataProcessor.AddListener(new LetterMistakeAlertProcessor(generalSettings.letterScreenLetters));
          PlayerDataProcessor.AddListener(new ReverseReadingAlertProcessor());
          PlayerDataProcessor.AddListener(new LetterLearnedGraph(generalSettings.letterScreenLetters), false);
          PlayerDataProcessor.AddListener(new ReadingLevelGraph(), false);

          // The auditory-duration alert is registered for only these two of the seven editions.
          if (gameID == GameID.EkapeliMaahanmuuttajat || gameID == GameID.Ekapeli)
          {
            PlayerDataProcessor.AddListener(new AuditoryDurationAlertProcessor());
          }

          // 120 seconds for the whole group; none of the later checks in this case change it.
          generalSettings.limitExtraActivitySecondsPerLevel = 120f;
          // Research code is asked without validation, and with the ADVENTURE_MAP selector the
          // block after the switch sets userEditableLevelQueue for these three editions.
          if (gameID == GameID.EkapeliAlku || gameID == GameID.Ekapeli2 || gameID == GameID.SpelSwedish2)
          {
            levelSelection = new Quatevia.levels.LevelSelectionSettings(LevelSelectorType.ADVENTURE_MAP, "Practice", "Assessment", -1, false, new EkapeliAlkuLevelChooser("Practice", "Words", "Fluency", "DurationPractice"));
            playerCreation.askPlayerResearchCode = true;
            playerCreation.validatePlayerCode = false;
          }

          // EkapeliAlku gives a constant 5 coins instead of CollectCoins and a Stars summary with
          // both details and percent hidden.
          if (gameID == GameID.EkapeliAlku)
          {
            rewardSettings.defaultReward = RewardType.ConstantCoins;
            rewardSettings.constantCoinsRewardAmount = 5;
            rewardSettings.levelSummary = LevelSummaryType.Stars;
            rewardSettings.hideLevelSummaryDetails = true;
            rewardSettings.hideLevelSummaryPercent = true;
            adventureMapSettings.EnableQuests = false;
            adventureMapSettings.collectProgress = false;
          }
          // Ekapeli2 and SpelSwedish2 keep defaultReward and levelSummary at the values set
          // earlier in the case and switch quests and progress collection off.
          if (gameID == GameID.Ekapeli2 || gameID == GameID.SpelSwedish2)
          {
            rewardSettings.defaultReward = RewardType.CollectCoins;
            rewardSettings.levelSummary = LevelSummaryType.CorrectAndWrong;
            adventureMapSettings.EnableQuests = false;
            adventureMapSettings.collectProgress = false;
          }
          // Runs after the previous check, so for SpelSwedish2 quests and progress collection end
          // up on; swapping the order of these two ifs would leave them off.
          if (gameID == GameID.SpelSwedish2)
          {
            adventureMapSettings.EnableQuests = true;
            adventureMapSettings.collectProgress = true;
          }
          break;
        // Innovation and InnovationSE share this body with no per-edition differences. Card
        // categories are narrowed with &= ~flag, which clears just that bit and keeps the others;
        // clearing a bit that is already clear changes nothing.
        case GameID.Innovation://Innovation
        case GameID.InnovationSE://Innovation SE
          textSettings.letterCase = ItemCase.Lower;
          uiSettings.ShowFeedbackScreen = false;
          //*************Default settings**************
          onlineSettings.allowIngameRegistration = true;
          onlineSettings.AllowLocalMode = true;
          onlineSettings.forceLocalModeOnly = false;
          logging.miniLogs = true;
          logging.fullLogs = true;
          logging.sendLogsAfterEachLevel = true;
          logging.sendLogs = true;
          // STARS selectors are used by Innovation, all Esiopetus editions and AWSIsland;
          // UseLevelSets is switched on only here.
          levelSelection = new Quatevia.levels.LevelSelectionSettings(LevelSelectorType.STARS);
          levelSelection.UseLevelSets = true;
          cardSettings.availableCardCategories &= ~CardCategory.ABC_CURRENT;
          cardSettings.availableCardCategories &= ~CardCategory.ABC_LEARNED;
          shopSettings.progressType = ShopSettings.ProgressType.PassedLevelsPercentage;
          shopSettings.showLockedItems = true;
          // Prices are scaled by 1.5 while the coin reward multiplier stays at 1; the Esiopetus
          // editions instead pair a price multiplier of 1 with a reward multiplier of 2.
          shopSettings.shopPriceMultiplier = 1.5f;
          uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
          rewardSettings.defaultReward = RewardType.Coins;
          rewardSettings.rewardCoinMultiplier = 1f;
          //*************Default settings**************
          playerCreation.askPlayerResearchCode = true;
          playerCreation.PinSettingType = PINType.None;
          // Innovation sets an alpha tag here, while Grimaki and the library editions set colour
          // tags.
          uiSettings.itemTextBraceReplacement1 = "<alpha=#88>";
          // 600 seconds, the same as the Esiopetus and Grimaki cases and AWSIsland.
          generalSettings.SessionLevelTimeSeconds = 600;
          uiSettings.instructorType = InstructorType.Starling;
          uiSettings.minButtonSizeCM = 0.9f;
          // Object initializer: only the listed members differ from a new ResearchSettings, and
          // automaticProfileExport is set false only here.
          researchSettings = new ResearchSettings
          {
            limitExtraActivitySeconds = 180f,
            automaticProfileExport = false
          };
          uiSettings.allowCreditsWithoutPlayer = false;
          rewardSettings.showFireworksReward = true;
          rewardSettings.levelSummary = LevelSummaryType.Stars;
          // Innovation sets -1 for expiration, the same value the library editions use. AWSBaloons
          // and Milazo set 360.
          generalSettings.expirationDays = -1;

          soundSettings.DefaultMusicVolume = 0.1f;
          soundSettings.DefaultEffectsVolume = 0.2f;

          // The first constructor flag is true for Innovation and the second is true only here;
          // the Esiopetus, library, AWSIslandSE and Milazo cases pass (true, false) and Grimaki
          // passes (false, false).
          PlayerStatsProvider = new GraphoLearnPlayerStatsProvider(true, true);
          PlayerStatsProvider.showCorrectPercentageSorting = true;
          PlayerDataProcessor.AddListener(PlayerStatsProvider);
          // The same three alert listeners are added by the Esiopetus and Grimaki cases, while the
          // library editions, AWSIslandSE and Milazo register only the stats provider.
          PlayerDataProcessor.AddListener(new OverallPercentageAlertProcessor());
          PlayerDataProcessor.AddListener(new LastPlayedAlertProcessor());
          PlayerDataProcessor.AddListener(new LevelTimeAlertProcessor());
          break;

        // Three editions share this body; they differ only in whether local mode is allowed.
        case GameID.Esiopetus://Esiopetus
        case GameID.Esiopetus2: //Esiopetus 2
        case GameID.Esiopetus3: //Esiopetus 3
          textSettings.letterCase = ItemCase.LowerSyllabified;
          uiSettings.ShowFeedbackScreen = true;

          // Esiopetus3 allows local mode on desktop but not where Application.isMobilePlatform is
          // true; Esiopetus and Esiopetus2 never allow it.
          if (gameID == GameID.Esiopetus3)
          {
            if (Application.isMobilePlatform)
            {
              onlineSettings.AllowLocalMode = false;
            }
            else
            {
              onlineSettings.AllowLocalMode = true;
            }
          }
          else
          {
            onlineSettings.AllowLocalMode = false;
          }
          soundSettings.DefaultMusicVolume = 0.3f;
          soundSettings.DefaultEffectsVolume = 0.3f;

          //*************Default settings**************
          onlineSettings.allowIngameRegistration = true;
          onlineSettings.forceLocalModeOnly = false;
          logging.miniLogs = true;
          logging.fullLogs = true;
          logging.sendLogsAfterEachLevel = true;
          logging.sendLogs = true;
          uiSettings.showPlayerInfoMenu = true;

          levelSelection = new Quatevia.levels.LevelSelectionSettings(LevelSelectorType.STARS);
          // Set after construction because the constructor call passes only the selector type; all
          // Esiopetus editions use 2.
          levelSelection.streamAdvanceRequirement = 2;

          cardSettings.availableCardCategories &= ~CardCategory.ABC_CURRENT;
          cardSettings.availableCardCategories &= ~CardCategory.ABC_LEARNED;

          shopSettings.progressType = ShopSettings.ProgressType.PassedLevelsPercentage;

          shopSettings.showLockedItems = true;

          uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;

          rewardSettings.defaultReward = RewardType.Coins;
          // Coin rewards doubled against a price multiplier of 1.
          rewardSettings.rewardCoinMultiplier = 2f;
          shopSettings.shopPriceMultiplier = 1f;
          generalSettings.SessionLevelTimeSeconds = 600;

          //*************Default settings**************
          playerCreation.askPlayerResearchCode = true;
          playerCreation.PinSettingType = PINType.Default;
          uiSettings.minButtonSizeCM = 0.9f;
          // Esiopetus, Esiopetus2, Esiopetus3 and Esiopetus5 read sounds from sound/ItemSounds,
          // while Esiopetus4 uses the plain sound folder.
          generalSettings.defaultSoundFolder = "sound/ItemSounds";
          uiSettings.instructorType = InstructorType.Starling;
          rewardSettings.showFireworksReward = true;
          rewardSettings.levelSummary = LevelSummaryType.Stars;
          researchSettings  = new ResearchSettings
          {
            limitExtraActivitySeconds = 180f
          };

          PlayerStatsProvider = new GraphoLearnPlayerStatsProvider(true, false);
          PlayerStatsProvider.showCorrectPercentageSorting = true;
          PlayerDataProcessor.AddListener(PlayerStatsProvider);
          PlayerDataProcessor.AddListener(new OverallPercentageAlertProcessor());
          PlayerDataProcessor.AddListener(new LastPlayedAlertProcessor());
          PlayerDataProcessor.AddListener(new LevelTimeAlertProcessor());
          break;
        // Repeats the shared Esiopetus body with local mode always off, player renaming allowed
        // and the plain sound folder.
        case GameID.Esiopetus4://Esiopetus
          textSettings.letterCase = ItemCase.LowerSyllabified;
          uiSettings.ShowFeedbackScreen = true;

          //*************Default settings**************
          onlineSettings.AllowLocalMode = false;
          onlineSettings.allowIngameRegistration = true;
          onlineSettings.forceLocalModeOnly = false;
          logging.miniLogs = true;
          logging.fullLogs = true;
          logging.sendLogsAfterEachLevel = true;
          logging.sendLogs = true;
          uiSettings.showPlayerInfoMenu = true;

          soundSettings.DefaultMusicVolume = 0.3f;
          soundSettings.DefaultEffectsVolume = 0.3f;

          levelSelection = new Quatevia.levels.LevelSelectionSettings(LevelSelectorType.STARS);
          levelSelection.streamAdvanceRequirement = 2;

          cardSettings.availableCardCategories &= ~CardCategory.ABC_CURRENT;
          cardSettings.availableCardCategories &= ~CardCategory.ABC_LEARNED;

          shopSettings.progressType = ShopSettings.ProgressType.PassedLevelsPercentage;

          shopSettings.showLockedItems = true;

          uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;

          rewardSettings.defaultReward = RewardType.Coins;
          rewardSettings.rewardCoinMultiplier = 2f;
          shopSettings.shopPriceMultiplier = 1f;
          generalSettings.SessionLevelTimeSeconds = 600;

          //*************Default settings**************
          playerCreation.askPlayerResearchCode = true;
          playerCreation.PinSettingType = PINType.Default;
          playerCreation.allowRenamingPlayers = true;
          uiSettings.minButtonSizeCM = 0.9f;
          generalSettings.defaultSoundFolder = "sound";
          uiSettings.instructorType = InstructorType.Starling;
          rewardSettings.showFireworksReward = true;
          rewardSettings.levelSummary = LevelSummaryType.Stars;
          researchSettings  = new ResearchSettings
          {
            limitExtraActivitySeconds = 180f
          };

          PlayerStatsProvider = new GraphoLearnPlayerStatsProvider(true, false);
          PlayerStatsProvider.showCorrectPercentageSorting = true;
          PlayerDataProcessor.AddListener(PlayerStatsProvider);
          PlayerDataProcessor.AddListener(new OverallPercentageAlertProcessor());
          PlayerDataProcessor.AddListener(new LastPlayedAlertProcessor());
          PlayerDataProcessor.AddListener(new LevelTimeAlertProcessor());
          break;
        // Differs from the other Esiopetus cases in its online rules: local mode is forced and
        // in-game registration is off. It also hides the feedback screen and sets expirationDays
        // to -1.
        case GameID.Esiopetus5://Esiopetus School
          textSettings.letterCase = ItemCase.LowerSyllabified;
          uiSettings.ShowFeedbackScreen = false;

          //*************Default settings**************
          onlineSettings.AllowLocalMode = true;
          onlineSettings.allowIngameRegistration = false;
          onlineSettings.forceLocalModeOnly = true;
          logging.miniLogs = true;
          logging.fullLogs = true;
          logging.sendLogsAfterEachLevel = true;
          logging.sendLogs = true;

          generalSettings.expirationDays = -1;

          levelSelection = new Quatevia.levels.LevelSelectionSettings(LevelSelectorType.STARS);
          levelSelection.streamAdvanceRequirement = 2;

          cardSettings.availableCardCategories &= ~CardCategory.ABC_CURRENT;
          cardSettings.availableCardCategories &= ~CardCategory.ABC_LEARNED;

          shopSettings.progressType = ShopSettings.ProgressType.PassedLevelsPercentage;

          shopSettings.showLockedItems = true;

          uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;

          rewardSettings.defaultReward = RewardType.Coins;
          rewardSettings.rewardCoinMultiplier = 2f;
          shopSettings.shopPriceMultiplier = 1f;
          generalSettings.SessionLevelTimeSeconds = 600;

          //*************Default settings**************
          playerCreation.askPlayerResearchCode = true;
          playerCreation.PinSettingType = PINType.Default;
          uiSettings.minButtonSizeCM = 0.9f;
          generalSettings.defaultSoundFolder = "sound/ItemSounds";
          uiSettings.instructorType = InstructorType.Starling;
          rewardSettings.showFireworksReward = true;
          rewardSettings.levelSummary = LevelSummaryType.Stars;
          researchSettings = new ResearchSettings
          {
            limitExtraActivitySeconds = 180f
          };

          PlayerStatsProvider = new GraphoLearnPlayerStatsProvider(true, false);
          PlayerStatsProvider.showCorrectPercentageSorting = true;
          PlayerDataProcessor.AddListener(PlayerStatsProvider);
          PlayerDataProcessor.AddListener(new OverallPercentageAlertProcessor());
          PlayerDataProcessor.AddListener(new LastPlayedAlertProcessor());
          PlayerDataProcessor.AddListener(new LevelTimeAlertProcessor());
          break;
        // Grimaki is the only case that configures adaptation dimensions. Order matters: card,
        // shop and reward values first, then the stats provider and listeners, then triggers and
        // limits registered on dimensionSettings, and Activate last once every trigger and limit
        // is in place.
        case GameID.Grimaki://Grimaki
          //*************Default settings**************
          cardSettings.BlacklistCardIDs(new int[]
          {
            371354957
          });
          // Only ABC_LEARNED is cleared, so ABC_CURRENT stays available, unlike in the Innovation
          // and Esiopetus cases.
          cardSettings.availableCardCategories &= ~CardCategory.ABC_LEARNED;
          shopSettings.shopPriceMultiplier = 1f;
          shopSettings.progressType = ShopSettings.ProgressType.PassedLevelCountPercentage;
          shopSettings.dynamicLimit = 1f;
          shopSettings.passedLevelsTarget = 100f;
          shopSettings.showLockedItems = false;
          onlineSettings.allowIngameRegistration = false;
          onlineSettings.AllowLocalMode = true;
          onlineSettings.forceLocalModeOnly = true;
          newPlayerReward = new NewPlayerReward(50, "GoldTreasurePrefab");
          uiSettings.showPlayerInfoMenu = true;

          uiSettings.itemTextBraceReplacement1 = "<color=#850000>";

          textSettings.letterCase = ItemCase.LowerSyllabified;

          // The chooser's pre-assessment stream name is set before it is handed over, and the
          // second stream argument is null where the Ekapeli calls pass "Assessment".
          GeneralDimensionLevelChooser levelChooser = new GeneralDimensionLevelChooser();
          levelChooser.preAssessmentStreamName = "Pre-Assessment";

          levelSelection = new Quatevia.levels.LevelSelectionSettings(LevelSelectorType.MAP, "Practice", null, -1, false, levelChooser);
          generalSettings.defaultSoundFolder = "sound";

          uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;

          rewardSettings.defaultReward = RewardType.Coins;
          rewardSettings.rewardCoinMultiplier = 2f;

          logging.miniLogs = true;
          logging.fullLogs = true;
          logging.sendLogsAfterEachLevel = true;
          logging.sendLogs = true;

          generalSettings.defaultWaitAfterWrong = 2f;


          //*************Default settings**************
          generalSettings.SessionLevelTimeSeconds = 600;

          researchSettings = new ResearchSettings
          {
            limitExtraActivitySeconds = 180f
          };

          uiSettings.instructorType = InstructorType.Starling;
          uiSettings.minButtonSizeCM = 0.9f;
          rewardSettings.levelSummary = LevelSummaryType.Stars;
          rewardSettings.hideLevelSummaryDetails = true;

          playerCreation.askPlayerResearchCode = false;
          playerCreation.PinSettingType = PINType.Default;

          PlayerStatsProvider = new GraphoLearnPlayerStatsProvider(false, false);
          PlayerStatsProvider.showCorrectPercentageSorting = true;
          PlayerDataProcessor.AddListener(PlayerStatsProvider);
          PlayerDataProcessor.AddListener(new OverallPercentageAlertProcessor());
          PlayerDataProcessor.AddListener(new LastPlayedAlertProcessor());
          PlayerDataProcessor.AddListener(new LevelTimeAlertProcessor());


          dimensionSettings.generalDimensionContentRequirement = RequirementType.knowsCharacters;
          dimensionSettings.generalDimensionShowLearnedLetters = true;
          dimensionSettings.generalDimensionLettersOnlyLimit = 0.6f;

          // Passed as the last argument of the syllable trigger below.
          string[] triggerEnabled = new string[] { "SyllableTraining:Syllable training 1" };
          //*************SYLLABLES*************
          dimensionSettings.SetMinContentChance(ContentType.Syllables, 0.85f);
          // One variable feeds both the trigger and the Syllables limit, so the name they share
          // cannot drift apart when changed.
          string triggerName = "syllable_training";
          dimensionSettings.AddDimensionTrigger(
            new DimensionTrigger(triggerName, ContentType.Letters, 0.6f, -1, triggerEnabled));
          dimensionSettings.AddDimensionLimit(
            new DimensionLimit(ContentType.Syllables, 0, triggerName));

          //*************WORDS*************
          string triggerWords = "words";
          // Same pattern for words: a trigger on Syllables with 0.6 and a Words limit that names
          // it.
          dimensionSettings.AddDimensionTrigger(
            new DimensionTrigger(triggerWords, ContentType.Syllables, 0.6f));
          dimensionSettings.AddDimensionLimit(
            new DimensionLimit(ContentType.Words, 0, triggerWords));

          //*************Minimal Pairs*************
          string[] minimalPairTriggerNames = new string[] {"diphtongs", "minimalPairs"};
          // Both trigger names are reused inside the listeners below, and the demo level list is
          // what they append to the level queue.
          string[] minimalPairDemoLevels = new string[] {"Demo:Minimal pair demo 1"};
          DimensionTrigger diphTriggerSyllables =
            new DimensionTrigger(minimalPairTriggerNames[0], ContentType.Syllables, -1, 21);
          // Listeners run when the trigger is enabled, not now, so PlayerHandler.CurrentPlayer is
          // read at that moment. Both listeners run the same check over both trigger names, so the
          // result of the check does not depend on which of the two triggers fired.
          diphTriggerSyllables.AddTriggerEnabledListener(() =>
          {
            if (PlayerHandler.CurrentPlayer.progress.CheckAdaptationTriggers(minimalPairTriggerNames))
              PlayerHandler.CurrentPlayer.progress.AddRangeToList(ProgressID.levelQueue, minimalPairDemoLevels);
          });
          dimensionSettings.AddDimensionTrigger(diphTriggerSyllables);

          DimensionTrigger diphTriggerWords =
            new DimensionTrigger(minimalPairTriggerNames[1], ContentType.Words, -1, 18);
          diphTriggerWords.AddTriggerEnabledListener(() =>
          {
            if (PlayerHandler.CurrentPlayer.progress.CheckAdaptationTriggers(minimalPairTriggerNames))
              PlayerHandler.CurrentPlayer.progress.AddRangeToList(ProgressID.levelQueue, minimalPairDemoLevels);
          });
          dimensionSettings.AddDimensionTrigger(diphTriggerWords);

          // This one Words limit names both triggers through the array, while the earlier limits
          // each name a single trigger.
          DimensionLimit minimalPairLimit = new DimensionLimit(ContentType.Words, 19, minimalPairTriggerNames);
          dimensionSettings.AddDimensionLimit(minimalPairLimit);

          //*************Switch to random words*************

          DimensionTrigger randomTrigger =
            new DimensionTrigger("FluencyContents", ContentType.Words, 1f);
          dimensionSettings.AddDimensionTrigger(randomTrigger);
          // When enabled, the listener moves the current player to the fluency level list: it
          // stores the file in the player's progress, points GameLevels at it and rebuilds
          // GameLevels, then sets the item-knowledge limit to 6, turns the Letters dimension off
          // and Syllables and Words on.
          randomTrigger.AddTriggerEnabledListener(() =>
          {
            Debug.LogWarning("Fluency trigger reached - contents should be changed");
            string levels = "levels/fluency_levels.txt";
            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.LevelsFile, "levels/fluency_levels.txt");
            // The static path is assigned before CreateInstance, so the instance built on the next
            // line is created after the path has changed.
            GameLevels.LevelsResourcePath = levels;
            GameLevels.CreateInstance();
            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.adaptationItemKnowledgeLimit, 6f);
            PlayerHandler.CurrentPlayer.progress.SetDimensionOn(ContentType.Letters, false);
            PlayerHandler.CurrentPlayer.progress.SetDimensionOn(ContentType.Syllables, true);
            PlayerHandler.CurrentPlayer.progress.SetDimensionOn(ContentType.Words, true);
          });
          // Called only after every trigger, limit and listener of this case has been attached.
          dimensionSettings.Activate();

          break;
        // TaitoLibrary registers no stats provider or listeners, and of the logging flags sets
        // only fullLogs.
        case GameID.TaitoLibrary:
          textSettings.letterCase = ItemCase.LowerSyllabified;
          uiSettings.ShowFeedbackScreen = true;
          uiSettings.instructorType = InstructorType.Pelican;
          onlineSettings.allowIngameRegistration = false;
          onlineSettings.AllowLocalMode = true;
          onlineSettings.forceLocalModeOnly = false;
          levelSelection = new Quatevia.levels.LevelSelectionSettings(LevelSelectorType.DESK);
          cardSettings.availableCardCategories &= ~CardCategory.ABC_CURRENT;
          playerCreation.askPlayerResearchCode = true;
          playerCreation.PinSettingType = PINType.Default;
          uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
          rewardSettings.defaultReward = RewardType.Coins;
          //*************Default settings**************
          logging.fullLogs = true;
          generalSettings.defaultSoundFolder = "sound/kirjain-aanne";
          break;
        case GameID.SpelSwedishLibrary:
          textSettings.letterCase = ItemCase.LowerSyllabified;
          uiSettings.ShowFeedbackScreen = false;
          uiSettings.instructorType = InstructorType.Starling;
          //*************Default settings**************
          onlineSettings.allowIngameRegistration = true;
          // Local mode is turned off only on mobile; elsewhere AllowLocalMode keeps the
          // OnlineSettings constructor value, since this case never sets it otherwise.
          if (Application.isMobilePlatform)
          {
            onlineSettings.AllowLocalMode = false;
          }
          onlineSettings.forceLocalModeOnly = false;
          logging.miniLogs = true;
          logging.fullLogs = true;
          logging.sendLogsAfterEachLevel = true;
          logging.sendLogs = true;
          generalSettings.expirationDays = -1;
          levelSelection = new Quatevia.levels.LevelSelectionSettings(LevelSelectorType.DESK);
          // Assigns NONE outright instead of clearing single flags, so no card category is
          // available.
          cardSettings.availableCardCategories = CardCategory.NONE;
          playerCreation.askPlayerResearchCode = true;
          playerCreation.PinSettingType = PINType.HousePassCode;
          uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
          uiSettings.showStickerBook = false;
          rewardSettings.defaultReward = RewardType.Coins;
          rewardSettings.levelSummary = LevelSummaryType.Stars;
          rewardSettings.hideLevelSummaryDetails = true;
          generalSettings.defaultSoundFolder = "sound/kirjain-aanne";
          soundSettings.DefaultMusicVolume = 0.3f;
          soundSettings.DefaultEffectsVolume = 0.3f;
          uiSettings.askForParentalGate = true;
          uiSettings.hidePlayerGroupDropdownInPlayerSelector = true;

          PlayerStatsProvider = new GraphoLearnPlayerStatsProvider(true, false);
          PlayerStatsProvider.showCorrectPercentageSorting = true;
          PlayerDataProcessor.AddListener(PlayerStatsProvider);
          break;
        // Six library editions share this body. A ReadAllLevelChooser is tuned per edition by the
        // if chain, a later check hands SpelSwedishLibraryAWS a separate chooser, and further ifs
        // split price, time limit, spawns and roaming rules into smaller subsets.
        case GameID.SpelSwedishLibrary5:
        case GameID.Isivithurai:
        case GameID.Esiopetus3Library:
        case GameID.SpelSwedishLibraryPets:
        case GameID.SpelSwedishLibraryAWS:
        case GameID.Esiopetus5Library:
          textSettings.letterCase = ItemCase.LowerSyllabified;
          uiSettings.ShowFeedbackScreen = true;
          uiSettings.instructorType = InstructorType.Starling;
          onlineSettings.allowIngameRegistration = false;
          onlineSettings.AllowLocalMode = true;
          onlineSettings.forceLocalModeOnly = false;
          logging.miniLogs = true;
          logging.fullLogs = true;
          logging.sendLogsAfterEachLevel = true;
          logging.sendLogs = true;
          generalSettings.expirationDays = -1;
          // GiveRandomLevelsAtEnd starts true; Esiopetus5Library, Esiopetus3Library and
          // SpelSwedishLibrary5 turn it off in the chain below.
          ReadAllLevelChooser levelChooserReadAll = new ReadAllLevelChooser();
          levelChooserReadAll.GiveRandomLevelsAtEnd = true;
          // Isivithurai alone uses custom pretests, a story stream and the new avatar model.
          if (gameID == GameID.Isivithurai)
          {
            levelChooserReadAll.UseCustomPretests = true;
            levelChooserReadAll.StoryStreamName = "StoryRewards";
            playerCreation.avatarModel = BaseAvatar.AvatarModelType.NewAvatar;
          }
          else if (gameID == GameID.Esiopetus5Library || gameID == GameID.Esiopetus3Library || gameID == GameID.SpelSwedishLibrary5)
          {
            // These three also lose local mode on every platform.
            levelChooserReadAll.UseCustomPretests = false;
            //*********** REAL GRAPHOLEARN SETTINGS ***********
            onlineSettings.AllowLocalMode = false;
            levelChooserReadAll.GiveRandomLevelsAtEnd = false;
          }
          else if (gameID == GameID.SpelSwedishLibraryPets)
          {
            // SpelSwedishLibraryPets loses local mode only on mobile and keeps true elsewhere.
            levelChooserReadAll.UseCustomPretests = false;
            if (Application.isMobilePlatform)
            {
              onlineSettings.AllowLocalMode = false;
            }
          }

          // SpelSwedishLibraryAWS gets a chooser with forced support levels and no random levels
          // at the end, and never allows local mode; the ReadAllLevelChooser prepared above is not
          // passed on for it.
          if (gameID == GameID.SpelSwedishLibraryAWS)
          {
            SwissGermanLevelChooser swissLevelChooser = new SwissGermanLevelChooser();
            swissLevelChooser.GiveRandomLevelsAtEnd = false;
            swissLevelChooser.ForceAllSupportLevels = true;
            onlineSettings.AllowLocalMode = false;

            levelSelection = new Quatevia.levels.LevelSelectionSettings(LevelSelectorType.ADVENTURE_MAP, levelChooser: swissLevelChooser);
          }
          else
          {
            levelSelection = new Quatevia.levels.LevelSelectionSettings(LevelSelectorType.ADVENTURE_MAP, levelChooser: levelChooserReadAll);
          }
          cardSettings.availableCardCategories &= ~CardCategory.ABC_LEARNED;
          // |= sets the PETS bit without touching the other categories.
          cardSettings.availableCardCategories |= CardCategory.PETS;
          playerCreation.askPlayerResearchCode = true;
          playerCreation.PinSettingType = PINType.HousePassCode;
          uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
          rewardSettings.defaultReward = RewardType.Coins;
          uiSettings.itemTextBraceReplacement1 = "<color=#5AD6FFFF>";
          rewardSettings.levelSummary = LevelSummaryType.Stars;
          rewardSettings.hideLevelSummaryDetails = true;
          // Replaces the Stars summary set just above, for Isivithurai only.
          if (gameID == GameID.Isivithurai)
          {
            rewardSettings.levelSummary = LevelSummaryType.StarsWithAvatar;
          }
          generalSettings.defaultSoundFolder = "sound/kirjain-aanne";
          soundSettings.DefaultMusicVolume = 0.3f;
          soundSettings.DefaultEffectsVolume = 0.3f;

          // These four get a 60-second extra-activity limit and prices doubled; Isivithurai and
          // SpelSwedishLibraryPets get 120 seconds, single prices, separate passed and failed
          // rewards, the parental gate and a hidden group dropdown.
          if (gameID == GameID.Esiopetus5Library || gameID == GameID.Esiopetus3Library ||
              gameID == GameID.SpelSwedishLibrary5 || gameID == GameID.SpelSwedishLibraryAWS)
          {
            generalSettings.limitExtraActivitySecondsPerLevel = 60f;
            shopSettings.shopPriceMultiplier = 2f;
          }
          else
          {
            generalSettings.limitExtraActivitySecondsPerLevel = 120f;
            shopSettings.shopPriceMultiplier = 1f;
            rewardSettings.separatePassedAndFailedRewards = true;
            uiSettings.askForParentalGate = true;
            uiSettings.hidePlayerGroupDropdownInPlayerSelector = true;
          }

          // A constructed ResearchSettings with no members changed, rather than the default value
          // the property starts with.
          researchSettings = new ResearchSettings();

          generalSettings.strictLimitExtraActivities = true;
          adventureMapSettings.EnableQuests = false;
          // Quests are disabled on the line above; the five-level requirement is stored anyway.
          adventureMapSettings.RequireLevelsPlayedBeforeQuests = 5;
          adventureMapSettings.HyphenateConversationTexts = false;
          adventureMapSettings.RestrictPlayerFreeRoaming = true;
          adventureMapSettings.allowedRandomSpawns.Add("pets");

          // Spawn names are appended in order, so for SpelSwedishLibraryPets "pets" is followed by
          // "jukebox".
          if (gameID == GameID.SpelSwedishLibraryPets)
          {
            adventureMapSettings.allowedRandomSpawns.Add("jukebox");
          }

          // Free roaming is restricted above and lifted again for these two.
          if (gameID == GameID.Isivithurai || gameID == GameID.Esiopetus3Library)
          {
            adventureMapSettings.RestrictPlayerFreeRoaming = false;
          }
          PlayerStatsProvider = new GraphoLearnPlayerStatsProvider(true, false);
          PlayerStatsProvider.showCorrectPercentageSorting = true;
          PlayerDataProcessor.AddListener(PlayerStatsProvider);
          break;
        // Two editions sharing a body; NoRewards2 differs only in map type and rewards.
        case GameID.SpelSwedishLibraryNoRewards:
        case GameID.SpelSwedishLibraryNoRewards2:
          textSettings.letterCase = ItemCase.LowerSyllabified;
          uiSettings.ShowFeedbackScreen = false;
          uiSettings.instructorType = InstructorType.Starling;
          //*************Default settings**************
          onlineSettings.allowIngameRegistration = false;
          onlineSettings.AllowLocalMode = true;
          onlineSettings.forceLocalModeOnly = false;
          logging.miniLogs = true;
          logging.fullLogs = true;
          logging.sendLogsAfterEachLevel = true;
          logging.sendLogs = true;
          generalSettings.expirationDays = -1;
          ReadAllLevelChooser levelChooserNoRewards = new ReadAllLevelChooser();
          levelChooserNoRewards.UseCustomPretests = false;
          levelChooserNoRewards.GiveRandomLevelsAtEnd = false;

          levelChooserNoRewards.RepeatFailedLevelsAtEndOfStream = false;

          // As in SpelSwedishLibrary, local mode is removed only on mobile and stays true
          // elsewhere.
          if (Application.isMobilePlatform)
          {
            onlineSettings.AllowLocalMode = false;
          }

          // The conditional picks MAP for NoRewards2 and ADVENTURE_MAP for NoRewards; both use the
          // same chooser with pretests, random end levels and repeating failed levels all off.
          levelSelection = new Quatevia.levels.LevelSelectionSettings((gameID == GameID.SpelSwedishLibraryNoRewards2) ? LevelSelectorType.MAP : LevelSelectorType.ADVENTURE_MAP, levelChooser: levelChooserNoRewards);
          cardSettings.availableCardCategories &= ~CardCategory.ABC_LEARNED;
          playerCreation.askPlayerResearchCode = true;
          playerCreation.PinSettingType = PINType.HousePassCode;
          uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
          // NoRewards2 gives no reward, no summary and at most one star per level.
          if (gameID == GameID.SpelSwedishLibraryNoRewards2)
          {
            rewardSettings.defaultReward = RewardType.None;
            rewardSettings.levelSummary = LevelSummaryType.None;
            rewardSettings.maxStarsForLevel = 1;
          }
          else
          {
            rewardSettings.levelSummary = LevelSummaryType.Stars;
            rewardSettings.hideLevelSummaryDetails = true;
            rewardSettings.defaultReward = RewardType.Coins;
          }
          uiSettings.itemTextBraceReplacement1 = "<color=#5AD6FFFF>";
          generalSettings.defaultSoundFolder = "sound/SoundGL";
          soundSettings.DefaultMusicVolume = 0.3f;
          soundSettings.DefaultEffectsVolume = 0.3f;
          generalSettings.limitExtraActivitySecondsPerLevel = 60f;
          researchSettings = new ResearchSettings();

          generalSettings.strictLimitExtraActivities = true;
          // With the sticker book off, the block after the switch does not add the stickerbook
          // spawn for these two editions.
          rewardSettings.useStickerBook = false;
          // NoShops differs from MultipleShops, so the block after the switch adds no shop spawn
          // either.
          shopSettings.shopSystem = ShopSettings.ShopSystemType.NoShops;
          adventureMapSettings.EnableQuests = false;
          adventureMapSettings.HyphenateConversationTexts = false;
          adventureMapSettings.RestrictPlayerFreeRoaming = true;
          PlayerStatsProvider = new GraphoLearnPlayerStatsProvider(true, false);
          PlayerStatsProvider.showCorrectPercentageSorting = true;
          PlayerDataProcessor.AddListener(PlayerStatsProvider);
          break;
        // Quatevia and Test both enable every card category and feature and turn isGame off;
        // Quatevia also uses a LIST selector, hides the score meter and sets lower case.
        case GameID.Quatevia:
          textSettings.letterCase = ItemCase.Lower;
          uiSettings.ShowFeedbackScreen = false;
          //*************Default settings**************
          onlineSettings.allowIngameRegistration = false;
          onlineSettings.AllowLocalMode = true;
          onlineSettings.forceLocalModeOnly = false;
          levelSelection = new Quatevia.levels.LevelSelectionSettings(LevelSelectorType.LIST);
          uiSettings.ScoreMeterType = ScoreMeterType.NONE;
          rewardSettings.defaultReward = RewardType.Coins;
          logging.miniLogs = false;
          logging.fullLogs = false;
          generalSettings.isGame = false;
          cardSettings.availableCardCategories = CardCategory.ALL;
          cardSettings.availableCardFeatures = CardFeature.ALL;
          break;
        // Test reassigns neither levelSelection nor letter case, so it keeps the defaults created
        // before the switch.
        case GameID.Test://Test
          uiSettings.ShowFeedbackScreen = false;
          //*************Default settings**************
          onlineSettings.allowIngameRegistration = false;
          onlineSettings.AllowLocalMode = true;
          onlineSettings.forceLocalModeOnly = false;
          logging.miniLogs = false;
          logging.fullLogs = false;
          generalSettings.isGame = false;
          cardSettings.availableCardCategories = CardCategory.ALL;
          cardSettings.availableCardFeatures = CardFeature.ALL;
          break;
        // Testi disallows local mode and asks for an unvalidated research code; with its LIST
        // selector the block after the switch leaves userEditableLevelQueue untouched.
        case GameID.Testi://Testi (group adaptation methods)
          uiSettings.ShowFeedbackScreen = true;
          uiSettings.instructorType = InstructorType.Starling;
          uiSettings.showIdInPlayerSelectorIfSameNames = true;
          //*************Default settings**************
          onlineSettings.allowIngameRegistration = false;
          onlineSettings.AllowLocalMode = false;
          onlineSettings.forceLocalModeOnly = false;
          logging.miniLogs = true;
          logging.fullLogs = true;
          logging.sendLogsAfterEachLevel = true;
          logging.sendLogs = true;
          levelSelection = new Quatevia.levels.LevelSelectionSettings(LevelSelectorType.LIST);
          playerCreation.askPlayerResearchCode = true;
          playerCreation.validatePlayerCode = false;
          uiSettings.ScoreMeterType = ScoreMeterType.NONE;
          break;
        // The only case that allows a test player and the only one hiding the avatar in the player
        // selector.
        case GameID.TestMuumit://Test monitaito (Muumit)
          textSettings.letterCase = ItemCase.LowerSyllabified;
          uiSettings.ShowFeedbackScreen = true;
          uiSettings.instructorType = InstructorType.Starling;
          uiSettings.showAvatarInPlayerSelector = false;
          //*************Default settings**************
          onlineSettings.allowIngameRegistration = true;
          onlineSettings.AllowLocalMode = false;
          onlineSettings.forceLocalModeOnly = false;
          levelSelection = new Quatevia.levels.LevelSelectionSettings(LevelSelectorType.DESK);
          playerCreation.askPlayerResearchCode = true;
          playerCreation.PinSettingType = PINType.Default;
          playerCreation.allowTestPlayer = true;
          uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
          uiSettings.showStickerBook = false;
          uiSettings.showIdInPlayerSelectorIfSameNames = true;
          rewardSettings.defaultReward = RewardType.None;
          //*************Default settings**************
          logging.fullLogs = true;
          logging.sendLogs = true;
          playerCreation.validatePlayerCode = false;
          generalSettings.defaultSoundFolder = "sound/kirjain-aanne";
          break;
        // Matches TestMuumit apart from the Pelican instructor, the MonilukutaitoLevelChooser, and
        // not setting the test-player and avatar options.
        case GameID.TestMuumitCM://Test monitaito (Muumit)
          textSettings.letterCase = ItemCase.LowerSyllabified;
          uiSettings.ShowFeedbackScreen = true;
          uiSettings.instructorType = InstructorType.Pelican;
          //*************Default settings**************
          onlineSettings.allowIngameRegistration = true;
          onlineSettings.AllowLocalMode = false;
          onlineSettings.forceLocalModeOnly = false;
          levelSelection = new Quatevia.levels.LevelSelectionSettings(LevelSelectorType.DESK, levelChooser: new MonilukutaitoLevelChooser());
          playerCreation.askPlayerResearchCode = true;
          playerCreation.PinSettingType = PINType.Default;
          uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
          uiSettings.showStickerBook = false;
          uiSettings.showIdInPlayerSelectorIfSameNames = true;
          rewardSettings.defaultReward = RewardType.None;
          //*************Default settings**************
          logging.fullLogs = true;
          logging.sendLogs = true;
          playerCreation.validatePlayerCode = false;
          generalSettings.defaultSoundFolder = "sound/kirjain-aanne";
          break;
        // Unlike the other two test editions it allows local mode, disallows registration, rewards
        // coins and does not set sendLogs.
        case GameID.TestMuumit2://Test monitaito (Muumit)
          textSettings.letterCase = ItemCase.LowerSyllabified;
          uiSettings.ShowFeedbackScreen = true;
          uiSettings.instructorType = InstructorType.Pelican;
          //*************Default settings**************
          onlineSettings.allowIngameRegistration = false;
          onlineSettings.AllowLocalMode = true;
          onlineSettings.forceLocalModeOnly = false;
          levelSelection = new Quatevia.levels.LevelSelectionSettings(LevelSelectorType.DESK);
          playerCreation.askPlayerResearchCode = true;
          playerCreation.PinSettingType = PINType.Default;
          uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
          rewardSettings.defaultReward = RewardType.Coins;
          //*************Default settings**************
          logging.fullLogs = true;
          generalSettings.defaultSoundFolder = "sound/kirjain-aanne";
          break;
        // Shared base with a LIST selector and a 360-day expiration; AWSIsland then replaces both
        // and adds a 1200 maximum session time plus its own research, sound and card values, while
        // AWSBaloons keeps the base.
        case GameID.AWSBaloons:
        case GameID.AWSIsland:
          textSettings.letterCase = ItemCase.LowerSyllabified;
          uiSettings.ShowFeedbackScreen = false;
          // Ekapeli Suomi settings
          levelSelection = new Quatevia.levels.LevelSelectionSettings(LevelSelectorType.LIST);
          rewardSettings.defaultReward = RewardType.CollectCoins;
          generalSettings.expirationDays = 360;
          logging.fullLogs = true;
          logging.sendLogs = true;
          shopSettings.priceSystem = ShopSettings.ShopPriceType.Adaptive;
          adventureMapSettings.CollectibleGemsMultiplier = 1f;
          shopSettings.progressType = ShopSettings.ProgressType.RandomAndFull;
          uiSettings.askForParentalGate = true;
          //*************Default settings**************
          if (gameID == GameID.AWSIsland)
          {
            levelSelection = new Quatevia.levels.LevelSelectionSettings(LevelSelectorType.STARS);
            generalSettings.expirationDays = -1;
            generalSettings.maxSessionTime = 1200f;
            //*************TEST PLAYERS SETTINGS*************
            playerCreation.askPlayerResearchCode = true;
            playerCreation.validatePlayerCode = false;
            //*************TEST PLAYERS SETTINGS*************
            shopSettings.priceSystem = ShopSettings.ShopPriceType.Adaptive;
            shopSettings.progressType = ShopSettings.ProgressType.RandomAndFull;
            generalSettings.SessionLevelTimeSeconds = 600;
            researchSettings = new ResearchSettings
            {
              limitExtraActivitySeconds = 180f
            };
            soundSettings.DefaultMusicVolume = 0.5f;
            soundSettings.DefaultEffectsVolume = 0.5f;
            cardSettings.availableCardCategories &= ~CardCategory.ABC_CURRENT;
            cardSettings.availableCardCategories &= ~CardCategory.ABC_LEARNED;
          }
          break;
        // Its ADVENTURE_MAP selector and research-code prompt would make the level queue editable
        // in the block after the switch, which turns it back off for this edition alone.
        case GameID.AWSIslandSE://Ekapeli Suomi
          textSettings.letterCase = ItemCase.LowerSyllabified;
          uiSettings.ShowFeedbackScreen = false;
          // Ekapeli Suomi settings
          rewardSettings.defaultReward = RewardType.CollectCoins;

          //*************Default settings**************
          generalSettings.expirationDays = -1;
          onlineSettings.allowIngameRegistration = true;
          onlineSettings.AllowLocalMode = true;
          onlineSettings.forceLocalModeOnly = false;
          logging.miniLogs = true;
          logging.fullLogs = true;
          logging.sendLogsAfterEachLevel = true;
          logging.sendLogs = true;
          shopSettings.priceSystem = ShopSettings.ShopPriceType.Adaptive;
          shopSettings.progressType = ShopSettings.ProgressType.RandomAndFull;
          uiSettings.askForParentalGate = true;
          playerCreation.PinSettingType = PINType.HousePassCode;
          playerCreation.askPlayerResearchCode = true;
          playerCreation.validatePlayerCode = true;
          soundSettings.DefaultMusicVolume = 0.5f;
          soundSettings.DefaultEffectsVolume = 0.5f;
          cardSettings.availableCardCategories &= ~CardCategory.ABC_CURRENT;
          cardSettings.availableCardCategories &= ~CardCategory.ABC_LEARNED;
          cardSettings.availableCardCategories |= CardCategory.PETS;
          rewardSettings.levelSummary = LevelSummaryType.Stars;
          rewardSettings.hideLevelSummaryDetails = true;
          ReadAllLevelChooser readAllLevelChooser = new ReadAllLevelChooser();
          readAllLevelChooser.GiveRandomLevelsAtEnd = true;
          readAllLevelChooser.UseCustomPretests = false;
          readAllLevelChooser.GiveRandomLevelsAtEnd = true;
          levelSelection = new Quatevia.levels.LevelSelectionSettings(LevelSelectorType.ADVENTURE_MAP, levelChooser: readAllLevelChooser);
          researchSettings = new ResearchSettings();
          generalSettings.limitExtraActivitySecondsPerLevel = 120f;
          shopSettings.shopPriceMultiplier = 1f;
          rewardSettings.separatePassedAndFailedRewards = true;
          generalSettings.strictLimitExtraActivities = true;
          adventureMapSettings.EnableQuests = false;
          adventureMapSettings.HyphenateConversationTexts = false;
          adventureMapSettings.allowedRandomSpawns.Add("pets");
          adventureMapSettings.CollectibleGemsMultiplier = 1f;
          PlayerStatsProvider = new GraphoLearnPlayerStatsProvider(true, false);
          PlayerStatsProvider.showCorrectPercentageSorting = true;
          PlayerDataProcessor.AddListener(PlayerStatsProvider);
          break;
        // Uses the same ReadAllLevelChooser setup as AWSIslandSE but on a MAP selector, with
        // expirationDays 360 and an unvalidated research code; the block after the switch
        // therefore makes its level queue user-editable.
        case GameID.Milazo:
          textSettings.letterCase = ItemCase.LowerSyllabified;
          uiSettings.ShowFeedbackScreen = false;
          // Ekapeli Suomi settings
          rewardSettings.defaultReward = RewardType.CollectCoins;

          //*************Default settings**************
          generalSettings.expirationDays = 360;
          uiSettings.instructorType = InstructorType.Starling;

          onlineSettings.allowIngameRegistration = true;
          onlineSettings.AllowLocalMode = true;
          onlineSettings.forceLocalModeOnly = false;
          logging.miniLogs = true;
          logging.fullLogs = true;
          logging.sendLogsAfterEachLevel = true;
          logging.sendLogs = true;
          rewardSettings.levelSummary = LevelSummaryType.Stars;
          rewardSettings.hideLevelSummaryDetails = true;
          ReadAllLevelChooser milazoLevelChooser = new ReadAllLevelChooser();
          milazoLevelChooser.GiveRandomLevelsAtEnd = true;
          milazoLevelChooser.UseCustomPretests = false;
          milazoLevelChooser.GiveRandomLevelsAtEnd = true;
          levelSelection = new Quatevia.levels.LevelSelectionSettings(LevelSelectorType.MAP, levelChooser: milazoLevelChooser);
          shopSettings.priceSystem = ShopSettings.ShopPriceType.Adaptive;
          adventureMapSettings.CollectibleGemsMultiplier = 1f;
          shopSettings.progressType = ShopSettings.ProgressType.RandomAndFull;
          uiSettings.askForParentalGate = true;
          playerCreation.askPlayerResearchCode = true;
          playerCreation.validatePlayerCode = false;
          soundSettings.DefaultMusicVolume = 0.5f;
          soundSettings.DefaultEffectsVolume = 0.5f;
          rewardSettings.separatePassedAndFailedRewards = true;
          cardSettings.availableCardCategories &= ~CardCategory.ABC_LEARNED;
          PlayerStatsProvider = new GraphoLearnPlayerStatsProvider(true, false);
          PlayerStatsProvider.showCorrectPercentageSorting = true;
          PlayerDataProcessor.AddListener(PlayerStatsProvider);
          break;
        // Unknown IDs only log an error: every settings object keeps its default, no stats
        // provider is set, no listener is added, and the block after the switch still runs on
        // those defaults.
        default:
          Debug.LogError("No settings for GameID " + gameID);
          break;
      }


      //*************MODIFY DEFAULT VALUES FOR ALL GAMES*************
      if (shopSettings.shopSystem == ShopSettings.ShopSystemType.MultipleShops)
        adventureMapSettings.allowedRandomSpawns.Add("multiple shops");
      // The block after the switch runs for every edition, the default case included, and reads
      // final per-edition values, so it must stay after the switch. Only the NoRewards editions
      // turn useStickerBook off, so they alone skip this spawn.
      if (rewardSettings.useStickerBook)
        adventureMapSettings.allowedRandomSpawns.Add("stickerbook");

      // An editable level queue needs both a research-code prompt and a MAP, ADVENTURE_MAP or DESK
      // selector. For example TaitoLibrary (prompt, DESK) gets true, while Innovation (prompt,
      // STARS) and Grimaki (no prompt) keep the UISettings default; only AWSIslandSE is set false
      // here.
      if (playerCreation.askPlayerResearchCode)
      {
        if (levelSelection.levelSelector == LevelSelectorType.ADVENTURE_MAP || levelSelection.levelSelector == LevelSelectorType.MAP || levelSelection.levelSelector == LevelSelectorType.DESK)
        {
          uiSettings.userEditableLevelQueue = true;
        }

        // Must come after the selector check so it overrides the true that check just set.
        if (gameID == GameID.AWSIslandSE)
        {
          uiSettings.userEditableLevelQueue = false;
        }
      }
      // Every edition gets exactly one of these two card ID lists blacklisted; Grimaki also
      // blacklisted its own ID inside its case.
      if (gameID == GameID.SpelSwedishLibrary5 || gameID == GameID.Esiopetus5Library || gameID == GameID.SpelSwedishLibraryAWS)
      {
        cardSettings.BlacklistCardIDs(new int[] { 21630807, -975103854 });
      }
      else
      {
        cardSettings.BlacklistCardIDs(new int[] { -1402769698, 1148523824 });
      }
    }
  }
}
