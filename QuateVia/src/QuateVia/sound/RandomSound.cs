using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.sound
{
	/// <summary>
	/// A sound named by resource paths (without the file extension); each play picks one of them
	/// at random, so a sound with recorded variants does not always sound the same.
	/// </summary>
	public class RandomSound
	{
		private readonly List<string> paths = new List<string>();

		public RandomSound(params string[] paths)
		{
			foreach (string path in paths)
			{
				if (!string.IsNullOrEmpty(path))
				{
					this.paths.Add(StripExtension(path));
				}
			}
		}

		/// <summary>The first path, or null for a sound with none.</summary>
		public string path
		{
			get { return paths.Count > 0 ? paths[0] : null; }
		}

		/// <summary>One of the clips, loaded from the resources; null for a sound with no path.</summary>
		public AudioClip GetClip()
		{
			if (paths.Count == 0)
			{
				return null;
			}
			return Resources.Load<AudioClip>(paths[Random.Range(0, paths.Count)]);
		}

		/// <summary>Resources are named without their extension: "sound/kala.wav" is "sound/kala".</summary>
		private static string StripExtension(string path)
		{
			string lower = path.ToLowerInvariant();
			if (lower.EndsWith(".wav") || lower.EndsWith(".ogg") || lower.EndsWith(".mp3"))
			{
				return path.Substring(0, path.Length - 4);
			}
			return path;
		}

		public override string ToString()
		{
			return string.Join("|", paths);
		}
	}
}
