/*
 * Byte-sized type tags for serialized values, and IDs for objects that serialize themselves
 * through IGraphoSerializable's Serialize and Deserialize.
 */
namespace QuateVia.GraphoTools.serialization
{
    /**
	 * The possible types for serialized objects.
	 */
	public enum DataType : byte {
		BYTE = 1,
		BOOL = 2,
		INT = 3,
		FLOAT = 4,
		DOUBLE = 5,
		STRING = 6,
		CUSTOM = 7,
		LIST = 8,
		DICTIONARY = 9,
		SHORT = 10,
		LONG = 11,
		ZALNENOR_SERIALIZABLE = 12,
		PROTOBUF = 13,
		RAW_BYTES = 14,
		ARRAY = 15,
		ENUM = 16,
		OTHER_OBJECT = 127
	}

	/// <summary>
	/// Each ID is set explicitly, so a new member can be added without changing the byte of an
	/// existing one; Player is 3.
	/// </summary>
	public enum GraphoSerializableID : byte {
		PlayerInventory = 1,
		ShopInventoryProgress = 2,
		Player = 3,
		PlayerProgress = 4,
        AnalysisData = 6,
		AvatarSettings = 7,
		PlayedLevels = 8,
		StickerBook = 9,
		PlayerGroup = 10,
		PlayerProgressOverview = 11,
		PlayerAlerts = 12,
		AdventureState = 13
	}

	public interface IGraphoSerializable {
		GraphoSerializableID GetSerializableID();

		byte[] Serialize();
		void Deserialize(byte[] bytes);
	}
}
