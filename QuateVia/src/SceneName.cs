/// <summary>
/// The scenes a module can be started in. Each member's name is its scene's name:
/// Game.ActivateModule loads the scene called SceneName.X.ToString(). NONE (and its alias none)
/// is the default and names no scene. The last group are the mini-game scenes that
/// GameHandler starts a level in, named as their IngameModule.
/// </summary>
public enum SceneName
{
    NONE = 0,
    none = NONE,

    SponsorScreen,
    Authentication,
    LoginScreen,
    loginMenu,
    UserSelector,
    PlayerSelector,
    PlayerSelectorScene,
    PlayerManager,
    PLAYER_CREATION,
    PlayerInfoEdit,
    MainMenu,
    InfoScreen,
    NAGGING_SCREEN,

    LEVEL_LIST_SELECTOR,
    MAP_LEVEL_SELECTOR,
    STAR_SELECTOR,
    DESK_LEVEL_SELECTOR,
    ADVENTURE_MAP_LEVEL_SELECTOR,
    STICKER_SELECTOR,
    AdventureMap,
    CrystalPath,
    ShopLevel,
    PageLayout,
    PlayPage,

    SoundTest,
    AnalysisDemo,

    level,
    BubbleGame,
    HurdlingGame,
    LetterSoundTest,
    LetterSoundTestGrouped,
    SegmentationTask,
    StoryGame,
    TempleGame,
    BaseWritingGame
}
