namespace SaveDataSerializer
{
    /// <summary>
    /// Save data that writes itself to bytes and reads itself back from them, as the player's
    /// data parts (ChangeablePlayerData) keep their saved form.
    /// </summary>
    public interface ISaveDataSerializer
    {
        byte[] Serialize();

        /// <summary>
        /// Reads the bytes that Serialize wrote into this object.
        /// </summary>
        void Deserialize(byte[] bytes);
    }
}
