using UnityEngine;

namespace QuateVia.adventuremap.serialization
{
	/// <summary>
	/// A script whose state is saved with the map object (SaveableMapObject) above it. SerializeBytes
	/// may return null when there is nothing to keep; DeserializeBytes is then not called on load.
	/// </summary>
	public abstract class SaveableScript : MonoBehaviour
	{
		public abstract byte[] SerializeBytes();

		public abstract void DeserializeBytes(byte[] bytes);
	}
}
