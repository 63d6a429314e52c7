/*
 * Names for the quiz game's extra cameras: none, player, host or audience.
 */
using QuateVia.adaptation.dimension;
using QuateVia.connection;
using QuateVia.ingame;
using QuateVia.game;
using TMPro;
using UnityEngine;

namespace QuateVia.ingame.quizgame {
    public enum ExtraCamName {
        none,
        player,
        host,
        audience
    }
}
