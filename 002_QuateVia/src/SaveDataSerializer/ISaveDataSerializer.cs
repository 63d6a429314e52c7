namespace SaveDataSerializer
{
    /// <summary>
    /// Save data that writes itself to bytes and reads itself back from them. The player's data
    /// parts and the Grapho serializable objects all keep their saved form this way.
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
