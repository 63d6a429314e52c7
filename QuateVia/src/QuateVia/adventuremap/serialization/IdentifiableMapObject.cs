using UnityEngine;

namespace QuateVia.adventuremap.serialization
{
	/// <summary>
	/// Map object with an ID unique within its map. It registers with the map that holds it (or
	/// the current map) when it wakes and leaves it when destroyed, so the map can find it by ID
	/// and save it. An ID of zero means "none": such an object gets a fresh ID on registration.
	/// </summary>
	public class IdentifiableMapObject : MonoBehaviour
	{
		[Tooltip("Unique ID in the map. Zero is replaced with a fresh ID when the object registers.")]
		public int mapObjectID;

		private AdventureMap parentMap;
		private bool registered;

		/// <summary>
		/// The map holding this object: the AdventureMap above it, else the current map. Once
		/// found it is kept, so the object can still leave it while the map is being destroyed.
		/// </summary>
		public AdventureMap ParentMap
		{
			get
			{
				if (ReferenceEquals(parentMap, null))
				{
					parentMap = GetComponentInParent<AdventureMap>(true);
					if (parentMap == null && AdventureMap.HasInstance)
					{
						parentMap = AdventureMap.Instance;
					}
				}
				return parentMap;
			}
		}

		/// <summary>
		/// True while the object is in its map's object list.
		/// </summary>
		public bool IsRegistered
		{
			get { return registered; }
		}

		/// <summary>
		/// Saved type of the object; subclasses that save more return their own.
		/// </summary>
		internal virtual MapObjectType ObjectType
		{
			get { return MapObjectType.Identifiable; }
		}

		protected virtual void Awake()
		{
			RegisterToMap();
		}

		protected virtual void OnDestroy()
		{
			UnregisterFromMap();
		}

		/// <summary>
		/// Adds the object to its map (once). Without a map nothing happens; the map registers
		/// its children itself when it wakes.
		/// </summary>
		internal virtual void RegisterToMap()
		{
			if (registered) { return; }
			AdventureMap map = ParentMap;
			if (map == null) { return; }
			map.RegisterMapObject(this);
			registered = true;
		}

		protected virtual void UnregisterFromMap()
		{
			if (!registered) { return; }
			registered = false;
			if (!ReferenceEquals(parentMap, null))
			{
				parentMap.UnregisterMapObject(this);
			}
		}

		/// <summary>
		/// True for a prefab asset, which is in no scene and so belongs to no live map.
		/// </summary>
		protected bool IsInPrefabEditor()
		{
			return !gameObject.scene.IsValid();
		}

		public override string ToString()
		{
			return name + " (map object " + mapObjectID + ")";
		}
	}
}
