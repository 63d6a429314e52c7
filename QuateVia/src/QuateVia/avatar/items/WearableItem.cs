/*
 * Describes one wearable prefab: the slot it occupies, further slots it hides, its legacy and new
 * models, and which shader color property is set on which material. The newAvatar flag picks
 * between the legacy and the new shader color setting.
 */
using System;

using QuateVia.GraphoTools.serialization;

using UnityEngine;
using QuateVia.avatar.items;

namespace QuateVia.avatar.items
{
    public class WearableItem : MappedPrefab
    {
        /// <summary>
        /// Member names double as shader property names through ToString, so _HairColor yields
        /// "_HairColor". NotColored marks an item that needs no color.
        /// </summary>
        public enum ShaderColorID
        {
            NotColored = 0,
            _Color,
            _ClothesColor,
            _HairColor,
            _DetailColor,
            _ItemColor
        }

        public AvatarSlot slot;

        [BitMask]
        public AvatarSlot hideSlots;

        [Space]
        [Tooltip( "Model(s) for the legacy avatar item." )]
        public GameObject[] legacyModels;
        [Tooltip( "Model for the new avatar item." )]
        public GameObject newModel;
        [Tooltip( "If true, the new model armature bones are swapped to follow avatar bones. Used for new clothing models." )]
        public bool syncWithAvatarBones;

        #region Shader color sixpenceness

        [Header( "Shader coloring" )]
        public ShaderColorID legacyShaderColorName;
        public ShaderColorID shaderColorName;

        [Tooltip( "If true, _SkinColor shader variable will be set." )]
        public bool shaderNeedsSkinColor;

        [Tooltip( "Index of the material that gets colored. Zero in most cases." )]
        public int coloredMaterialIndex;

        /// <summary>
        /// The bitwise OR of slot and hideSlots, covering every slot the item takes or blocks.
        /// </summary>
        public AvatarSlot UsedSlots
        {
            get { return slot | hideSlots; }
        }

        public String GetShaderColorName( bool newAvatar )
        {
            if ( newAvatar )
                return this.shaderColorName.ToString();
            return this.legacyShaderColorName.ToString();
        }

        public bool NeedShaderColor( bool newAvatar )
        {
            if ( newAvatar )
                return this.shaderColorName != ShaderColorID.NotColored;
            return this.legacyShaderColorName != ShaderColorID.NotColored;
        }

        #endregion // Shader color sixpenceness
    }
}
