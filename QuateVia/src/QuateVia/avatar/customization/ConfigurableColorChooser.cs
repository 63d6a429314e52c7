/*
 * One chooser that serves clothes, pants or hair depending on colorChooserType. The type picks the
 * color list (pants share the clothes list), the avatar setting SetColor writes, and the one
 * returned as default. Changing the type at runtime forces the swatches to be rebuilt.
 */
using System.Collections.Generic;
using UnityEngine;
using QuateVia.player;
using QuateVia.avatar;

namespace QuateVia.avatar.customization
{
	public class ConfigurableColorChooser : BaseColorChooser
	{
		[Space]
		public ColorChooserType colorChooserType;

		private ColorChooserType lastColorChooserType;

		/// <summary>
		/// Reports a rebuild when the base class does or when the type differs from the one seen at
		/// the last call. Every call leaves lastColorChooserType equal to the current type, so
		/// switching from Hair to Pants rebuilds once.
		/// </summary>
		protected override bool NeedToCreateColors(List<ColorUnlock> unlockedColors)
		{
			if (base.NeedToCreateColors(unlockedColors))
			{
				lastColorChooserType = colorChooserType;
				return true;
			} else
			{
				if (lastColorChooserType != colorChooserType)
				{
					lastColorChooserType = colorChooserType;
					return true;
				}
				
				return false;
			}
		}

		public override List<ColorUnlock> GetColors(Player player)
		{
			switch (colorChooserType)
			{
				case ColorChooserType.Pants:
				case ColorChooserType.Clothes:
					return player.avatarColors.GetClothesColors();
				case ColorChooserType.Hair:
					return player.avatarColors.GetHairColors();
				// Any other type falls back to the clothes colors.
				default:
					return player.avatarColors.GetClothesColors();
			}
		}

		public override void SetColor(ColorUnlock colorUnlock)
		{
			if (avatar != null && avatar.playerAvatarSettings != null)
			{
				// Types other than these three write nothing.
				switch (colorChooserType)
				{
					case ColorChooserType.Clothes:
						avatar.playerAvatarSettings.ClothesColorUnlock = colorUnlock;
						break;
					case ColorChooserType.Pants:
						avatar.playerAvatarSettings.PantsColorUnlock = colorUnlock;
						break;
					case ColorChooserType.Hair:
						avatar.playerAvatarSettings.HairColorUnlock = colorUnlock;
						break;
				}
			}
		}
		
		protected override ColorUnlock GetDefaultColor () 
		{
			if (avatar != null && avatar.playerAvatarSettings != null)
			{
				switch (colorChooserType)
				{
					case ColorChooserType.Clothes:
						return avatar.playerAvatarSettings.ClothesColorUnlock;
					case ColorChooserType.Pants:
						return avatar.playerAvatarSettings.PantsColorUnlock;
					case ColorChooserType.Hair:
						return avatar.playerAvatarSettings.HairColorUnlock;
				}
			}
			// Reached when the avatar or its settings are missing, and for any unlisted type.
			return new ColorUnlock();
		}
		
	}
}
