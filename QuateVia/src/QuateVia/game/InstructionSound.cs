/*
 * Names the instruction sounds, with UNDETERMINED as 0 and each later member one higher.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.game {
	public enum InstructionSound {UNDETERMINED, welcome, DeskSelectorHelp, canStart, writename, entergame, choosecharacter, newcharacter, playerNotFound, playersWithSameName, headphones, skipWithArrow, choosecorrect,
		wordFormCorrect,WFCorrectWordWas,WFButYouWrote,WFNotQuite, mathFormCorrect,mathFormWrong,notQuite,
		CoinReward1, CoinReward2, CoinReward3, ChooseRewardLevel, RewardShopShown, RewardShopIntro, placeanimal,
		stickers1, stickers2, stickers3, stickers4, stickers5, stickers6, stickers7,
		/// <summary>
		/// number_0 to number_20 are consecutive, so number_0 + n gives number_n; number_0 is 34,
		/// so number_5 is 39.
		/// </summary>
		number_0, number_1, number_2, number_3, number_4, number_5, number_6, number_7, number_8, number_9, number_10, number_11, number_12, number_13, number_14, number_15, number_16, number_17, number_18, number_19, number_20,
		PlayerPassCode
    };
}
