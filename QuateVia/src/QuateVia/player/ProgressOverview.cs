using System;
using System.Collections.Generic;
using System.IO;
using QuateVia.files;
using QuateVia.GraphoTools.serialization;
using QuateVia.Protobuf.Player;
using UnityEngine;

namespace QuateVia.player
{
    /// <summary>
    /// The player's stats at a glance (ProtoProgressOverview): play times, the last play time,
    /// named strings and the varying data that the stats providers and alert processors keep
    /// under their own keys. Saved in the player's folder and synchronised with the server.
    /// </summary>
    public class ProgressOverview : IGraphoSerializable
    {
        public const string FILE_NAME = "overview.proto";
        private const string LAST_PLAYED_KEY = "lastPlayed";

        private ProtoProgressOverview protoData = new ProtoProgressOverview();

        /// <summary>
        /// When the player last played (DateTime.MinValue if never).
        /// </summary>
        public DateTime lastPlayedTimeStamp
        {
            get
            {
                byte[] bytes = GetData(LAST_PLAYED_KEY);
                return bytes != null && bytes.Length == 8 ? new DateTime(BitConverter.ToInt64(bytes, 0)) : DateTime.MinValue;
            }
            set { SetData(LAST_PLAYED_KEY, BitConverter.GetBytes(value.Ticks)); }
        }

        /// <summary>
        /// Total play time in seconds.
        /// </summary>
        public long totalPlayTime
        {
            get { return protoData.totalPlayTime; }
            set { protoData.totalPlayTime = value; Touch(); }
        }

        /// <summary>
        /// Total time spent in levels, in seconds.
        /// </summary>
        public long totalLevelTime
        {
            get { return protoData.totalLevelTime; }
            set { protoData.totalLevelTime = value; Touch(); }
        }

        /// <summary>
        /// Version of the stats data; a stats provider rebuilds the stats when it differs from
        /// its own.
        /// </summary>
        public int playerStatsDataVersion
        {
            get { return protoData.playerStatsDataVersion; }
            set { protoData.playerStatsDataVersion = value; Touch(); }
        }

        public string GetString(string key, string defaultValue = null)
        {
            string value;
            if (protoData.stringsMap != null && protoData.stringsMap.TryGetValue(key, out value))
            {
                return value;
            }
            return defaultValue;
        }

        public void SetString(string key, string value)
        {
            if (protoData.stringsMap == null)
            {
                protoData.stringsMap = new Dictionary<string, string>();
            }
            protoData.stringsMap[key] = value;
            Touch();
        }

        /// <summary>
        /// Bytes stored under the key in the varying data, or null.
        /// </summary>
        public byte[] GetData(string key)
        {
            byte[] value;
            if (protoData.varyingData != null && protoData.varyingData.TryGetValue(key, out value))
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// Stores bytes under the key in the varying data; null removes the key.
        /// </summary>
        public void SetData(string key, byte[] value)
        {
            if (value == null)
            {
                if (protoData.varyingData != null)
                {
                    protoData.varyingData.Remove(key);
                }
            }
            else
            {
                if (protoData.varyingData == null)
                {
                    protoData.varyingData = new Dictionary<string, byte[]>();
                }
                protoData.varyingData[key] = value;
            }
            Touch();
        }

        private void Touch()
        {
            protoData.timeStamp = DateTime.UtcNow.Ticks;
        }

        public byte[] Serialize()
        {
            return protoData.SerializeProtoObject();
        }

        /// <summary>
        /// Replaces the overview with the bytes of Serialize; null or empty bytes keep it.
        /// </summary>
        public void Deserialize(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
            {
                return;
            }
            ProtoProgressOverview loaded = bytes.DeserializeProtoObject<ProtoProgressOverview>();
            if (loaded != null)
            {
                protoData = loaded;
            }
        }

        public void SaveToDisk(long playerID)
        {
            if (playerID == PlayerHandler.TEST_PLAYER_ID)
            {
                return;
            }
            try
            {
                FileOperations.WriteBinaryFileAuto(Serialize(), GetFile(playerID), FileOperations.DefaultFileFlags);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public GraphoSerializableID GetSerializableID()
        {
            return GraphoSerializableID.PlayerProgressOverview;
        }

        public static FileInfo GetFile(long playerID)
        {
            return DataStorage.Instance.GetPlayerGameFile(playerID, FILE_NAME);
        }

        /// <summary>
        /// The saved overview of the player, or an empty one when none is saved.
        /// </summary>
        public static ProgressOverview LoadFromFile(long playerID)
        {
            ProgressOverview overview = new ProgressOverview();
            if (playerID == PlayerHandler.TEST_PLAYER_ID)
            {
                return overview;
            }
            try
            {
                FileInfo file = GetFile(playerID);
                if (file.Exists && file.Length > 0)
                {
                    overview.Deserialize(FileOperations.ReadBinaryFileBytesAuto(file));
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return overview;
        }
    }
}
