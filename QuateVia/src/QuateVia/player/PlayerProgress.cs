using System;
using System.Collections.Generic;
using System.IO;
using QuateVia.adaptation;
using QuateVia.files;
using QuateVia.game;
using QuateVia.GraphoTools.serialization;
using QuateVia.Protobuf.Player;
using UnityEngine;

namespace QuateVia.player
{
    /// <summary>
    /// The player's game progress: coins, played levels and the settings keyed by ProgressID,
    /// each written by GraphoSerializer and stored as a ProtoPlayerProgressData (the DataType tag
    /// apart from the rest of the bytes). Saved as a ProtoPlayerProgress in the player's folder
    /// and sent to the server as the player's game state.
    /// </summary>
    public class PlayerProgress : ChangeablePlayerData, IGraphoSerializable
    {
        public const string FILE_NAME = "progress.proto";

        private ProtoPlayerProgress protoData;
        private PlayedLevels _playedLevels;

        public PlayerProgress()
            : this(0)
        {
        }

        public PlayerProgress(long playerID)
        {
            protoData = new ProtoPlayerProgress();
            protoData.playerID = playerID;
            protoData.progressData = new List<ProtoPlayerProgressData>();
            _playedLevels = new PlayedLevels(this, null);
        }

        public override long PlayerID
        {
            get { return protoData.playerID; }
            set { protoData.playerID = value; }
        }

        /// <summary>
        /// Times each level was tried and passed, with its results.
        /// </summary>
        public PlayedLevels playedLevels
        {
            get { return _playedLevels; }
        }

        public int CoinCount
        {
            get { return protoData.coinCount; }
        }

        /// <summary>
        /// Adds (or with a negative amount takes) coins; the count never goes below zero.
        /// </summary>
        public void ChangeCoinCount(int amount)
        {
            protoData.coinCount = Math.Max(0, protoData.coinCount + amount);
            OnChanged(DataChangeImportance.Normal);
        }

        /// <summary>
        /// True when nothing has been stored yet: no coins, no settings and no played levels.
        /// </summary>
        public bool isEmpty()
        {
            return protoData.coinCount == 0
                && (protoData.progressData == null || protoData.progressData.Count == 0)
                && _playedLevels.GetTimesTriedAllLevels() == 0;
        }

        /// <summary>
        /// True when something is stored under the id.
        /// </summary>
        public bool Contains(ProgressID id)
        {
            return FindData(id) != null;
        }

        /// <summary>
        /// The stored value as T, or defaultValue when nothing is stored under the id or the
        /// stored value cannot be read as T.
        /// </summary>
        public T GetSetting<T>(ProgressID id, T defaultValue = default(T))
        {
            ProtoPlayerProgressData data = FindData(id);
            if (data == null)
            {
                return defaultValue;
            }
            try
            {
                byte[] payload = data.bytes ?? new byte[0];
                byte[] tagged = new byte[payload.Length + 1];
                tagged[0] = data.dataType;
                Array.Copy(payload, 0, tagged, 1, payload.Length);
                return GraphoSerializer.Deserialize<T>(tagged);
            }
            catch (Exception e)
            {
                Debug.LogWarning("Could not read progress " + id + " as " + typeof(T).Name + ": " + e.Message);
                return defaultValue;
            }
        }

        /// <summary>
        /// Stores the value under the id, replacing what was there; a null value removes it.
        /// </summary>
        public void SetSetting<T>(ProgressID id, T value, DataChangeImportance importance = DataChangeImportance.Normal)
        {
            if (value == null)
            {
                RemoveSetting(id, importance);
                return;
            }
            byte[] tagged = GraphoSerializer.Serialize(value);
            byte[] bytes = new byte[tagged.Length - 1];
            Array.Copy(tagged, 1, bytes, 0, bytes.Length);
            lock (protoData)
            {
                ProtoPlayerProgressData data = FindData(id);
                if (data == null)
                {
                    data = new ProtoPlayerProgressData();
                    data.progressID = (ushort)id;
                    if (protoData.progressData == null)
                    {
                        protoData.progressData = new List<ProtoPlayerProgressData>();
                    }
                    protoData.progressData.Add(data);
                }
                data.dataType = tagged[0];
                data.bytes = bytes;
            }
            OnChanged(importance);
        }

        public void RemoveSetting(ProgressID id, DataChangeImportance importance = DataChangeImportance.Normal)
        {
            bool removed = false;
            lock (protoData)
            {
                if (protoData.progressData != null)
                {
                    removed = protoData.progressData.RemoveAll(d => d.progressID == (ushort)id) > 0;
                }
            }
            if (removed)
            {
                OnChanged(importance);
            }
        }

        /// <summary>
        /// Adds the value to the list stored under the id unless it is there already. A
        /// persistent addition is a change worth sending to the server.
        /// </summary>
        public bool AddToList<T>(ProgressID id, T value, bool persistent = false)
        {
            List<T> list = GetSetting<List<T>>(id, null) ?? new List<T>();
            if (list.Contains(value))
            {
                return false;
            }
            list.Add(value);
            SetSetting(id, list, persistent ? DataChangeImportance.Normal : DataChangeImportance.DoesNotTriggerSaveToServer);
            return true;
        }

