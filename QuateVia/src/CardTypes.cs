/*
 * Enums that classify cards: two bit-flag sets for category and feature, plus permanence and price
 * tiers. Flags combine with |, so INVENTORY | WEARABLE is 8 | 16 = 24.
 */
using System;

[Flags]
public enum CardCategory {
    MAP = 1 << 0,
    INGAME = 1 << 1,
    USE_ON_ACQUIRE = 1 << 2,
    INVENTORY = 1 << 3,
    WEARABLE = 1 << 4,
    PETS = 1 << 5,
    ABC_CURRENT = 1 << 6,
    ABC_LEARNED = 1 << 7,
    randomChallenge = 1 << 8,
    NONE = 0,
    /// <summary>
    /// ~0 sets all 32 bits, so it contains every named category.
    /// </summary>
    ALL = ~0
}

[Flags]
public enum CardFeature {
    AvatarColorUnlock = 1 << 0,
    AvatarScaler = 1 << 1,
    AvatarHair = 1 << 2,
    AvatarClothing = 1 << 3,
    AvatarClothingHead = 1 << 4,
    AvatarClothingTorso = 1 << 5,
    AvatarClothingHands = 1 << 6,
    AvatarClothingLegs = 1 << 7,
    AvatarClothingFeet = 1 << 8,
    AvatarWearableItem = 1 << 9,
    CosmeticFluff = 1 << 10,
    PossibleReward = 1 << 11,
    MapExtra = 1 << 12,
    NotForSale = 1 << 15,
    Colorable = 1 << 16,
    ALL = ~0
}

public enum CardPermanentType {
    NOT_PERMANENT = 0,
    PERMANENT = 1,
    PERMANENT_HIDDEN = 2
}

public enum CardPriceCategory {
    NONE = 0,
    /// <summary>
    /// Price tiers carry spaced values from 5 to 40 instead of counting up from 1.
    /// </summary>
    TRASH = 5,
    LOW = 10,
    NORMAL = 20,
    COOL = 30,
    SUPERCOOL = 40
}
