using System;

namespace QuateVia
{
	/// <summary>
	/// Definition of a reward card as the cards map lists it: its ID (prefabID), name, category,
	/// price and the items it stands for (wearable item IDs, colour IDs or a pet asset ID). A
	/// prefabID of 0 (defaultCard) means no card.
	/// </summary>
	[Serializable]
	public struct CardInfo
	{
		public static readonly CardInfo defaultCard = new CardInfo();

		public int prefabID;
		public string name;
		public CardCategory cardCategory;
		public CardFeature features;
		public int price;
		public CardPriceCategory priceCategory;
		public CardPermanentType permanentType;

		/// <summary>
		/// Wearable item IDs of a wearable card, colour IDs of a colour card, the pet asset ID of a
		/// pet card.
		/// </summary>
		public int[] itemIDs;

		public bool HasFeature(CardFeature feature)
		{
			return (features & feature) == feature;
		}

		public override string ToString()
		{
			return name + " (" + prefabID + ", " + cardCategory + ")";
		}
	}
}
