// Stand-in for Unity's Playables (PlayableAsset, PlayableDirector), written for this project: it keeps its state and draws/plays/simulates nothing.
// A director's play is a plain timer over the asset's duration.
using System;

namespace UnityEngine.Playables
{
    public enum PlayState { Paused = 0, Playing = 1 }
    public enum DirectorWrapMode { Hold = 0, Loop = 1, None = 2 }

    /// <summary>A timeline-like asset; only its length is kept (one second unless set).</summary>
    public class PlayableAsset : ScriptableObject
    {
        public double assetDuration = 1.0;
        public virtual double duration { get { return assetDuration; } }
    }

    /// <summary>
    /// Plays an asset as a timer on Time: time runs from 0 to the duration; then it holds, loops,
    /// or (DirectorWrapMode.None) stops and raises stopped.
    /// </summary>
    public class PlayableDirector : Behaviour
    {
        public PlayableAsset playableAsset;
        public DirectorWrapMode extrapolationMode = DirectorWrapMode.None;
        public double time;
        public double initialTime;
        public PlayState state { get; private set; }

        public event Action<PlayableDirector> played;
        public event Action<PlayableDirector> paused;
        public event Action<PlayableDirector> stopped;

        public double duration { get { return playableAsset != null ? playableAsset.duration : 0.0; } }

        /// <summary>Plays the asset; a different asset starts from the initial time.</summary>
        public void Play(PlayableAsset asset)
        {
            if (asset != playableAsset) time = initialTime;
            playableAsset = asset;
            Play();
        }
        public void Play(PlayableAsset asset, DirectorWrapMode mode) { extrapolationMode = mode; Play(asset); }

        public void Play()
        {
            state = PlayState.Playing;
            if (played != null) played(this);
        }

        public void Stop()
        {
            bool wasPlaying = state == PlayState.Playing;
            state = PlayState.Paused;
            time = initialTime;
            if (wasPlaying && stopped != null) stopped(this);
        }

        public void Evaluate() { }

        /// <summary>The timer: time runs on while playing; at the end it holds, loops or stops.</summary>
        void Update()
        {
            if (state != PlayState.Playing) return;
            time += Time.deltaTime;
            double d = duration;
            if (time < d) return;
            if (extrapolationMode == DirectorWrapMode.Loop) time = d > 0 ? time % d : 0;
            else if (extrapolationMode == DirectorWrapMode.Hold) time = d;
            else Stop();
        }
    }
}
