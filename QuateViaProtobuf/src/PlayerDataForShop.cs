using System.Collections.Generic;
using ProtoBuf;

namespace QuateVia.Protobuf
{
	/// <summary>
	/// Timed reward data for scaling the avatar's body
	/// </summary>
	[ProtoContract]
	public class ProtoTimedAvatarScaler
	{
		/// <summary>
		/// When the timed reward starts
		/// </summary>
		[ProtoMember(1, IsRequired=true)]
		public float startTimeStamp;

		/// <summary>
		/// How long the timed reward is applicable
		/// </summary>
		[ProtoMember(2, IsRequired=true)]
		public float durationInMinutes;

		/// <summary>
		/// Avatar body size multiplier
		/// </summary>
		[ProtoMember(3, IsRequired=true)]
		public GameObject.ProtoVector3 targetScaleMul;

		/// <summary>
		/// Avatar body part that is affected
		/// </summary>
		[ProtoMember(4, IsRequired=true)]
		public byte avatarBodyPart;
	}

	/// <summary>
	/// A shop is identified by shopName. Nothing here keeps names unique within a list.
	/// </summary>
	[ProtoContract]
	public class ProtoShopProgress
	{
		[ProtoMember(1, IsRequired=true)]
		public string shopName;

		[ProtoMember(2, IsRequired=true)]
		public int shopProgress;

		/// <summary>
		/// Although this is marked required, an empty cardPrefabIDs list is not written and loads
		/// back as null.
		/// </summary>
		[ProtoMember(3, IsRequired=true)]
		public List<int> cardPrefabIDs;
	}
}
