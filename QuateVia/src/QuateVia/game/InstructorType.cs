/*
 * Who gives instructions: sound alone, a default instructor, a pelican or a starling, with the
 * fixed values 0 to 3.
 */
using UnityEngine;
using QuateVia.levels;
using QuateVia.adaptation;
using QuateVia.ingame;
using QuateVia.game.Reward;
using System;
using Object = System.Object;
using QuateVia.ingame.scorebar;
using QuateVia.adaptation.dimension;
using UnityEngine.UI;
using QuateVia.game.Logging;
using Assets.shared.Script.user;
using QuateVia.adventuremap;

namespace QuateVia.game {
    public enum InstructorType {
        SoundOnly = 0, Default = 1, Pelican = 2, Starling = 3
    }
} // namespace QuateVia
