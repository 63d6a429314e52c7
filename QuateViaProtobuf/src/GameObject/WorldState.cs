using System;
using System.Collections.Generic;
using System.ComponentModel;
using ProtoBuf;

namespace QuateVia.Protobuf.GameObject
{
    /// <summary>
    /// World state protobuf. World state is a "snapshot" of the game in given point in time.
    /// It contains all GameObject's that belongs to that state, information about what object is
    /// which GameObject in Unity and in which Unity scenes these objects were serialized
    /// </summary>
    [ProtoContract]
    public class ProtoWorldState
    {
        /// <summary>
        /// Main scene name
        /// </summary>
        [ProtoMember(1, IsRequired = true)]
        public string sceneName;

        /// <summary>
        /// Seed to random number generator currently used in this scene
        /// </summary>
        [DefaultValue(0), ProtoMember(2, IsRequired = false)]
        public int randomSeed;

        /// <summary>
        /// Byte data of game objects in this scene
        /// </summary>
        [ProtoMember(3, IsRequired = false)]
        public byte[] gameObjectData;

        /// <summary>
        /// List of additional scene names (Booster scenes).
        /// </summary>
        [ProtoMember(4, IsRequired = false)]
        public List<string> additionalScenes;
    }

    /// <summary>
    /// Protobuf class to present GameObject that has been instantiated from somewhere and is not present in any loaded scenes
    /// </summary>
    [ProtoContract]
    public class ProtoDynamicPrefab : ProtoGameObject
    {
        /// <summary>
        /// Tag 1 here belongs to the subtype's own field space, so it does not clash with name,
        /// which is also tag 1 on ProtoGameObject.
        /// </summary>
        [ProtoMember(1)]
        public string prefabAssetPath;
    }

    /// <summary>
    /// Subtype tag 100 must stay clear of the base field numbers 1 to 9 and must never change.
    /// Otherwise saved dynamic prefabs no longer load as ProtoDynamicPrefab.
    /// </summary>
    [ProtoContract, ProtoInclude(100, typeof(ProtoDynamicPrefab))]
    public class ProtoGameObject
    {
        [ProtoMember(1, IsRequired = true)]
        public string name;

		/// <summary>        
		/// ID of this GameObject in the serialized scene.
		/// </summary>
        [ProtoMember(2, IsRequired = true)]
        public int objectSceneID;

        [ProtoMember(3, IsRequired = true)]
        public ProtoVector3 position;

        /// <summary>
        /// With no initializer, rotation is null after loading if none was saved.
        /// </summary>
        [ProtoMember(4, IsRequired = false)]
        public ProtoQuaternion rotation;

        /// <summary>
        /// A null scale is not written and loads back as (1,1,1) from the initializer, so null does
        /// not survive a round trip.
        /// </summary>
        [ProtoMember(5, IsRequired = false)]
        public ProtoVector3 scale = new ProtoVector3(1, 1, 1);

        /// <summary>
        /// True is omitted and false is written, so a missing field loads as true.
        /// </summary>
        [DefaultValue(true), ProtoMember(6, IsRequired = false)]
        public bool isActive = true;

        /// <summary>
        /// A value of 0 is never written and loads as 0.
        /// </summary>
        [DefaultValue(0), ProtoMember(7, IsRequired = false)]
        public int parentGameObjectSceneID = 0;

        /// <summary>
        /// This could contain any miscellaneous information from serialization of a particular game object such as
        /// - Animation state
        /// - Rigidbody state
        /// </summary>
        [DefaultValue(null), ProtoMember(8, IsRequired = false)]
        public Dictionary<string, string> additionalDataStrings = null;

        /// <summary>
        /// This could contain any miscellaneous information from serialization of a particular game object such as
        /// - AudioSource settings
        /// - Timed triggers
        /// </summary>
        [ProtoMember(9, IsRequired = false), DefaultValue(null)]
        public byte[] additionalDataBytes = null;

        public override string ToString()
        {
            // string.Format renders a null position or rotation as empty text.
            return string.Format("{0}, {1}, {2}, {3}, {4}", name, objectSceneID, position, rotation, scale);
        }
    }


    [ProtoContract]
    public class ProtoVector3
    {
        /// <summary>
        /// protobuf-net uses the parameterless constructor to create instances during
        /// deserialization.
        /// </summary>
        public ProtoVector3() { }

        public ProtoVector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>
        /// Without IsRequired, zero components are omitted and load back as 0, so vectors still
        /// round-trip exactly.
        /// </summary>
        [ProtoMember(1)]
        public float x;

        [ProtoMember(2)]
        public float y;

        [ProtoMember(3)]
        public float z;
        public override string ToString()
        {
            return string.Format("({0},{1},{2})", x, y, z);
        }
    }

    [ProtoContract]
    public class ProtoQuaternion
    {
        public ProtoQuaternion() { }

        public ProtoQuaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        [ProtoMember(1)]
        public float x;

        [ProtoMember(2)]
        public float y;

        [ProtoMember(3)]
        public float z;

        [ProtoMember(4)]
        public float w;
        public override string ToString()
        {
            return string.Format("({0},{1},{2},{3})", x, y, z, w);
        }
    }
}
