using QuateVia.adaptation;
using QuateVia.adaptation.dimension;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.dictionary;
using QuateVia.ingame.instruction;
using QuateVia.ingame.selection;
using QuateVia.configuration;
using School;
using UnityEngine;
using QuateVia.ingame;
using QuateVia.ingame.child;
using QuateVia.game.Reward;
using QuateVia.ingame.game;
using QuateVia.ingame.eventtrigger;
using QuateVia.ZalnenorTools.serialization;
using ingame.game.progress;
using QuateVia.game.osio;
using Localization;
using SaveDataSerializer;
using Assets.shared.Script.user;
using Assets.shared.Scripts.user;

namespace QuateVia.player {
/// <summary>
/// Handler called with the player that was deleted, so listeners can drop any state keyed to that
/// player.
/// </summary>
public delegate void PlayerDeletedListener(Player player);
}
