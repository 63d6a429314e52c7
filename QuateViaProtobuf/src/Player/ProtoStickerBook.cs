using System;
using System.Collections.Generic;
using ProtoBuf;

namespace QuateVia.Protobuf.Player
{
	[ProtoContract]
	public class ProtoStickerBook
	{
        /// <summary>
        /// Although this is marked required, an empty pages list writes nothing and loads back as
        /// null.
        /// </summary>
        [ProtoMember(1, IsRequired = true)]
		public List<ProtoStickerBookPage> pages;

		[ProtoMember(2, IsRequired = false)]
		public List<int> availableStickers;

		[ProtoContract]
		public class ProtoStickerBookPage
		{
            [ProtoMember(1, IsRequired = true)]
			public string pageBackground;

            [ProtoMember(2, IsRequired = true)]
			public List<ProtoSticker> stickers;
		}

		[ProtoContract]
		public class ProtoSticker
		{
            /// <summary>
            /// Tag 1 stays reserved. Reusing it would misread stored sticker names.
            /// </summary>
            [ProtoMember(1, IsRequired = false), Obsolete]
			public string stickerName;

            [ProtoMember(2, IsRequired = true)]
			public GameObject.ProtoVector3 position;

			// ID of the sticker prefab.
			// Compressed on protobuf with base 128. This means that IDs from 0 to 127 only requires one byte in serialization, 128-16383 two bytes, and so on.
			[ProtoMember(3, IsRequired = true)]
			public int stickerID;
		}
	}
}
