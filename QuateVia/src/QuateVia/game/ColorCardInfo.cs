using System;

namespace QuateVia.game {
    /// <summary>
    /// One avatar colour: its ID (prefabID), the part it colours and its colours as 0xAARRGGBB (the
    /// base colour, and for skin the highlight and shadow tones). Default colours are free to
    /// everyone; the others are unlocked with colour cards.
    /// </summary>
    [Serializable]
    public class ColorCardInfo {
        public int prefabID;
        public string name;
        public ColorUnlockType colorType;
        public uint colorARGB;
        public uint color2ARGB;
        public uint color3ARGB;

        [UnityEngine.Tooltip("Needs a colour card to be used.")]
        public bool unlockable;

        public UnityEngine.Color Color {
            get { return colorARGB.ARGBUIntToColor(); }
        }
    }
}
