/*
 * At Start, shows the avatar's skin color on a ColorSlider, taken from the children if none is
 * assigned. Colors the slider sends upwards as SetColor messages are stored in the avatar
 * settings.
 */
using UnityEngine;

namespace QuateVia.avatar.customization
{
	public class SkinColorChooser : MonoBehaviour
	{
		[HideInInspector]
		public PlayerAvatar avatar;
		public ColorSlider skinColorSlider;

		private void Start()
		{
			if (skinColorSlider == null)
			{
				skinColorSlider = GetComponentInChildren<ColorSlider>();
			}
				
			if (avatar != null && avatar.playerAvatarSettings != null)
			{
				skinColorSlider.Color = avatar.playerAvatarSettings.SkinColor;
			}	
		}

		private void SetColor(Color color)
		{
			if (avatar != null && avatar.playerAvatarSettings != null)
			{
				avatar.playerAvatarSettings.SkinColor = color;
			}
		}
	}
}
