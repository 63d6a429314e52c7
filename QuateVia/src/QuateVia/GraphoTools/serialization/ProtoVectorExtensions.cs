using QuateVia.Protobuf.GameObject;
using UnityEngine;

namespace QuateVia.GraphoTools.serialization {
	/// <summary>
	/// Vector3 to and from its saved protobuf form (ProtoVector3 of part 001).
	/// </summary>
	public static class ProtoVectorExtensions {
		public static ProtoVector3 Vec3ToProto(this Vector3 vector) {
			return new ProtoVector3(vector.x, vector.y, vector.z);
		}

		/// <summary>
		/// A missing vector reads as Vector3.one, the neutral scale that the saved vectors hold.
		/// </summary>
		public static Vector3 ProtoToVec3(this ProtoVector3 proto) {
			return proto == null ? Vector3.one : new Vector3(proto.x, proto.y, proto.z);
		}
	}
}
