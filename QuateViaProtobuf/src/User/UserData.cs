/*
 * Protobuf contracts for user accounts: a user with its games and player-group rights, a container
 * for saved users, and a game-to-user pairing for automatic login. ProtoUser refers to groups by
 * ID through ProtoPlayerGroupRights. ProtoUsersSave holds users either in the ID-keyed map (tag 2)
 * or in the list (tag 3).
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ProtoBuf;

namespace QuateVia.Protobuf.User
{
    [ProtoContract]
    public class ProtoUser
    {
        [ProtoMember(1, IsRequired = true)]
        public long userID;

        [ProtoMember(2, IsRequired = true)]
        public string userName;

        /// <summary>
        /// Marked Obsolete, so new code that uses it gets a compiler warning, but tag 3 is still
        /// read and written when non-null.
        /// </summary>
        [Obsolete("Password hash is no longer saved locally!")]
        [DefaultValue(null), ProtoMember(3, IsRequired = false)]
        public string passwordHash;

        [DefaultValue(null), ProtoMember(4, IsRequired = false)]
        public string refreshToken;

        [ProtoMember(5, IsRequired = true)]
        public byte userType;

        [Obsolete("PlayerGroups are used instead now"), DefaultValue(null)]
        [ProtoMember(6, IsRequired = false)]
        public List<long> playerIDs;

        [DefaultValue(null)]
        [ProtoMember(7, IsRequired = false)]
        public List<long> gameIDs;      

        /// <summary>
        /// Required, so the timestamp is always present in a serialized user, even when it is zero.
        /// </summary>
        [ProtoMember(8, IsRequired = true)]
        public long timeStamp;

        [Obsolete("User playerGroupRights instead"), DefaultValue(null)]
        [ProtoMember(9, IsRequired = false)]
        public List<string> playerGroupNames;

        [ProtoMember(10, IsRequired = false)]
        public string deviceName;

        [Obsolete("Use currentPlayerGroupID instead"), DefaultValue(null), ProtoMember(11, IsRequired = false)]
        public string currentPlayerGroupName;

        [ProtoMember(12, IsRequired = false), DefaultValue(0)]
        public long currentPlayerGroupID;

        /// <summary>
        /// Each entry links one userID to one groupID with an int rightsType, and a null or empty
        /// list reads back as null.
        /// </summary>
        [DefaultValue(null), ProtoMember(13, IsRequired = false)]
        public List<ProtoPlayerGroupRights> playerGroupRights;

        [Obsolete("No longer user, default group saving on the server was changed"), DefaultValue(0), ProtoMember(14, IsRequired=false)]
        public long defaultGroupID;

        [Obsolete("No longer user, archived group saving on the server was changed"), DefaultValue(0), ProtoMember(15, IsRequired = false)]
        public long archivedGroupID;
    }

    [ProtoContract]
    public class ProtoPlayerGroupRights
    {
        [ProtoMember(1, IsRequired = true)]
        public long userID;

        [ProtoMember(2, IsRequired = true)]
        public long groupID;

        [ProtoMember(3, IsRequired = true)]
        public int rightsType;
    }


    [ProtoContract]
    public class ProtoUsersSave
    {
        [Obsolete("User auto logins are now saved separately"), DefaultValue(0), ProtoMember(1, IsRequired=false)]
        public long savedUserID;

		/// <summary>
		/// A dictionary is written as repeated key/value entries. Keeping tag 2 lets saves that use
		/// the map still read, while tag 3 holds the list form.
		/// </summary>
		[Obsolete, ProtoMember(2, IsRequired=false), DefaultValue(null)]
        public Dictionary<long, ProtoUser> usersOld;

		[ProtoMember(3, IsRequired = false), DefaultValue(null)]
		public List<ProtoUser> users;
    }

    [ProtoContract]
    public class ProtoUserAutoLogin
    {
        /// <summary>
        /// Both IDs are required, so every auto-login entry that is written names both a game and a
        /// user.
        /// </summary>
        [ProtoMember(1, IsRequired = true)]
        public long gameID;

        [ProtoMember(2, IsRequired = true)]
        public long userID;
    }
}
