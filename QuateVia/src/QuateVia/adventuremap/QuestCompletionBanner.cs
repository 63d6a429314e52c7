/*
 * Shows one quest completion banner through a static Open call, loading its prefab from Resources
 * on first use.
 */
using UnityEngine;

namespace QuateVia.adventuremap
{
	public class QuestCompletionBanner : AnimatedBannerPopup
	{
		private static QuestCompletionBanner _instance;

		protected override void Awake()
		{
			base.Awake();
			// Registers the live banner so later Open calls reuse it instead of loading the prefab
			// again.
			_instance = this;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			_instance = null;
		}

		public static void Open(float bannerDelay, QuestAsset.QuestRewardType rewardType)
		{
			if (_instance == null)
			{
				Resources.LoadAsync<GameObject>("QuestCompletionBanner").completed += prefab =>
					{
						GameObject inst = Instantiate(((ResourceRequest)prefab).asset as GameObject);
						// The _instance check relies on Instantiate having run Awake on the new
						// banner.
						if (inst == null || _instance == null)
						{
							Debug.LogError("Failed to load quest completion banner!");
							return;
						}
						
						inst.SetActive(false);
						_instance.OpenInternal(bannerDelay, rewardType);
					};
			}
			else
			{
				_instance.OpenInternal(bannerDelay, rewardType);
			}
		}

		public void OpenInternal(float bannerDelay, QuestAsset.QuestRewardType rewardType)
		{
			Open(bannerDelay);
		}

		public override void Close()
		{
			// Each close adds 5000 points before the base close runs.
			PointsCounter.Increase(5000);
			base.Close();
		}
	}
}
