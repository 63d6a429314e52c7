using System;
using UnityEngine;

namespace QuateVia.ingame
{
    /// <summary>
    /// The sounds and effects of a mini-game's level: feedback on answers, the level's
    /// instructions and its victory music. The level's module parameters (CorrectItemSound,
    /// WrongItemSound, ...) replace the feedback sounds.
    /// </summary>
    [Serializable]
    public class LevelSounds
    {
        public AudioClip correctItemSound;
        /// <summary>Played instead of correctItemSound for a right answer on the first try, when set.</summary>
        public AudioClip correctOnFirstItemSound;
        public AudioClip wrongItemSound;
        public AudioClip victoryMusic;
        /// <summary>Played one after another before the first trial.</summary>
        public AudioClip[] levelInstructions = new AudioClip[0];
        /// <summary>Bursts at the point of an answer (HighlightPoint), when the scene has them.</summary>
        public ParticleSystem highlightParticles;
    }
}
