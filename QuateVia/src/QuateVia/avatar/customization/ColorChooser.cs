/*
 * A callback for choosing a colour, and the three things a chooser can colour.
 */
using UnityEngine;

public delegate void ColorChooseListener(Color color);

namespace QuateVia.avatar.customization {
    public enum ColorChooserType {
        Clothes, Pants, Hair
    }
}
