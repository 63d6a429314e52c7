using QuateVia.adventuremap;
using QuateVia.game;
using UnityEngine;

namespace QuateVia
{
	/// <summary>
	/// A reward card (wearable, pet, map card, ...) as a prefab: its definition from the cards map,
	/// its picture and, for cards that do something, its behaviour component.
	/// </summary>
	public class Card : MappedPrefab
	{
		[SerializeField]
		private Sprite picture;

		[Tooltip("Shown instead of the picture when set (e.g. a pet's portrait).")]
		public Sprite overridePicture;

		[SerializeField]
		private CardInfo info;

		/// <summary>
		/// The card's definition; setting it also sets the prefab ID.
		/// </summary>
		public CardInfo Info
		{
			get { return info; }
			set
			{
				info = value;
				prefabID = value.prefabID;
			}
		}

		public CardCategory Category
		{
			get { return info.cardCategory; }
		}

		/// <summary>
		/// What the card does when used (a map card's BaseMapCardBehaviour), or null.
		/// </summary>
		public MonoBehaviour CardBehaviour
		{
			get { return GetComponent<BaseMapCardBehaviour>(); }
		}

		/// <summary>
		/// The card's picture, or the override picture when set; loaded from "Cards/Pictures/name"
		/// the first time when none is set.
		/// </summary>
		public Sprite GetPictureOrOverride()
		{
			if (overridePicture != null)
			{
				return overridePicture;
			}
			if (picture == null && !string.IsNullOrEmpty(info.name))
			{
				picture = Resources.Load<Sprite>("Cards/Pictures/" + info.name);
			}
			return picture;
		}

		/// <summary>
		/// Whether the card can be used here and now: never when the game or map blacklists it;
		/// map cards only on the adventure map; inventory cards always; others (worn or kept) not.
		/// </summary>
		public bool CanUse()
		{
			if (AdventureMapLevelSelector.IsCardBlacklisted(info.prefabID)) { return false; }
			var blacklisted = GameSettings.cardSettings.BlacklistedCardIDs;
			if (blacklisted != null && blacklisted.Contains(info.prefabID)) { return false; }

			if ((Category & CardCategory.MAP) != 0)
			{
				return AdventureMapLevelSelector.HasInstance;
			}
			return (Category & CardCategory.INVENTORY) != 0;
		}

		public override string ToString()
		{
			return info.ToString();
		}
	}
}
