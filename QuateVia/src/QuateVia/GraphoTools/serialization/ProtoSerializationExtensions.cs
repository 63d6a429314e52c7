using System.IO;
using ProtoBuf;

namespace QuateVia.GraphoTools.serialization {
	/// <summary>
	/// protobuf-net bytes of the save data's protobuf messages (part 001), and back.
	/// </summary>
	public static class ProtoSerializationExtensions {
		public static byte[] SerializeProtoObject<T>(this T message) where T : class {
			using (var ms = new MemoryStream()) {
				Serializer.Serialize(ms, message);
				return ms.ToArray();
			}
		}

		/// <summary>
		/// The message in the bytes; empty bytes give a message with default values.
		/// </summary>
		public static T DeserializeProtoObject<T>(this byte[] bytes) where T : class {
			using (var ms = new MemoryStream(bytes)) {
				return Serializer.Deserialize<T>(ms);
			}
		}
	}
}
