using System.Collections.Generic;
using QuateVia.files;
using UnityEngine;
using UnityEngine.Audio;

namespace QuateVia.sound
{
	/// <summary>
	/// Plays effects and spoken sounds through a pool of AudioSources, and a queue that plays
	/// sounds one after another (instructions, item sounds) telling each sound's listener when it
	/// is done. The game's engine (<see cref="Instance"/>) lives on a GameObject kept across
	/// scenes; a mini-game may add its own engine to its module for the trial's sounds.
	/// </summary>
	public class SoundEngine : MonoBehaviour
	{
		public const string ClickEffectPath = "sound/effects/click";
		private const int MaxSources = 16;

		private static SoundEngine instance;

		/// <summary>The game's mixer asset (a resource), whose master group the game's engine plays through.</summary>
		private const string MixerPath = "sound/MasterMixer";

		/// <summary>Output of the sounds; its mixer's "masterPitch" (set by the test robot) speeds them up.</summary>
		public AudioMixerGroup defaultAudioMixerGroup;

		private readonly List<AudioSource> sources = new List<AudioSource>();
		private readonly Dictionary<AudioSource, PlayingSound> owners = new Dictionary<AudioSource, PlayingSound>();
		private readonly List<QueuedSound> queue = new List<QueuedSound>();
		private QueuedSound current;

		/// <summary>The game's engine, created on first use.</summary>
		public static SoundEngine Instance
		{
			get { return instance != null ? instance : CreateInstance(); }
		}

		public static SoundEngine CreateInstance()
		{
			if (instance == null)
			{
				GameObject go = new GameObject("SoundEngine");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<SoundEngine>();
			}
			return instance;
		}

		private void Awake()
		{
			if (defaultAudioMixerGroup == null)
			{
				// Engines of the mini-games share the game engine's output, so its pitch applies to them.
				defaultAudioMixerGroup = instance != null ? instance.defaultAudioMixerGroup
					: Resources.Load<AudioMixer>(MixerPath).FindMatchingGroups("Master")[0];
			}
		}

		private void OnDestroy()
		{
			if (instance == this)
			{
				instance = null;
			}
		}

		/// <summary>Effects volume of this device: master volume times effects volume.</summary>
		private static float EffectsVolume
		{
			get { return LocalSettingsManager.DefaultMasterVolume * LocalSettingsManager.DefaultEffectsVolume; }
		}

		private float MasterPitch
		{
			get
			{
				float pitch;
				return defaultAudioMixerGroup.audioMixer.GetFloat("masterPitch", out pitch) && pitch > 0f ? pitch : 1f;
			}
		}

		/// <summary>Plays the clip once; null for a null clip.</summary>
		public PlayingSound Play(AudioClip clip, float volume = 1f, float pitch = 1f)
		{
			if (clip == null)
			{
				return null;
			}
			return Start(GetFreeSource(), clip, volume, pitch, 0f);
		}

		/// <summary>Plays the clip from the object's position (through a source on it), as a 3D sound.</summary>
		public PlayingSound Play3D(AudioClip clip, GameObject at, float volume = 1f)
		{
			if (at == null)
			{
				return Play(clip, volume);
			}
			if (clip == null)
			{
				return null;
			}
			// Sources left on objects destroyed since are forgotten.
			foreach (AudioSource source in new List<AudioSource>(owners.Keys))
			{
				if (source == null)
				{
					owners.Remove(source);
				}
			}
			return Start(at.AddComponent<AudioSource>(), clip, volume, 1f, 1f);
		}

		/// <summary>Loads one clip of the sound and plays it; null when it has none.</summary>
		public PlayingSound LoadAndPlay(RandomSound sound, float volume = 1f)
		{
			return sound != null ? Play(sound.GetClip(), volume) : null;
		}

		public PlayingSound PlayClickEffect()
		{
			return Play(Resources.Load<AudioClip>(ClickEffectPath));
		}

		/// <summary>
		/// Adds the sound to the end of the queue. It starts delay seconds after the sounds before
		/// it are done; the listener (when given) is told when it is done.
		/// </summary>
		public QueuedSound QueueSound(RandomSound sound, float delay = 0f, SoundListener listener = null, float volume = 1f)
		{
			return Enqueue(new QueuedSound(sound, null, delay, volume, listener));
		}

