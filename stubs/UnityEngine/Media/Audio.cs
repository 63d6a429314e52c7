// Stand-in for Unity's audio (clips, sources, listener, mixers), written for this project: it keeps its state and draws/plays/simulates nothing.
// A source "plays" for its clip's length of unscaled time, so code that waits for a sound to end goes on.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }

    /// <summary>Sound data: its length and format (no samples are kept unless set).</summary>
    public class AudioClip : Object
    {

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public AudioDataLoadState loadState { get; private set; }

        /// <summary>Length in seconds.</summary>
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

        /// <summary>A placeholder clip (what a missing sound resource becomes): one second of silence.</summary>
        public AudioClip() : this("", 44100, 1, 44100) { }

        AudioClip(string name, int lengthSamples, int channels, int frequency)
        {
            this.name = name; samples = lengthSamples; this.channels = channels; this.frequency = frequency;
            loadState = AudioDataLoadState.Loaded;
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip(name, lengthSamples, Math.Max(1, channels), frequency);
        }
    }

    /// <summary>A sound player: keeps its settings; isPlaying holds from Play until clip.length/pitch seconds of unscaled time later.</summary>
    public class AudioSource : Behaviour
    {
        bool _playing, _paused;
        float _startTime, _pausedPosition, _oneShotEnd = float.MinValue;

        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public float spatialBlend;
        public AudioMixerGroup outputAudioMixerGroup;

        static float Now { get { return Time.unscaledTime; } }

        /// <summary>Seconds of the clip played so far (at the source's pitch).</summary>
        float Position { get { return _paused ? _pausedPosition : (Now - _startTime) * Math.Abs(pitch); } }

        public bool isPlaying
        {
            get
            {
                if (Now < _oneShotEnd) return true;
                if (!_playing || _paused) return false;
                if (clip == null) { _playing = false; return false; }
                if (!loop && Position >= clip.length) { _playing = false; return false; }
                return true;
            }
        }

        /// <summary>Playback position in seconds within the clip.</summary>
        public float time
        {
            get
            {
                if (!_playing || clip == null || clip.length <= 0f) return 0f;
                float p = Math.Max(0f, Position);
                return loop ? p % clip.length : Math.Min(p, clip.length);
            }
            set
            {
                if (_paused) _pausedPosition = value;
                else _startTime = Now - value / Math.Max(1e-6f, Math.Abs(pitch));
            }
        }

        public void Play() { PlayDelayed(0f); }

        /// <summary>Starts after the delay (in seconds); isPlaying is true from now on.</summary>
        public void PlayDelayed(float delay)
        {
            _playing = true;
            _paused = false;
            _startTime = Now + Math.Max(0f, delay);
        }

        public void Stop() { _playing = false; _paused = false; _oneShotEnd = float.MinValue; }
    }

    /// <summary>The ear of the scene: global volume and pause.</summary>
    public class AudioListener : Behaviour
    {
        public static bool pause;
    }
}

namespace UnityEngine.Audio
{
    /// <summary>A mixer asset: the exposed parameters that its file lists, with their values, and its one group, "Master".</summary>
    public class AudioMixer : Object
    {
        [Serializable]
        class ExposedParameter
        {
            public string name;
            public float value;
        }

        [SerializeField] List<ExposedParameter> exposedParameters = new List<ExposedParameter>();
        AudioMixerGroup _master;

        /// <summary>Sets the exposed parameter; false for a name that the mixer does not expose.</summary>
        public bool SetFloat(string name, float value) { var p = Exposed(name); if (p != null) p.value = value; return p != null; }
        public bool GetFloat(string name, out float value) { var p = Exposed(name); value = p != null ? p.value : 0f; return p != null; }

        ExposedParameter Exposed(string name) { return exposedParameters.Find(p => p.name == name); }

        /// <summary>The groups whose path starts with subPath: the master group or none.</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            if (!"Master".StartsWith(subPath ?? "", StringComparison.Ordinal)) return new AudioMixerGroup[0];
            return new[] { _master ?? (_master = new AudioMixerGroup(this) { name = "Master" }) };
        }
    }

    /// <summary>An output group of a mixer.</summary>
    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup(AudioMixer mixer) { audioMixer = mixer; }

        public AudioMixer audioMixer { get; }
    }
}
