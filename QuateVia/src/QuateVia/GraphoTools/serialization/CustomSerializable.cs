namespace QuateVia.GraphoTools.serialization
{
	/// <summary>
	/// Objects that write and read their own byte form and report a type id for it.
	/// </summary>
	interface ICustomSerializable {

		/**
		 * Returns object data in byte[].
		 */
		byte[] Serialize();

		/**
		 * Deserializes the given 'data'-byte[] to the object.
		 */
		void Deserialize(byte[] data);

		/**
		 * Returns the identification for the custom serializable object type.
		 */
		CustomSerializationType GetCustomSerializationType();
	}

	/// <summary>
	/// Byte-sized ids with explicit, non-contiguous values, so any new member needs its own unused
	/// value.
	/// </summary>
	public enum CustomSerializationType : byte {
		MAP_LEVEL_HISTORY = 11,
        GRID_COORDINATE = 14
	}

}
