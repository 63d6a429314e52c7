/*
 * Callback with no arguments for a finished animation in the star game.
 */
using UnityEngine;

namespace QuateVia.ingame.stargame {
    public delegate void AnimationFinishedHandler();
} // namespace QuateVia
