/*
 * Delegate type for listeners on player deletion; it receives the Player as its only argument.
 */
using QuateVia.adaptation;
using QuateVia.adaptation.dimension;
using QuateVia.game;
using QuateVia.levels;
using UnityEngine;
using QuateVia.ingame;
using QuateVia.game.Reward;
using Localization;
using SaveDataSerializer;
using Assets.shared.Script.user;

namespace QuateVia.player {
public delegate void PlayerDeletedListener(Player player);
}
