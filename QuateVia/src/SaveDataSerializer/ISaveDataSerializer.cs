namespace SaveDataSerializer
{
    /// <summary>
    /// Save data that writes itself to bytes, as the player's data parts (ChangeablePlayerData)
    /// give their saved form.
    /// </summary>
    public interface ISaveDataSerializer
    {
        byte[] Serialize();
    }
}
