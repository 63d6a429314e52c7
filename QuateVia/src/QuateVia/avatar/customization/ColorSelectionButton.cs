/*
 * One color swatch. On click it applies its colorUnlock through the nearest BaseColorChooser above
 * it, marks itself selected there, and plays the click sound. Start throws if no such chooser
 * exists among its parents.
 */
using System;
using UnityEngine;
using QuateVia.sound;

namespace QuateVia.avatar.customization
{
	public class ColorSelectionButton : MonoBehaviour
	{
		public ColorUnlock colorUnlock;

		private BaseColorChooser baseColorChooser;
		
		private void Start()
		{
			baseColorChooser = transform.GetComponentUpwards<BaseColorChooser>();
			if (baseColorChooser == null)
			{
				throw new InvalidOperationException("Could not find BaseColorChooser in parent hierarchy");
			}
		}
		
		public void OnClick() {
			ColorUnlock colorUnlock = GetComponent<ColorSelectionButton>().colorUnlock;
			baseColorChooser.SetColor(colorUnlock);
			baseColorChooser.SetSelected(transform);
			
			SoundEngine.Instance.PlayClickEffect();
		}
	}
}
