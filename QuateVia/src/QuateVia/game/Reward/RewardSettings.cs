/*
 * Holds reward and level-summary options with plain defaults: no default reward, coin multiplier
 * 1, five constant coins, sticker book on and three stars at most, plus assembly-settable summary
 * flags.
 */
namespace QuateVia.game.Reward {
    
    public class RewardSettings {

        public bool showFireworksReward { get; internal set; }

        public LevelSummaryType levelSummary { get; internal set; }

        public RewardType defaultReward = RewardType.None;

        public float rewardCoinMultiplier = 1f;

        public int constantCoinsRewardAmount = 5;

        public bool hideLevelSummaryDetails{ get; internal set; }

        public bool hideLevelSummaryPercent = false;
        
        public bool separatePassedAndFailedRewards{ get; internal set; }

        public bool useStickerBook = true;

        public int maxStarsForLevel = 3;
    }
}
