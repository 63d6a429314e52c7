using UnityEngine;

namespace QuateVia
{
	/// <summary>
	/// A prefab known by a number (its prefabID), as saved data refers to it (wearable items,
	/// colours, cards).
	/// </summary>
	public class MappedPrefab : MonoBehaviour
	{
		[Tooltip("ID of the prefab in saved data. Do not change to keep saves compatible!")]
		public int prefabID;
	}
}
