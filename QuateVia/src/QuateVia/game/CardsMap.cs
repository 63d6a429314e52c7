using System.Collections.Generic;
using QuateVia.avatar.items;
using UnityEngine;

namespace QuateVia.game {
    /// <summary>
    /// All reward cards of the game, read from the data file Resources/CardsMap.json (its "cards"
    /// list of CardInfo entries). A card's prefab (Resources/Cards/name, holding its Card and, for
    /// wearables, its WearableItemCard) gets on first use its definition and the wearable items it
    /// stands for.
    /// </summary>
    public class CardsMap : ScriptableObject {
        public const string RESOURCE_NAME = "CardsMap";

        [SerializeField]
        private List<CardInfo> cards = new List<CardInfo>();

        private static CardsMap _instance;
        private Dictionary<int, CardInfo> cardsByID;
        private readonly Dictionary<int, Card> cardPrefabs = new Dictionary<int, Card>();

        public static CardsMap Instance {
            get {
                if (_instance == null)
                {
                    ForceInit();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Loads the cards now (at start-up) rather than on first use.
        /// </summary>
        public static void ForceInit() {
            _instance = Resources.Load<CardsMap>(RESOURCE_NAME);
            if (_instance == null)
            {
                Debug.LogError("Cards map " + RESOURCE_NAME + " not found");
                _instance = CreateInstance<CardsMap>();
            }
            _instance.BuildIndex();
        }

        private void BuildIndex() {
            cardsByID = new Dictionary<int, CardInfo>();
            foreach (CardInfo card in cards)
            {
                if (card.prefabID == 0) { continue; }
                if (cardsByID.ContainsKey(card.prefabID))
                {
                    Debug.LogWarning("Card ID " + card.prefabID + " is listed twice");
                }
                cardsByID[card.prefabID] = card;
            }
        }

        public int Count {
            get { return cardsByID.Count; }
        }

        /// <summary>
        /// The card with the ID, or CardInfo.defaultCard (prefabID 0) when there is none.
        /// </summary>
        public CardInfo GetCardInfo(int prefabID) {
            CardInfo info;
            return cardsByID.TryGetValue(prefabID, out info) ? info : CardInfo.defaultCard;
        }

        /// <summary>
        /// The card with the name (case ignored), or CardInfo.defaultCard.
        /// </summary>
        public CardInfo FindCardInfoByName(string cardName) {
            foreach (CardInfo info in cardsByID.Values)
            {
                if (string.Equals(info.name, cardName, System.StringComparison.OrdinalIgnoreCase))
                {
                    return info;
                }
            }
            return CardInfo.defaultCard;
        }

        /// <summary>
        /// Fills the list (made when null) with the cards this game uses: those of its available
        /// categories that it has not blacklisted.
        /// </summary>
        public void GetFilteredCardInfoList(ref List<CardInfo> list) {
            if (list == null)
            {
                list = new List<CardInfo>();
            }
            list.Clear();
            CardCategory available = GameSettings.cardSettings.availableCardCategories;
            List<int> blacklisted = GameSettings.cardSettings.BlacklistedCardIDs;
            foreach (CardInfo info in cards)
            {
                if (info.prefabID == 0 || (info.cardCategory & available) == 0) { continue; }
                if (blacklisted != null && blacklisted.Contains(info.prefabID)) { continue; }
                list.Add(info);
            }
        }

        /// <summary>
        /// The cards of the map that the inventory holds.
        /// </summary>
        public List<CardInfo> CardsOf(PlayerInventory inventory) {
            var owned = new List<CardInfo>();
            foreach (CardInfo info in cards)
            {
                if (info.prefabID != 0 && inventory.HasCard(info.prefabID))
                {
                    owned.Add(info);
                }
            }
            return owned;
        }

        public Card GetCard(int prefabID) {
            CardInfo info = GetCardInfo(prefabID);
            return info.prefabID != 0 ? GetCard(info) : null;
        }

        /// <summary>
        /// The card's prefab, made the first time it is asked for.
        /// </summary>
        public Card GetCard(CardInfo info) {
            Card card;
            if (cardPrefabs.TryGetValue(info.prefabID, out card) && card != null)
            {
                return card;
            }

            GameObject prefab = Resources.Load<GameObject>("Cards/" + info.name);
            card = prefab.GetComponent<Card>();
            card.Info = info;
            prefab.name = info.name;

            if ((info.cardCategory & CardCategory.WEARABLE) != 0 && info.itemIDs != null)
            {
                var wearableCard = prefab.GetComponent<WearableItemCard>();
                var items = new List<WearableItem>();
                foreach (int itemID in info.itemIDs)
                {
                    GameObject itemPrefab = WearableItems.Instance.GetPrefab(itemID);
                    if (itemPrefab != null)
                    {
                        items.Add(itemPrefab.GetComponent<WearableItem>());
                    }
                }
                wearableCard.itemDefinitions = items.ToArray();
            }

            cardPrefabs[info.prefabID] = card;
            return card;
        }
    }
}
