using System;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.adaptation.dimension;
using QuateVia.game;
using QuateVia.ingame;
using UnityEngine;

namespace QuateVia.player {
    /// <summary>
    /// Enum for differentiating the significance of certain data changes. Used to determine safe times for saving to server.
    /// </summary>
    public enum DataChangeImportance {
        /// <summary>
        /// Critical and Normal changes can lead to a save to the server. DoesNotTriggerSaveToServer
        /// changes do not.
        /// </summary>
        Critical, Normal, DoesNotTriggerSaveToServer
    }

    /// <summary>
    /// Currently supported genders
    /// </summary>
    [Serializable]
    public enum Gender : byte {
        /// <summary>
        /// Stored as a byte. The member boy is 0, so an unset gender reads as boy.
        /// </summary>
        boy = 0,
        girl = 1
    }

    public enum PINType {
        /// <summary>
        /// None is -1, so a default-initialized value is Default, not None.
        /// </summary>
        None = -1,
        Default = 0,
        HousePassCode = 1
    }

    /// <summary>
    /// Ids for progresses saved by Player class
    /// 
    /// Note: changing progress id causes some previously saved progress being lost for everyone! All id changes and modifications should be documented to avoid mistakes.
    /// If list size overflows be sure to change file version
    /// 
    /// ABSOLUTELY DO NOT CHANGE BLOCK SIZES (255 is maximum block size)
    /// </summary>
    [Serializable]
    public enum ProgressID : ushort { // For this enum, use ushort if its maximum value exceeds 255
        // Changing above enum value causes arbitrary changes to existing save files. Do not change keys or enum values.
        itemCase = 1, // List<ContentGameData>

        /// <summary>
        /// Each id keys one saved value. The trailing comment names the type expected under that id
        /// when loading.
        /// </summary>
        levelQueue = 2, // List<string>

        lastAssessment = 3, // DateTime

        disallowedLevels = 4, // HashSet<string>
        
        helpPlayed = 5, // Bool

        /// <summary>
        /// Obsolete ids stay declared so that new progress does not reuse their numbers.
        /// </summary>
        [Obsolete] rewardLevels = 6, // RewardLevels

        [Obsolete] taskCoinCount = 7, // Int

        flowGameProgress = 8, // FlowGameProgress

        starGameProgress = 9, // List<bool>
        starGamePatterId = 10, // int

        mapScreenProgress = 11, // int
        mapScreenPlayerPosition = 12, // MapScreenPosition

        playerInventory = 13, // PlayerInventory

        unlockedHairColors = 14, // bool[]
        unlockedClothesColors = 15, // bool[]

        levelsPlayedWhenVisitedShopScreen = 16, // int

        avatarScalerData = 17, // AvatarScalerData

        /// <summary>
        /// Both shop screen ids are superseded by shopProgressData (27) but keep their numbers for
        /// existing saves.
        /// </summary>
        [Obsolete("Use shopProgressData instead!")]
        shopScreenProgress = 18, // int
        [Obsolete("Use shopProgressData instead!")]
        playersShopScreenProgress = 19, // UserProgress

        levelsPlayedBeforeShowingNextShopScreen = 20, // int

        adaptationItemKnowledgeLimit = 21, // Dictionary<String,int>

        adaptationTrigger = 22, // Bool

        stickerBook = 23, // StickerBook
        hasPlayed = 24, // Bool
        pendingCoins = 25, //Int
        gameFinished = 26, // Bool
        shopProgressData = 27, // ShopInventoryProgress
        treasureChest = 28, // bool
        playerPicture = 29, // Texture2D
        playerPictureTimeStamp = 30, // int

        letterCase = 31, // LetterSetData

        playerTutorial = 32, // TutorialProgress
        
        /// <see cref="EkapeliAlkuWordAdaptation"></see>
        EkapeliAlkuWordAdaptationIndex = 33, // int
        SeenDemosCount = 34, // int
        readingLevelSetting = 35, // ReadingLevelSetting
        
        /// <see cref="EkapeliAlkuWordAdaptation"></see>
        EkapeliAlkuWordAdaptationDistractorCount = 36, // int
        AdaptiveReadingSpeed = 37, // int

        /// <summary>
        /// User choice on EkapeliMaahanmuuttaja (Refugee version of Ekapeli) which content langauge is chosen and whether to apply hyphenation for words or not
        /// </summary>
        /// <see cref="EkapeliMaahanmuuttajaLevelChooser"/>
        EkapeliMaahanmuuttajaContentLanguage = 38, // EkapeliMaahanmuuttajaLanguageSettings

        LevelToBeRemovedFromQueue = 39, // string
        MapHasQueuedLevel = 40, // string

        AuditoryDurationAnswerHistory = 41, // AuditoryDurationLevel

        FreestyleFormingProgress = 42,
        LevelSelectorShouldResetLevels = 43, // bool

        DimensionOn = 44, // Dictionary <string, bool>

        LevelsFile = 45, // string    -- levels file currently in use. If none is saved, use default

        /// <summary>
        /// The value is in seconds.
        /// </summary>
        extraActivityTimeRemaining = 46, // int (seconds)
        AuditoryDurationWritingAdaptationIndex = 47, // int

        AdventureState = 48,            // Adventure state per user

        AdventureMapSaves = 49,         // All adventure maps per user

        ShopAvailableInventories = 50, // files that have been made available for player to buy

        TempleGameDifficultyProgress = 51, // TempleGameDifficultyProgress

        PictureLocationGameIndex = 52, // int
        syllablesEnabledSetting = 53, // bool 
        adventureMapEnabledSetting = 54,
        AdventureQuestState = 55, // adventure quest state per user
        FlashingWordsProgress = 56, // FlashingWordsProgress

        showAdventureMapGuideArrowsSetting = 57,
        /// <summary>
        /// Replaced by shownLevelFeedback (71). Number 58 stays reserved.
        /// </summary>
        [Obsolete] shownLevelFeedbackBroken = 58, // replaced by 71

        SoundAssemblyProgress = 59,// sound assembly

        seenPricesInShop = 60, // Dictionary<int, bool>

        score = 61, // player score

        PlayerCurrentPetID = 62, // id of the current pet
        CollectiblesFromMap = 63, // amount of collectibles in the current map node for storing novelty status
        HideAndSeekMushroomTalk = 64, // bool
        PlayerCurrentPetAssetID = 65, // asset id of the current pet

        ProgressFeedback = 66, // bool used to tell if progress feedback is enabled or not

        BirdFeathers = 67, // current bird feather count
        LastVisitedStickerBookPage = 68, // int

        AdventureCurrentMapOverride = 69, // int, used to save the sub map where a pet surprise is given

        LevelSetName = 70, // string

        /// <summary>
        /// The highest id is 71. A new id takes the next free number and never reuses one listed
        /// here.
        /// </summary>
        shownLevelFeedback = 71, // string (fixed version of shownLevelFeedbackBroken 58)

    }
} // namespace
