/*
 * Protobuf contracts for a player: avatar appearance, player groups listing member player IDs, the
 * player record and a play-time summary. The classes hold fields only and have no logic. Each
 * ProtoMember number is that field's tag on the wire, so stored data reads back correctly only
 * while those tags stay the same. IsRequired fields are always written, and optional fields equal
 * to their DefaultValue are left out.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ProtoBuf;

namespace QuateVia.Protobuf.Player
{
    /// <summary>
    /// Data describing player's avatar
    /// </summary>
    [ProtoContract]
    public class ProtoAvatarSettings
    {
        [ProtoMember(1, IsRequired = true)]
        public long playerID;

        [ProtoMember(2, IsRequired = true)]
        public byte gender;

        /// <summary>
        /// Required fields are written even when they still hold their initial value, so a new
        /// instance serializes these starting IDs as they are.
        /// </summary>
        [ProtoMember(3, IsRequired = true)]
        public int hairColorPrefabID = -1502751873;

        [ProtoMember(4, IsRequired = true)]
        public int skinColor = -3102366;

        [ProtoMember(5, IsRequired = true)]
        public int clothesColorPrefabID = -1140426064;

        [ProtoMember(6, IsRequired = true)]
        public int pantsColorPrefabID = -1140426064;

        /// <summary>
        /// A null or empty list writes nothing, so readers get null back for equippedItems and must
        /// handle it.
        /// </summary>
        [DefaultValue(null)]
        [ProtoMember(7, IsRequired = false)]
        public List<int> equippedItems;      

        [ProtoMember(8, IsRequired = false)]
        public int eyeColorPrefabID = -269896875;

        /// <summary>
        /// Tags 9 to 12 are optional, so messages without them still read and leave these fields at
        /// zero.
        /// </summary>
        [ProtoMember(9, IsRequired = false)]
        public byte newAvatarHeadModel;

        [ProtoMember(10, IsRequired = false)]
        public byte newAvatarEarModel;

        [ProtoMember(11, IsRequired = false)]
        public byte newAvatarBrowModel;

        [ProtoMember(12, IsRequired = false)]
        public int newAvatarSkinColorPrefabID;
    }


    [ProtoContract]
    public class ProtoPlayerGroup
    {
        /// <summary>
        /// The group's name (tag 1) and groupID (tag 3) are required, and the member list between
        /// them may be null.
        /// </summary>
        [ProtoMember(1, IsRequired = true)]
        public string groupName;

        [ProtoMember(2, IsRequired = false), DefaultValue(null)]
        public List<long> playerIDs;

        [ProtoMember(3, IsRequired = true)]
        public long groupID;

        [DefaultValue(false)]
        [ProtoMember(4, IsRequired = false)]
        public bool isShared = false;
    }



    [ProtoContract]
    public class ProtoPlayer
    {
		/// <summary>
		/// protobuf-net creates instances through this parameterless constructor, so initializers
		/// such as isShared = false run before any field is read.
		/// </summary>
		public ProtoPlayer() {}

        [ProtoMember(1, IsRequired = true)]
        public long playerID;

        [ProtoMember(2, IsRequired = true)]
        public string playerName;

        [ProtoMember(3, IsRequired = true)]
        public byte gender;

        /// <summary>
        /// Obsolete members still hold tags 4 to 8. Giving those numbers to new fields would make
        /// existing data load into the wrong fields.
        /// </summary>
        [Obsolete("We don't collect or store personal data"), DefaultValue(0), ProtoMember(4, IsRequired = false)] 
        public int birthYear;

        [Obsolete("We don't collect or store personal data"), DefaultValue(null), ProtoMember(5, IsRequired = false)]
        public string firstName;

        [Obsolete("We don't collect or store personal data"), DefaultValue(null), ProtoMember(6, IsRequired = false)]
        public string surName;

        [Obsolete("We don't collect or store personal data"), DefaultValue(null), ProtoMember(7, IsRequired = false)]
        public string birthPlace;

        [Obsolete("We don't collect or store personal data"), DefaultValue(0), ProtoMember(8, IsRequired = false)]
        public long birthDate;

        [DefaultValue(false), ProtoMember(9, IsRequired = false)]
        public bool excludeFromAnalysis;
        
        [DefaultValue(0), ProtoMember(10, IsRequired = false)]
        public long timeStamp;

        /// <summary>
        /// Also obsolete, but still written under tag 11 when non-zero, so existing data keeps this
        /// value.
        /// </summary>
        [Obsolete("Game specific data is stored in player's game data"), DefaultValue(0), ProtoMember(11, IsRequired = false)]
        public long zalnenorPoints;

        [DefaultValue(null), ProtoMember(12, IsRequired = false)]
        public string additionalText = null;

        [DefaultValue(0), ProtoMember(13, IsRequired = false)]
        public long created;
               
        /// <summary>
        /// Zero is the declared default and is not written, so readers see zero whenever no local
        /// ID was set.
        /// </summary>
        [DefaultValue(0), ProtoMember(14, IsRequired = false)]
        public long localPlayerID = 0;

        [DefaultValue(null), ProtoMember(15, IsRequired = false)]
        public string passCode = null;

		[DefaultValue(false), ProtoMember(16, IsRequired = false)]
        public bool isShared = false;
    }


    [ProtoContract]
    public class ProtoPlayerProgressSummary
    {
		public ProtoPlayerProgressSummary() {}
        [ProtoMember(1, IsRequired = true)]
        public long totalPlayTime;        
    }
}
