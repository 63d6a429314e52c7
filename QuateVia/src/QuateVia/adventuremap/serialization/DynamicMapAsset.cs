using UnityEngine;

namespace QuateVia.adventuremap.serialization
{
	/// <summary>
	/// Serialized asset item for assets defined with the <see cref="DynamicMapAssets"/> class.
	/// </summary>
	[System.Serializable]
	class DynamicMapAsset
	{
		/// <summary>
		/// Stored in save data; changing it breaks lookups from existing saves.
		/// </summary>
		[SerializeField, Tooltip("Asset ID in saved data. Do not change to keep saves compatible!")]
		internal string assetID;
		[Tooltip("Asset prefab")]
		[SerializeField] internal GameObject assetPrefab;
	}
}
