using System;
using System.Collections.Generic;
using QuateVia.avatar;
using QuateVia.avatar.items;
using UnityEngine;

namespace QuateVia.game {
    /// <summary>
    /// Everything the avatar can wear, read from the data file Resources/WearableItems.json (its
    /// "items" list). GetPrefab gives the item's prefab "WearableItems/name", whose WearableItem
    /// gets the slot it takes, the slots it hides and how it is coloured.
    /// </summary>
    public class WearableItems : ScriptableObject {
        public const string RESOURCE_NAME = "WearableItems";

        /// <summary>
        /// One item as the data file describes it.
        /// </summary>
        [Serializable]
        public class ItemDefinition {
            public int prefabID;
            public string name;
            public AvatarSlot slot;
            public AvatarSlot hideSlots;
            public WearableItem.ShaderColorID shaderColorName;
            public WearableItem.ShaderColorID legacyShaderColorName;
            public bool syncWithAvatarBones;
        }

        [SerializeField]
        private List<ItemDefinition> items = new List<ItemDefinition>();

        private static WearableItems _instance;
        private readonly Dictionary<int, GameObject> prefabs = new Dictionary<int, GameObject>();

        public static WearableItems Instance {
            get {
                if (_instance == null)
                {
                    ForceInit();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Loads the items now (at start-up) rather than on first use.
        /// </summary>
        public static void ForceInit() {
            _instance = Resources.Load<WearableItems>(RESOURCE_NAME);
            if (_instance == null)
            {
                Debug.LogError("Wearable items " + RESOURCE_NAME + " not found");
                _instance = CreateInstance<WearableItems>();
            }
        }

        public IList<ItemDefinition> Items {
            get { return items; }
        }

        /// <summary>
        /// The item's prefab, or null for an unknown ID.
        /// </summary>
        public GameObject GetPrefab(int itemID) {
            GameObject prefab;
            if (prefabs.TryGetValue(itemID, out prefab) && prefab != null)
            {
                return prefab;
            }
            ItemDefinition definition = items.Find(i => i.prefabID == itemID);
            if (definition == null)
            {
                return null;
            }

            prefab = Resources.Load<GameObject>("WearableItems/" + definition.name);
            prefab.name = definition.name;
            WearableItem item = prefab.GetComponent<WearableItem>();
            item.prefabID = definition.prefabID;
            item.slot = definition.slot;
            item.hideSlots = definition.hideSlots;
            item.shaderColorName = definition.shaderColorName;
            item.legacyShaderColorName = definition.legacyShaderColorName;
            item.syncWithAvatarBones = definition.syncWithAvatarBones;
            prefabs[itemID] = prefab;
            return prefab;
        }
    }
}
