using UnityEngine;

namespace QuateVia
{
	/// <summary>
	/// A set of clips for one effect (a jump, a landing); each play takes one at random. It is in
	/// the namespace QuateVia, where its user (the hurdling Runner) finds it.
	/// </summary>
	public class SoundSet : ScriptableObject
	{
		public AudioClip[] clips = new AudioClip[0];

		/// <summary>A random clip of the set, or null when it has none.</summary>
		public AudioClip GetRandomClip()
		{
			if (clips == null || clips.Length == 0)
			{
				return null;
			}
			return clips[Random.Range(0, clips.Length)];
		}
	}
}
