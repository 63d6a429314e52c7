using System.Collections.Generic;
using System.ComponentModel;
using ProtoBuf;

namespace QuateVia.Protobuf.Player
{
    [ProtoContract]
    public class ProtoPlayerProgress
    {
        [ProtoMember(1, IsRequired=true)]
        public long playerID;

        /// <summary>
        /// Number of collected sticker coins
        /// </summary>
        [ProtoMember(2, IsRequired=true)]
        public int coinCount;

        /// <summary>
        /// Time stamp that represents the age of this instance data, should be updated every time any other data in this instance changes
        /// </summary>
        [ProtoMember(3, IsRequired=true)]
        public long timeStamp;

        /// <summary>
        /// Although this is marked required, an empty list writes no elements and reads back as
        /// null.
        /// </summary>
        [ProtoMember(4, IsRequired=true)]
        public List<ProtoPlayerProgressData> progressData;

        /// <summary>
        /// Currently played levels
        /// </summary>
        [DefaultValue(null)]
        [ProtoMember(5, IsRequired=false)]        
        public ProtoPlayedLevels playedLevels;
        
        [DefaultValue(0)]
        [ProtoMember(6, IsRequired=false)]
        public long zalnenorPoints;
    }

    /// <summary>
    /// Player progress data wrapper containing varying set of fields
    /// This class could be used to store almost anything game specific
    /// </summary>
    [ProtoContract]
    public class ProtoPlayerProgressData
    {
        /// <summary>
        /// progressID ranges from 0 to 65535.
        /// </summary>
        [ProtoMember(1, IsRequired = true)]
        public ushort progressID;

        /// <summary>
        /// ProgressData type identifier. This is used to deserialize the <see cref="bytes"/> object.
        /// </summary>
        [ProtoMember(2, IsRequired = true)]
        public byte dataType;

        /// <summary>
        /// Actual byte serialized data
        /// </summary>
        [ProtoMember(3, IsRequired = true)]
        public byte[] bytes;
    }

    [ProtoContract]
    public class ProtoPlayedLevels
    {
        [ProtoMember(1, IsRequired = true)]
        public Dictionary<string, ProtoPlayedLevel> levels;
    }

    [ProtoContract]
    public class ProtoPlayedLevel
    {
        [ProtoMember(1, IsRequired=true)]
        public string levelName;

        /// <summary>
        /// Short counters top out at 32767.
        /// </summary>
        [ProtoMember(2, IsRequired=true)]
        public short timesTried;

        [ProtoMember(3, IsRequired=true)]
        public short timesPassedOrSkipped;

        /// <summary>
        /// The initializer makes levelResults an empty list rather than null after loading a level
        /// that has no results.
        /// </summary>
        [ProtoMember(4, IsRequired=true)]
        public List<ProtoPlayedLevelResult> levelResults = new List<ProtoPlayedLevelResult>();
    }

    [ProtoContract]
    public class ProtoPlayedLevelResult
    {
        [ProtoMember(1, IsRequired=true)]
        public long timeStamp;

        [ProtoMember(2, IsRequired=true)]
        public short correct;

        [ProtoMember(3, IsRequired=true)]
        public short wrong;

        /// <summary>
        /// protobuf-net needs this parameterless constructor because the class also declares one
        /// with arguments.
        /// </summary>
        public ProtoPlayedLevelResult()
        {
        }

        public ProtoPlayedLevelResult(short correct, short wrong, long time)
        {
            this.correct = correct;
            this.wrong = wrong;
            timeStamp = time;
        }

        public float Percentage
        {
            get
            {
                // Adding two shorts yields an int, so total cannot overflow: 30000 + 30000 gives
                // 60000.
                var total = correct + wrong;
                // With no answers, 0/0 would give NaN, so zero (and negative) totals return 0
                // instead.
                if (total <= 0)
                    return 0;

                // The result is a fraction, not a percent. For example, 3 correct and 1 wrong give
                // 0.75.
                return (float)correct / (float)total;
            }
        }
    }
}
