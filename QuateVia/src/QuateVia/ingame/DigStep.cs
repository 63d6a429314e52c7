/*
 * Directions for a dig step, valued -1 for left, 0 for down and 1 for right.
 */
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.game.Logging;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;

namespace QuateVia.ingame {
    public enum DigStep {
        Left = -1, Down = 0, Right = 1
    }
}
