using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.game {
    /// <summary>
    /// The avatar colours of the game (hair, clothes, eyes, skin), read from the data file
    /// Resources/ColorsMap.json (its "colors" list of ColorCardInfo entries).
    /// </summary>
    public class ColorsMap : ScriptableObject {
        public const string RESOURCE_NAME = "ColorsMap";

        [SerializeField]
        private List<ColorCardInfo> colors = new List<ColorCardInfo>();

        private static ColorsMap _instance;
        private Dictionary<int, ColorCardInfo> colorsByID;

        public static ColorsMap Instance {
            get {
                if (_instance == null)
                {
                    _instance = Resources.Load<ColorsMap>(RESOURCE_NAME);
                    if (_instance == null)
                    {
                        Debug.LogError("Colours map " + RESOURCE_NAME + " not found");
                        _instance = CreateInstance<ColorsMap>();
                    }
                    _instance.BuildIndex();
                }
                return _instance;
            }
        }

        private void BuildIndex() {
            colorsByID = new Dictionary<int, ColorCardInfo>();
            foreach (var color in colors)
            {
                if (color != null)
                {
                    colorsByID[color.prefabID] = color;
                }
            }
        }

        public bool ColorExists(int prefabID) {
            return colorsByID.ContainsKey(prefabID);
        }

        /// <summary>
        /// The colour with the ID, or null.
        /// </summary>
        public ColorCardInfo GetColorCardInfo(int prefabID) {
            ColorCardInfo info;
            return colorsByID.TryGetValue(prefabID, out info) ? info : null;
        }

        /// <summary>
        /// The base colour with the ID; white for an unknown ID.
        /// </summary>
        public Color GetColor(int prefabID) {
            ColorCardInfo info = GetColorCardInfo(prefabID);
            return info != null ? info.Color : Color.white;
        }

        /// <summary>
        /// The colours of one part, in data order: the free ones, and with includeUnlockable also
        /// those that need a colour card.
        /// </summary>
        public IList<ColorCardInfo> GetColors(ColorUnlockType type, bool includeUnlockable = false) {
            var result = new List<ColorCardInfo>();
            foreach (var color in colors)
            {
                if (color != null && color.colorType == type && (includeUnlockable || !color.unlockable))
                {
                    result.Add(color);
                }
            }
            return result;
        }
    }
}
