using System;
using System.Collections.Generic;
using System.ComponentModel;
using ProtoBuf;

namespace QuateVia.Protobuf.Player
{
	/// <summary>
	/// Player stats collection.
	/// </summary>
	[ProtoContract]
	public class ProtoProgressOverview
	{
		/// <summary>
		/// Every member here is optional, so an overview with nothing set serializes to zero bytes.
		/// </summary>
		[ProtoMember(1, IsRequired = false)]
		public byte[] playerPicture;

		[ProtoMember(2, IsRequired = false)]
		public long totalPlayTime;

		[ProtoMember(3, IsRequired = false)]
		public long totalLevelTime;

		/// <summary>
		/// This is obsolete because stats data should updatable through sequential edits. Instead there are stored numberOfCorrect and totalNumber of
		/// trials in the <see cref="varyingData"/>
		/// </summary>
		[ProtoMember(4, IsRequired = false), Obsolete("Instead store number of correct and total trials in varyingData, so they can be updated easily")]
		public float totalCorrectPercentage;

		/// <summary>
		/// Timestamp used to determine the newest instance of ProtoProgressOverview, used in synchronizing of the data
		/// </summary>
		[ProtoMember(5, IsRequired = false)]
		public long timeStamp;

		/// <summary>
		/// stringsMap and varyingData load as null when they were saved empty.
		/// </summary>
		[ProtoMember(6, IsRequired = false)]
		public Dictionary<string, string> stringsMap;

		/// <summary>
		/// A missing version reads as 0.
		/// </summary>
		[ProtoMember(7, IsRequired = false), DefaultValue(0)]
		public int playerStatsDataVersion;

		/// <summary>
		/// General purpose collection for varying data that can be potentially be added in every release, and thus there is no need for actually updating the protocol
		/// </summary>
		[ProtoMember(8, IsRequired = false), DefaultValue(null)]
		public Dictionary<string, byte[]> varyingData;
	}
}
