/*
 * Four directions with the fixed values 0 to 3.
 */
using UnityEngine;

namespace QuateVia.ingame {

    public enum Direction {
        UP = 0,
        DOWN = 1,
        LEFT = 2,
        RIGHT = 3
    }
} // namespace
