using System.IO;
using UnityEngine;

namespace QuateVia.adventuremap.serialization
{
	/// <summary>
	/// Map object made while playing (spawned level nodes, random spawns, the pet). The map saves
	/// which prefab it came from and under which map object it hangs, and makes it again on load.
	/// </summary>
	public class DynamicMapObject : SaveableMapObject
	{
		/// <summary>
		/// The prefab this object was made from: a prefab of the map (its name) or a Resources path.
		/// </summary>
		[Tooltip("Prefab the object is recreated from when the map loads.")]
		public string prefabPath;

		internal override MapObjectType ObjectType
		{
			get { return MapObjectType.Dynamic; }
		}

		/// <summary>
		/// ID of the map object this one hangs under; zero for the map itself.
		/// </summary>
		internal int ParentObjectID
		{
			get
			{
				Transform parent = transform.parent;
				var holder = parent != null ? parent.GetComponentInParent<IdentifiableMapObject>(true) : null;
				return holder != null ? holder.mapObjectID : 0;
			}
		}

		/// <summary>
		/// Copies the prefab into the map as a dynamic object with a fresh ID. The prefab's name is
		/// kept as its path unless the prefab names one.
		/// </summary>
		public static GameObject InstantiatePrefab(GameObject prefab, AdventureMap map)
		{
			if (prefab == null)
			{
				throw new System.ArgumentNullException("prefab");
			}
			GameObject clone = Instantiate(prefab, map.transform, false);
			clone.name = prefab.name;
			var dynamicObject = clone.GetComponent<DynamicMapObject>();
			if (dynamicObject == null)
			{
				dynamicObject = clone.AddComponent<DynamicMapObject>();
			}
			if (string.IsNullOrEmpty(dynamicObject.prefabPath))
			{
				dynamicObject.prefabPath = prefab.name;
			}
			map.AssignNewID(dynamicObject);
			return clone;
		}

		/// <summary>
		/// Removes a dynamic object from its map for good and destroys it.
		/// </summary>
		public static void DestroyDynamic(GameObject gameObject)
		{
			if (gameObject == null) { return; }
			var mapObject = gameObject.GetComponent<IdentifiableMapObject>();
			if (mapObject != null && mapObject.ParentMap != null)
			{
				mapObject.ParentMap.DeleteMapObject(mapObject.mapObjectID);
			}
			Destroy(gameObject);
		}

		internal override void WriteState(BinaryWriter writer)
		{
			writer.Write(prefabPath ?? string.Empty);
			writer.Write(ParentObjectID);
			base.WriteState(writer);
		}
	}
}
