/*
 * Records which card prefab IDs the player owns, each with its category flags, and converts that
 * record to bytes and back for storage. AddCard and Deserialize fill the same dictionary.
 * GetCardsOfCategory filters that dictionary by flags and fetches full card data from
 * CardsMap.Instance. The byte layout is a version byte, an entry count, then an ID int and a
 * category int per card, and Deserialize reads them in that same order.
 */
using System.Collections.Generic;
using System.IO;
using QuateVia.game;
using QuateVia.GraphoTools.serialization;

namespace QuateVia
{
    /// <summary>
    /// The cards (rewards: wearables, pets, ...) a player owns, by prefab ID and category. Kept
    /// in the player's progress under ProgressID.playerInventory.
    /// </summary>
    public class PlayerInventory : IGraphoSerializable
    {
        private const byte VERSION = 1;

        /// <summary>
        /// Keyed by prefab ID, so each card is held once; adding an ID again replaces its stored
        /// category.
        /// </summary>
        private readonly Dictionary<int, CardCategory> cards = new Dictionary<int, CardCategory>();

        public void AddCard(CardInfo card)
        {
            cards[card.prefabID] = card.cardCategory;
        }

        public bool HasCard(int prefabID)
        {
            return cards.ContainsKey(prefabID);
        }

        /// <summary>
        /// The owned cards whose category has all the flags of the given one, as the cards map
        /// describes them.
        /// </summary>
        public List<CardInfo> GetCardsOfCategory(CardCategory category)
        {
            List<CardInfo> result = new List<CardInfo>();
            foreach (KeyValuePair<int, CardCategory> card in cards)
            {
                // Every flag in the query must be set on the card: with a card value of 3, a query
                // of 1 or 2 matches but 4 gives 3 & 4 = 0 and does not; a query of 0 matches every
                // card.
                if ((card.Value & category) == category)
                {
                    result.Add(CardsMap.Instance.GetCardInfo(card.Key));
                }
            }
            return result;
        }

        public GraphoSerializableID GetSerializableID()
        {
            return GraphoSerializableID.PlayerInventory;
        }

        public byte[] Serialize()
        {
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(VERSION);
                // The count goes first so Deserialize knows how many ID and category pairs follow.
                writer.Write(cards.Count);
                foreach (KeyValuePair<int, CardCategory> card in cards)
                {
                    writer.Write(card.Key);
                    writer.Write((int)card.Value);
                }
                // Flushing pushes anything buffered in the writer into the stream before its bytes
                // are copied out.
                writer.Flush();
                return stream.ToArray();
            }
        }

        public void Deserialize(byte[] bytes)
        {
            // Clearing first makes the loaded data replace the current cards rather than merge
            // with them.
            cards.Clear();
            using (BinaryReader reader = new BinaryReader(new MemoryStream(bytes)))
            {
                // The version byte is read only to move past it; its value is not checked.
                reader.ReadByte();
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    int prefabID = reader.ReadInt32();
                    cards[prefabID] = (CardCategory)reader.ReadInt32();
                }
            }
        }
    }
}
