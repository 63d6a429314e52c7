/*
 * How a level's summary is shown, and which kind of reward follows it.
 */
using UnityEngine;
using QuateVia.levels;
using QuateVia.ingame;
using QuateVia.adaptation;
using QuateVia.adaptation.dimension;
using Localization;

namespace QuateVia.game.Reward {
    public enum LevelSummaryType {
        None, Stars, CorrectAndWrong, StarsWithAvatar
    }

    public enum RewardType {
        GameDefault, None, Story, Coins, CollectCoins, StickerBook, ConstantCoins
    }
}
