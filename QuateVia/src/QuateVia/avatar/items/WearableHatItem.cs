/*
 * Hat wearable that adds only a flag for leaving the avatar hair unchanged.
 */
using UnityEngine;

namespace QuateVia.avatar.items
{
    public class WearableHatItem : WearableItem
    {
        [Header( "Hat Item" )]
        [Tooltip( "If true, this hat item does not modify the avatar hair in any way." )]
        public bool dontMessWithHair = false;
    }
}
