/*
 * Color chooser for hair. It offers the player's unlocked hair colors and reads and writes
 * HairColorUnlock in the avatar settings. With no avatar or settings, writes are ignored and the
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
	public class HairColorChooser : BaseColorChooser
	{
		public override List<ColorUnlock> GetColors(Player player)
		{
			return player.avatarColors.GetHairColors();
		}


		public override void SetColor(ColorUnlock colorUnlock)
		{
			if (avatar != null && avatar.playerAvatarSettings != null)
            {
                avatar.playerAvatarSettings.HairColorUnlock = colorUnlock;
			}
		}
		
		protected override ColorUnlock GetDefaultColor () 
		{
			if (avatar != null && avatar.playerAvatarSettings != null)
			{
				return avatar.playerAvatarSettings.HairColorUnlock;
			}
			return new ColorUnlock();
		}
		
	}
}
