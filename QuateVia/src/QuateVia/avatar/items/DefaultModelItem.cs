/*
 * Wearable item carrying a default cloth model and material for legacy avatars.
 */
using UnityEngine;

namespace QuateVia.avatar.items
{
    public class DefaultModelItem : WearableItem
    {
        [Header("Legacy avatar default model")]
        public ClothModel defaultModel;

        public Material clothMaterial;

    }
}
