/*
 * Kinds of avatar colour that can be unlocked: clothes, hair, eyes and skin.
 */
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.game.Logging;
using Localization;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace QuateVia.game {

    public enum ColorUnlockType {
        Clothes, Hair, Eyes, Skin
    }
} // namespace QuateVia
