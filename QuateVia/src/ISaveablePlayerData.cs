/*
 * A part of player data that serializes itself, saves given bytes and returns its player.
 */
using QuateVia.player;

internal interface ISaveablePlayerData {
    void SaveToDisk(byte[] data);
    Player GetPlayer();
    byte[] Serialize();
}
