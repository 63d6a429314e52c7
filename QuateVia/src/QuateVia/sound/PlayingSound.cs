using UnityEngine;

namespace QuateVia.sound
{
	/// <summary>
	/// A clip that an engine started on one of its AudioSources. It plays until its clip ends or
	/// it is stopped; once the engine gives its source to another sound it no longer plays.
	/// </summary>
	public class PlayingSound
	{
		internal readonly AudioSource source;
		public readonly AudioClip clip;
		internal bool released;

		internal PlayingSound(AudioSource source, AudioClip clip)
		{
			this.source = source;
			this.clip = clip;
		}

		public bool isPlaying
		{
			get { return !released && source != null && source.clip == clip && source.isPlaying; }
		}

		/// <summary>Seconds the sound lasts at the pitch it plays at.</summary>
		public float length
		{
			get
			{
				if (clip == null)
				{
					return 0f;
				}
				float pitch = source != null ? Mathf.Abs(source.pitch) : 1f;
				return pitch > 0f ? clip.length / pitch : clip.length;
			}
		}

		public void Stop()
		{
			if (isPlaying)
			{
				source.Stop();
			}
			released = true;
		}
	}
}
