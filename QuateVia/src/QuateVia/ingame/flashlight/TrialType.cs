/*
 * Kinds of flashlight trial: a dialog as 0, or an image selection as 1.
 */
using UnityEngine;
using QuateVia.levels;
using QuateVia.game;
using Localization;
using QuateVia.adaptation.dimension;

namespace QuateVia.ingame.flashlight {
    public enum TrialType {
        Dialog = 0,
        ImageSelection = 1
    }
} // namespace
