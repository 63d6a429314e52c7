/// <summary>
/// Tutorial keys stored as explicit byte values with NONE as 0, so adding a member never renumbers
/// an existing one.
/// </summary>
public enum TutorialKey : byte {
    NONE = 0,
    FirstColorUnlock = 1,
    FirstUsableAcquired = 2,
    FirstWearableAcquired = 4,
    PlayerInventory = 5,
    PlayerAvatarMenu = 6,
    Shop = 7,
    StickerBook = 8,
    ColorsButton = 9,
    TreasureChest = 10,
    StickerShop = 11,
    StickerBookNewPage = 12,
    LevelButton = 13,
    StreamButton = 14,
    EquipToggle = 15,
    FirstPetAcquired = 16,
    PlayerPetsButton = 17
}
