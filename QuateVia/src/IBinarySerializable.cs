using System.IO;

/**
* this is interface for classes that handle their own writing and reading from streams.
* 
*/
public interface IBinarySerializable {

    /// <summary>
    /// ReadBinary must read fields in the same order and types that WriteBinary wrote them.
    /// </summary>
    void WriteBinary(BinaryWriter writer);
    void ReadBinary(BinaryReader reader);

}
