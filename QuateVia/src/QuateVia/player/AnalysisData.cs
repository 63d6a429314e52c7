using System;
using System.IO;
using QuateVia.files;
using QuateVia.GraphoTools.serialization;
using QuateVia.Protobuf.Analysis;
using QuateVia.Protobuf.Logging;
using UnityEngine;

namespace QuateVia.player
{
    /// <summary>
    /// The player's play times (game, module, level and trial times) kept as a ProtoAnalysisData
    /// of part 003, saved in the player's folder and sent to the server with the game state.
    /// Times are in milliseconds.
    /// </summary>
    public class AnalysisData : ChangeablePlayerData, IGraphoSerializable
    {
        public const string FILE_NAME = "analysis.proto";

        private ProtoAnalysisData protoData = new ProtoAnalysisData();

        public AnalysisData()
        {
        }

        public AnalysisData(long playerID)
        {
            protoData.playerID = playerID;
        }

        public override long PlayerID
        {
            get { return protoData.playerID; }
            set { protoData.playerID = value; }
        }

        /// <summary>
        /// All the time played so far, in seconds.
        /// </summary>
        public float TotalGameTimeSeconds
        {
            get { return protoData.totalGameTime / 1000f; }
        }

        /// <summary>
        /// Adds the level and trial times of a finished level.
        /// </summary>
        public void AddLevelTimes(ProtoMiniLog miniLog)
        {
            lock (protoData)
            {
                protoData.totalLevelTime += (long)(miniLog.GetLevelTime() * 1000f);
                protoData.totalTrialTime += (long)(miniLog.GetTotalTrialTime() * 1000f);
                protoData.totalTrialSelectableTime += (long)(miniLog.GetTotalTrialSelectableTime() * 1000f);
            }
            Changed(DataChangeImportance.Normal);
        }

        /// <summary>
        /// Adds the time played in a module to the game's total and to the module's own time.
        /// </summary>
        public void AddModuleTime(string moduleName, TimeSpan time)
        {
            long milliseconds = (long)time.TotalMilliseconds;
            lock (protoData)
            {
                protoData.totalGameTime += milliseconds;
                ProtoModuleTime moduleTime;
                protoData.moduleTimes.TryGetValue(moduleName, out moduleTime);
                moduleTime.moduleName = moduleName;
                moduleTime.totalModuleTime += milliseconds;
                protoData.moduleTimes[moduleName] = moduleTime;
            }
            Changed(DataChangeImportance.Normal);
        }

        public override byte[] Serialize()
        {
            lock (protoData)
            {
                return protoData.SerializeProtoObject();
            }
        }

        /// <summary>
        /// Replaces the data with the bytes of Serialize; null or empty bytes keep it.
        /// </summary>
        public void Deserialize(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
            {
                return;
            }
            ProtoAnalysisData loaded = bytes.DeserializeProtoObject<ProtoAnalysisData>();
            if (loaded != null)
            {
                if (loaded.moduleTimes == null)
                {
                    loaded.moduleTimes = new System.Collections.Generic.Dictionary<string, ProtoModuleTime>();
                }
                protoData = loaded;
            }
        }

        public override void SaveToDisk(byte[] data)
        {
            WriteDataFile(GetFile(PlayerID), data, "player analysis data");
        }

        public GraphoSerializableID GetSerializableID()
        {
            return GraphoSerializableID.AnalysisData;
        }

        public static FileInfo GetFile(long playerID)
        {
            return DataStorage.Instance.GetPlayerGameFile(playerID, FILE_NAME);
        }

        /// <summary>
        /// The saved analysis data of the player, or fresh data when none is saved.
        /// </summary>
        public static AnalysisData LoadFromFile(long playerID)
        {
            AnalysisData data = new AnalysisData(playerID);
            try
            {
                data.Deserialize(ReadDataFile(GetFile(playerID)));
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return data;
        }
    }
}
