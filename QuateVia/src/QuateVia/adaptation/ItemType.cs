/*
 * Roles an item can take in a trial, from selection and distractor to instruction.
 */
using QuateVia.adaptation.dimension;
using QuateVia.game;
using QuateVia.game.Logging;
using QuateVia.ingame;
using QuateVia.player;
using SaveDataSerializer;
using UnityEngine;

namespace QuateVia.adaptation {
    public enum ItemType {
        SELECTION, DISTRACTOR, MODEL, PREVIEW, TEXT, POSTVIEW, INSTRUCTION
    }

} // namespace
