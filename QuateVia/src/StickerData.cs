/*
 * A sticker's sprite paired with its integer ID.
 */
using System;
using UnityEngine;

[Serializable]
public struct StickerData {
    public Sprite sprite;
    public int id;
}
