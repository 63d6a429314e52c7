/*
 * Pairs an alert's icon sprite with its colour, editable in the inspector.
 */
using System;
using UnityEngine;

[Serializable]
public struct AlertIconInfo {
    public Sprite icon;
    public Color color;
}