		public QueuedSound QueueSound(AudioClip clip, float delay = 0f, SoundListener listener = null, float volume = 1f)
		{
			return Enqueue(new QueuedSound(null, clip, delay, volume, listener));
		}

		/// <summary>
		/// Queues the sounds to play one after another, the first after the delay. The listener is
		/// told once, when the last one is done. Returns the last one (null for no sounds).
		/// </summary>
		public QueuedSound QueueSounds(IList<RandomSound> sounds, float delay = 0f, SoundListener listener = null)
		{
			QueuedSound last = null;
			for (int i = 0; sounds != null && i < sounds.Count; i++)
			{
				last = QueueSound(sounds[i], i == 0 ? delay : 0f, i == sounds.Count - 1 ? listener : null);
			}
			return last;
		}

		/// <summary>True while a queued sound plays or waits.</summary>
		public bool HasQueuedSounds()
		{
			return current != null || queue.Count > 0;
		}

		public bool IsQueueEmpty()
		{
			return !HasQueuedSounds();
		}

		/// <summary>True while any sound of this engine plays.</summary>
		public bool IsPlaying()
		{
			foreach (PlayingSound sound in owners.Values)
			{
				if (sound.isPlaying)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Ends the queue: the queued sound playing stops and the waiting ones are dropped. With
		/// notifyListeners their listeners are told (as stopped), so nothing waits for them forever.
		/// </summary>
		public void ClearQueue(bool notifyListeners)
		{
			List<QueuedSound> dropped = new List<QueuedSound>();
			if (current != null)
			{
				dropped.Add(current);
				if (current.playing != null)
				{
					current.playing.Stop();
				}
			}
			dropped.AddRange(queue);
			current = null;
			queue.Clear();
			foreach (QueuedSound sound in dropped)
			{
				sound.stopped = true;
				if (notifyListeners && sound.listener != null)
				{
					sound.listener(sound);
				}
			}
		}

		/// <summary>Stops every sound of this engine and ends its queue (see <see cref="ClearQueue"/>).</summary>
		public void StopAllSounds(bool notifyListeners)
		{
			foreach (PlayingSound sound in new List<PlayingSound>(owners.Values))
			{
				sound.Stop();
			}
			ClearQueue(notifyListeners);
		}

		/// <summary>Tells the listener of the queued sound that ended, then starts the next one when its delay is over.</summary>
		private void Update()
		{
			if (current != null)
			{
				if (current.playing != null && current.playing.isPlaying)
				{
					return;
				}
				QueuedSound done = current;
				current = null;
				if (done.listener != null)
				{
					done.listener(done);
				}
			}
			if (current != null || queue.Count == 0)
			{
				return;
			}
			QueuedSound next = queue[0];
			if (next.startTime < 0f)
			{
				next.startTime = Time.unscaledTime + next.delay;
			}
			if (Time.unscaledTime < next.startTime)
			{
				return;
			}
			queue.RemoveAt(0);
			current = next;
			next.playing = next.clip != null ? Play(next.clip, next.volume) : LoadAndPlay(next.sound, next.volume);
		}

		private QueuedSound Enqueue(QueuedSound sound)
		{
			queue.Add(sound);
			return sound;
		}

		private PlayingSound Start(AudioSource source, AudioClip clip, float volume, float pitch, float spatialBlend)
		{
			PlayingSound previous;
			if (owners.TryGetValue(source, out previous))
			{
				previous.Stop();
			}
			source.playOnAwake = false;
			source.loop = false;
			source.clip = clip;
			source.volume = volume * EffectsVolume;
			source.pitch = pitch * MasterPitch;
			source.spatialBlend = spatialBlend;
			source.outputAudioMixerGroup = defaultAudioMixerGroup;
			source.Play();
			PlayingSound playing = new PlayingSound(source, clip);
			owners[source] = playing;
			return playing;
		}

		/// <summary>A pooled source that plays nothing; when all are busy, the one that started first is taken.</summary>
		private AudioSource GetFreeSource()
		{
			foreach (AudioSource source in sources)
			{
				if (!source.isPlaying)
				{
					return source;
				}
			}
			if (sources.Count < MaxSources)
			{
				AudioSource source = gameObject.AddComponent<AudioSource>();
				sources.Add(source);
				return source;
			}
			AudioSource oldest = sources[0];
			sources.RemoveAt(0);
			sources.Add(oldest);
			return oldest;
		}
	}
}
