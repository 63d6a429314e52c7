/*
 * Asset mapping level names to icon sprites. Lookups cut a path down to its file name without
 * extension and compare names case-insensitively. Entries without a sprite are ignored, and the
 * first match wins.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.levelselector
{
	[CreateAssetMenu(menuName = "Adventure Map/Level Icon Collection")]
	public class LevelIconCollection : ScriptableObject
	{
		[System.Serializable]
		public struct LevelIconMapping
		{
			public string levelName;
			public Sprite levelIcon;
		}

		[SerializeField]
		List<LevelIconMapping> icons;

		public Sprite missingLevelIcon;

		public Sprite GetLevelIcon(string iconPath)
		{
			string pureName = StripPath(iconPath);

			foreach (LevelIconMapping mapping in icons)
			{
				if (mapping.levelIcon != null && mapping.levelName.EqualsIgnoreCase(pureName))
				{
					return mapping.levelIcon;
				}
			}
			// Returns null, not missingLevelIcon, when nothing matches.
			return null;
		}

		public bool HasLevelIcon(string iconPath)
		{
			string pureName = StripPath(iconPath);

			foreach (LevelIconMapping mapping in icons)
			{
				if (mapping.levelIcon != null && mapping.levelName.EqualsIgnoreCase(pureName))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Example: maps/Level3.png becomes Level3. A name that starts with a dot, such as .png, is
		/// kept whole, because only a dot past index zero is cut.
		/// </summary>
		private static string StripPath(string iconPath)
		{
			int slashIndex = iconPath.LastIndexOf('/');
			if (slashIndex >= 0)
			{
				iconPath = iconPath.Substring(slashIndex + 1);
			}
			int extensionIndex = iconPath.LastIndexOf('.');
			if (extensionIndex > 0)
			{
				iconPath = iconPath.Substring(0, extensionIndex);
			}
			return iconPath;
		}
	}
}
