using UnityEngine;
using QuateVia.game;

namespace QuateVia.adventuremap.serialization
{
	/// <summary>
	/// Class for defining map assets that need to have unique ID. Instantiated assets can be serialized in
	/// the AdventureState, assets assigned here can be used through the game.
	/// </summary>
	[CreateAssetMenu(menuName = "Adventure Map/Dynamic Map Assets")]
	public class DynamicMapAssets : ScriptableObject
	{
		/// <summary>
		/// Table of asset ID to prefab entries. IDs should be unique, since lookups return the
		/// first match.
		/// </summary>
		[SerializeField]
		private DynamicMapAsset[] assets;

		/// <summary>
		/// Fetch asset prefab by asset ID. Uses the <see cref="DynamicMapAsset.assetID"/> field as ID.
		/// </summary>
		public GameObject GetAsset(string assetID)
		{
			if (string.IsNullOrEmpty(assetID))
				throw new System.ArgumentNullException("assetID", "Cannot be empty/null!");

			if (assets == null || assets.Length <= 0) return null;

			var overridePrefab = CheckPrefabOverride(assetID);
			if (overridePrefab != null) return overridePrefab;

			foreach (var da in assets)
			{
				if (da.assetID == assetID)
					return da.assetPrefab;
			}

			return null;
		}

		/// <summary>
		/// The map argument is not used. An override resource, if one loads, replaces the given
		/// prefab.
		/// </summary>
		public GameObject InstantiateDynamicPrefab(GameObject prefab, string prefabID, AdventureMap map)
		{
			var overridePrefab = CheckPrefabOverride(prefabID);
			if (overridePrefab != null)
				prefab = overridePrefab;

			return Instantiate(prefab);
		}

		/// <summary>
		/// Returns null when no override exists or its resource fails to load. A failed load is
		/// logged, and the caller then uses the normal prefab.
		/// </summary>
		private static GameObject CheckPrefabOverride(string prefabID)
		{
			if (GameSettings.adventureMapSettings.PrefabOverride != null)
			{
				string overrideResource = null;
				if (GameSettings.adventureMapSettings.PrefabOverride.TryGetValue(prefabID, out overrideResource))
				{
					var prefab = Resources.Load<GameObject>(overrideResource);

					if (prefab != null)
						return prefab;

					Debug.LogError("Could not load override resource: " + prefabID + " maps to missing resource " + overrideResource);
				}
			}

			return null;
		}

		/// <summary>
		/// Get asset ID from an asset prefab.
		/// </summary>
		public string GetAssetID(GameObject assetPrefab)
		{
			if (assetPrefab == null)
				throw new System.ArgumentNullException("assetPrefab", "Asset can't be null!");

			if (assets == null || assets.Length <= 0) return string.Empty;

			foreach (var da in assets)
			{
				if (da.assetPrefab == assetPrefab)
					return da.assetID;
			}

			return string.Empty;
		}
	}
}
