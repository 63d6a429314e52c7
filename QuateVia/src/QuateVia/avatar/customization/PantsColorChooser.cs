/*
 * Color chooser for pants. It offers the player's unlocked clothes colors but reads and writes
 * PantsColorUnlock in the avatar settings. With no avatar or settings, writes are ignored and the
 * default is a new ColorUnlock.
 */
using System.Collections.Generic;
using UnityEngine;
using QuateVia;
using QuateVia.player;
using QuateVia.avatar.customization;
using QuateVia.avatar;

namespace QuateVia.avatar.customization
{
	public class PantsColorChooser : BaseColorChooser
	{
		public override List<ColorUnlock> GetColors(Player player)
		{
			return player.avatarColors.GetClothesColors();
		}


		public override void SetColor(ColorUnlock colorUnlock)
		{
			if (avatar != null && avatar.playerAvatarSettings != null)
			{
				avatar.playerAvatarSettings.PantsColorUnlock = colorUnlock;
			}
		}
		
		protected override ColorUnlock GetDefaultColor () 
		{
			if (avatar != null && avatar.playerAvatarSettings != null)
			{
				return avatar.playerAvatarSettings.PantsColorUnlock;
			}
			return new ColorUnlock();
		}
	}
}
