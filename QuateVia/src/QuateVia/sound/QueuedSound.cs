using UnityEngine;

namespace QuateVia.sound
{
	/// <summary>
	/// A sound waiting in an engine's queue: it starts <see cref="delay"/> seconds after the sound
	/// before it ends, and its listener is told when it is done.
	/// </summary>
	public class QueuedSound
	{
		/// <summary>The sound to play (or <see cref="clip"/> when it was queued as a clip).</summary>
		public readonly RandomSound sound;
		public readonly AudioClip clip;
		public readonly float delay;
		public readonly float volume;
		public readonly SoundListener listener;

		/// <summary>The sound as it plays, once started; null before.</summary>
		public PlayingSound playing { get; internal set; }

		/// <summary>True when the queue was stopped or cleared before this sound ended.</summary>
		public bool stopped { get; internal set; }

		/// <summary>Unscaled time at which the sound may start, set once it heads the queue.</summary>
		internal float startTime = -1f;

		internal QueuedSound(RandomSound sound, AudioClip clip, float delay, float volume, SoundListener listener)
		{
			this.sound = sound;
			this.clip = clip;
			this.delay = delay;
			this.volume = volume;
			this.listener = listener;
		}
	}
}