        /// <summary>
        /// Adds those values that the list stored under the id does not have yet.
        /// </summary>
        public void AddRangeToList<T>(ProgressID id, IEnumerable<T> values, DataChangeImportance importance = DataChangeImportance.Normal)
        {
            List<T> list = GetSetting<List<T>>(id, null) ?? new List<T>();
            bool added = false;
            foreach (T value in values)
            {
                if (!list.Contains(value))
                {
                    list.Add(value);
                    added = true;
                }
            }
            if (added)
            {
                SetSetting(id, list, importance);
            }
        }

        /// <summary>
        /// The value under the key of the dictionary stored under the id, or defaultValue.
        /// </summary>
        public V GetFromDictionary<K, V>(ProgressID id, K key, V defaultValue)
        {
            Dictionary<K, V> dictionary = GetSetting<Dictionary<K, V>>(id, null);
            V value;
            if (dictionary != null && dictionary.TryGetValue(key, out value))
            {
                return value;
            }
            return defaultValue;
        }

        /// <summary>
        /// Sets the value under the key of the dictionary stored under the id.
        /// </summary>
        public void PutToDictionary<K, V>(ProgressID id, K key, V value, DataChangeImportance importance = DataChangeImportance.Normal)
        {
            Dictionary<K, V> dictionary = GetSetting<Dictionary<K, V>>(id, null) ?? new Dictionary<K, V>();
            dictionary[key] = value;
            SetSetting(id, dictionary, importance);
        }

        /// <summary>
        /// True when every named adaptation trigger has fired for the player.
        /// </summary>
        public bool CheckAdaptationTriggers(string[] triggerNames)
        {
            foreach (string triggerName in triggerNames)
            {
                if (!GetFromDictionary(ProgressID.adaptationTrigger, triggerName, false))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Turns a content dimension on or off for the player.
        /// </summary>
        public void SetDimensionOn(ContentType type, bool on)
        {
            PutToDictionary(ProgressID.DimensionOn, type.ToString(), on);
        }

        /// <summary>
        /// The player's letter case, or the game's when the player has not chosen one.
        /// </summary>
        public ItemCase GetLetterCase()
        {
            ItemCase gameDefault = GameSettings.textSettings != null ? GameSettings.textSettings.letterCase : ItemCase.NONE;
            return GetSetting(ProgressID.letterCase, gameDefault);
        }

        /// <summary>
        /// Whether syllable marks are shown (on unless the player turned them off).
        /// </summary>
        public bool SyllableMarksOn()
        {
            return GetSetting(ProgressID.syllablesEnabledSetting, true);
        }

        public ReadingLevelSetting GetReadingLevelSetting()
        {
            return GetSetting(ProgressID.readingLevelSetting, ReadingLevelSetting.Automatic);
        }

        private ProtoPlayerProgressData FindData(ProgressID id)
        {
            if (protoData.progressData == null)
            {
                return null;
            }
            for (int i = 0; i < protoData.progressData.Count; i++)
            {
                if (protoData.progressData[i].progressID == (ushort)id)
                {
                    return protoData.progressData[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Stamps the time of the change and reports it to the saver.
        /// </summary>
        internal void OnChanged(DataChangeImportance importance)
        {
            protoData.timeStamp = DateTime.UtcNow.Ticks;
            Changed(importance);
        }

        public override byte[] Serialize()
        {
            lock (protoData)
            {
                protoData.playedLevels = _playedLevels.ToProto();
                return protoData.SerializeProtoObject();
            }
        }

        /// <summary>
        /// Replaces the progress with the bytes of Serialize; null or empty bytes keep it.
        /// </summary>
        public void Deserialize(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
            {
                return;
            }
            ProtoPlayerProgress loaded = bytes.DeserializeProtoObject<ProtoPlayerProgress>();
            if (loaded == null)
            {
                return;
            }
            if (loaded.progressData == null)
            {
                loaded.progressData = new List<ProtoPlayerProgressData>();
            }
            protoData = loaded;
            _playedLevels = new PlayedLevels(this, loaded.playedLevels);
        }

        public override void SaveToDisk(byte[] data)
        {
            WriteDataFile(GetFile(PlayerID), data, "player progress");
        }

        public GraphoSerializableID GetSerializableID()
        {
            return GraphoSerializableID.PlayerProgress;
        }

        public static FileInfo GetFile(long playerID)
        {
            return DataStorage.Instance.GetPlayerGameFile(playerID, FILE_NAME);
        }

        /// <summary>
        /// The saved progress of the player, or null when none is saved or it cannot be read.
        /// </summary>
        public static PlayerProgress LoadFromFile(long playerID)
        {
            byte[] bytes = ReadDataFile(GetFile(playerID));
            if (bytes == null)
            {
                return null;
            }
            try
            {
                PlayerProgress progress = new PlayerProgress(playerID);
                progress.Deserialize(bytes);
                return progress;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }
    }
}
