/*
 * Orientation of a layout: automatic, or fixed horizontal or vertical.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame {
    [System.Serializable]
    public enum LayoutOrientation {
        AUTOMATIC, HORIZONTAL, VERTICAL
    }
} // namespace QuateVia
