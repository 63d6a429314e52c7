using System;
using System.IO;
using QuateVia.avatar;
using QuateVia.files;
using QuateVia.GraphoTools.serialization;
using QuateVia.player.alerts;
using QuateVia.Protobuf.Player;
using QuateVia.user;
using UnityEngine;

namespace QuateVia.player
{
    /// <summary>
    /// A player (a child) with a profile and game data. The profile is a ProtoPlayer saved with
    /// the player's server sync state in the player file (see PlayerHandler.SavePlayerToDisk);
    /// the progress, avatar settings, analysis data, progress overview, mini logs and thumbnail
    /// each have a file of their own in the player's folder and are loaded by the Load* calls.
    /// A negative ID marks a local (unregistered) player, ID 0 the test player.
    /// </summary>
    public partial class Player : IGraphoSerializable
    {
        private const byte FILE_VERSION = 1;
        private const string IMMIGRANT_LANGUAGE_KEY = "immigrantContentLang";
        public const string THUMBNAIL_FILE_NAME = "thumbnail.png";

        /// <summary>
        /// Longest player name accepted.
        /// </summary>
        public const int MAX_NAME_LENGTH = 30;

        public long playerID;
        public string playerName;
        public Gender gender;
        public bool excludedFromAnalysis;
        public string passCode;
        public bool isShared;
        public DateTime createdTimeStamp;

        /// <summary>
        /// A read-only player's data is not saved to the server (the test player, or a player the
        /// server reports the user may not change).
        /// </summary>
        public bool readOnly;

        /// <summary>
        /// The local ID that a registered player had before registration (0 if none).
        /// </summary>
        public long localPlayerID;

        public PlayerProgress progress;
        public PlayerAvatarSettings avatarSettings;
        public AnalysisData analysisData;
        public ProgressOverview progressOverview;
        public AvatarColors avatarColors;
        public PlayerAlerts alerts;

        private string researchCode;
        private string immigrantContentLanguage;
        private long profileTimeStamp;
        private PlayerMiniLogs miniLogs;

        private long localGraphoPoints;
        private long serverGraphoPoints;
        private DateTime loadedServerDataTimeStamp;
        private DateTime currentKnownServerDataTimeStamp;
        private int currentKnownServerDataVersion;
        private DateTime latestDownloadedLog;
        private DateTime latestDownloadedMinilog;
        private DateTime latestLogOnServer;
        private DateTime latestMinilogOnServer;
        private DateTime profileLoadedFromServerTimeStamp;

        /// <summary>
        /// An empty player, to be filled by Deserialize.
        /// </summary>
        public Player()
        {
        }

        /// <summary>
        /// A new player with fresh progress, avatar settings and analysis data.
        /// </summary>
        public Player(long playerID)
        {
            this.playerID = playerID;
            createdTimeStamp = DateTime.UtcNow;
            progress = new PlayerProgress(playerID);
            avatarColors = new AvatarColors(progress);
            avatarSettings = new PlayerAvatarSettings(playerID, gender);
            analysisData = new AnalysisData(playerID);
        }

        public bool IsRegistered
        {
            get { return playerID > 0; }
        }

        public bool IsTestPlayer
        {
            get { return playerID == PlayerHandler.TEST_PLAYER_ID; }
        }

        public string ResearchCode
        {
            get { return researchCode; }
            set { researchCode = value; ProfileChanged(); }
        }

        /// <summary>
        /// Content language chosen for the immigrant edition (ISO code); read from the progress
        /// overview when not set in memory.
        /// </summary>
        public string ImmigrantContentLanguage
        {
            get
            {
                if (immigrantContentLanguage == null && progressOverview != null)
                {
                    return progressOverview.GetString(IMMIGRANT_LANGUAGE_KEY);
                }
                return immigrantContentLanguage;
            }
            set { immigrantContentLanguage = value; }
        }

        public PlayedLevels playedLevels
        {
            get { return progress != null ? progress.playedLevels : null; }
        }

        public PlayerMiniLogs MiniLogs
        {
            get
            {
                if (miniLogs == null)
                {
                    miniLogs = new PlayerMiniLogs(this);
                }
                return miniLogs;
            }
        }

        #region Server sync state

        /// <summary>
        /// Points counting the changes made on this device; data with more points than the
        /// server's copy needs sending.
        /// </summary>
        public long LocalGraphoPoints
        {
            get { return localGraphoPoints; }
            set { localGraphoPoints = value; ProfileChanged(); }
        }

        /// <summary>
        /// Points of the data the server is known to have.
        /// </summary>
        public long ServerGraphoPoints
        {
            get { return serverGraphoPoints; }
            set { serverGraphoPoints = value; ProfileChanged(); }
        }

        /// <summary>
        /// Server time stamp of the game state this device last loaded or sent.
        /// </summary>
        public DateTime LoadedServerDataTimeStamp
        {
            get { return loadedServerDataTimeStamp; }
            set { loadedServerDataTimeStamp = value; ProfileChanged(); }
        }

        /// <summary>
        /// Newest server time stamp of the game state known on this device.
        /// </summary>
        public DateTime CurrentKnownServerDataTimeStamp
        {
            get { return currentKnownServerDataTimeStamp; }
            set { currentKnownServerDataTimeStamp = value; ProfileChanged(); }
        }

        public int CurrentKnownServerDataVersion
        {
            get { return currentKnownServerDataVersion; }
            set { currentKnownServerDataVersion = value; ProfileChanged(); }
        }

        public DateTime LatestDownloadedLog
        {
            get { return latestDownloadedLog; }
            set { latestDownloadedLog = value; ProfileChanged(); }
        }

        public DateTime LatestDownloadedMinilog
        {
            get { return latestDownloadedMinilog; }
            set { latestDownloadedMinilog = value; ProfileChanged(); }
        }

        public DateTime LatestLogOnServer
        {
            get { return latestLogOnServer; }
            set { latestLogOnServer = value; ProfileChanged(); }
        }

        public DateTime LatestMinilogOnServer
        {
            get { return latestMinilogOnServer; }
            set { latestMinilogOnServer = value; ProfileChanged(); }
        }

        public DateTime ProfileLoadedFromServerTimeStamp
        {
            get { return profileLoadedFromServerTimeStamp; }
            set { profileLoadedFromServerTimeStamp = value; ProfileChanged(); }
        }

        public void ChangeGraphoPointsCount(int amount)
        {
            LocalGraphoPoints += amount;
        }

        /// <summary>
        /// True when the data on this device is newer than the server's copy.
        /// </summary>
        public bool HasUnsynchedGameData()
        {
            return LocalGraphoPoints > ServerGraphoPoints;
        }

        public bool HasUnSynchedLogs()
        {
            return MiniLogs.HasUnsynchedLogs();
        }

        private void ProfileChanged()
        {
            PlayerDataSaver.ProfileChanged(this);
        }

        #endregion

        #region Loading and saving

        /// <summary>
        /// Loads every part of the player's data from this device.
        /// </summary>
        public void LoadLocalData()
        {
            LoadLocalPlayerProgress();
            LoadLocalAvatarSettings();
            LoadLocalAnalysisData();
            LoadLocalProgressOverview(false);
            LoadAvatarColors();
            LoadAlerts();
        }

        /// <summary>
        /// Saves every loaded part of the player's data and the player file.
        /// </summary>
        public void SaveLocalData()
        {
            if (IsTestPlayer)
            {
                return;
            }
            PlayerHandler.SavePlayerToDisk(this);
            if (progress != null)
            {
                progress.SaveToDisk(progress.Serialize());
            }
            if (avatarSettings != null)
            {
                avatarSettings.SaveToDisk(avatarSettings.Serialize());
            }
            if (analysisData != null)
            {
                analysisData.SaveToDisk(analysisData.Serialize());
            }
            if (progressOverview != null)
            {
                if (immigrantContentLanguage != null)
                {
                    progressOverview.SetString(IMMIGRANT_LANGUAGE_KEY, immigrantContentLanguage);
                }
                progressOverview.SaveToDisk(playerID);
            }
        }

        /// <summary>
        /// The Load* calls give the loaded part the player's ID, as its file may still hold the ID
        /// the player had before registration.
        /// </summary>
        public void LoadLocalPlayerProgress()
        {
            progress = (IsTestPlayer ? null : PlayerProgress.LoadFromFile(playerID)) ?? new PlayerProgress(playerID);
            progress.PlayerID = playerID;
        }

        public void LoadLocalAvatarSettings()
        {
            avatarSettings = PlayerAvatarSettings.LoadFromFile(playerID) ?? new PlayerAvatarSettings(playerID, gender);
            avatarSettings.PlayerID = playerID;
        }

        public void LoadLocalAnalysisData()
        {
            analysisData = IsTestPlayer ? new AnalysisData(playerID) : AnalysisData.LoadFromFile(playerID);
            analysisData.PlayerID = playerID;
        }

        /// <summary>
        /// Loads the progress overview, and the alerts that depend on it when asked.
        /// </summary>
        public void LoadLocalProgressOverview(bool loadAlerts = true)
        {
            progressOverview = ProgressOverview.LoadFromFile(playerID);
            if (loadAlerts)
            {
                LoadAlerts();
            }
        }

        /// <summary>
        /// Works out the alerts from the progress overview with the alert processors of the game.
        /// </summary>
        public void LoadAlerts()
        {
            if (progressOverview == null)
            {
                LoadLocalProgressOverview(false);
            }
            alerts = PlayerAlerts.Evaluate(this);
        }

        /// <summary>
        /// Reads the unlocked avatar colours from the progress; call after the progress changes.
        /// </summary>
        public void LoadAvatarColors()
        {
            if (progress == null)
            {
                LoadLocalPlayerProgress();
            }
            avatarColors = new AvatarColors(progress);
        }

        /// <summary>
        /// Stamps the overview with the time played so far (the modules ended and the running one)
        /// and now as the last play time, and saves it.
        /// </summary>
        public void UpdateProgressOverviewTimes()
        {
            if (progressOverview == null)
            {
                LoadLocalProgressOverview(false);
            }
            if (analysisData != null)
            {
                progressOverview.totalPlayTime = (long)(analysisData.TotalGameTimeSeconds + ModuleTime.instance.elapsedModuleTime.TotalSeconds);
            }
            progressOverview.lastPlayedTimeStamp = DateTime.UtcNow;
            progressOverview.SaveToDisk(playerID);
        }

        /// <summary>
        /// The profile and sync state as saved in the player file: a version byte, the
        /// ProtoPlayer bytes, then the sync state.
        /// </summary>
        public byte[] Serialize()
        {
            ProtoPlayer proto = new ProtoPlayer();
            proto.playerID = playerID;
            proto.playerName = playerName ?? string.Empty;
            proto.gender = (byte)gender;
            proto.excludeFromAnalysis = excludedFromAnalysis;
            proto.timeStamp = profileTimeStamp = DateTime.UtcNow.Ticks;
            proto.additionalText = researchCode;
            proto.created = createdTimeStamp.Ticks;
            proto.localPlayerID = localPlayerID;
            proto.passCode = passCode;
            proto.isShared = isShared;

            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                byte[] protoBytes = proto.SerializeProtoObject();
                writer.Write(FILE_VERSION);
                writer.Write(protoBytes.Length);
                writer.Write(protoBytes);
                writer.Write(localGraphoPoints);
                writer.Write(serverGraphoPoints);
                writer.Write(loadedServerDataTimeStamp.Ticks);
                writer.Write(currentKnownServerDataTimeStamp.Ticks);
                writer.Write(currentKnownServerDataVersion);
                writer.Write(latestDownloadedLog.Ticks);
                writer.Write(latestDownloadedMinilog.Ticks);
                writer.Write(latestLogOnServer.Ticks);
                writer.Write(latestMinilogOnServer.Ticks);
                writer.Write(profileLoadedFromServerTimeStamp.Ticks);
                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads the bytes of Serialize into this player.
        /// </summary>
        public void Deserialize(byte[] data)
        {
            using (MemoryStream stream = new MemoryStream(data))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                byte version = reader.ReadByte();
                if (version != FILE_VERSION)
                {
                    throw new InvalidDataException("Unknown player file version " + version);
                }
                ProtoPlayer proto = reader.ReadBytes(reader.ReadInt32()).DeserializeProtoObject<ProtoPlayer>();
                playerID = proto.playerID;
                playerName = proto.playerName;
                gender = (Gender)proto.gender;
                excludedFromAnalysis = proto.excludeFromAnalysis;
                profileTimeStamp = proto.timeStamp;
                researchCode = proto.additionalText;
                createdTimeStamp = new DateTime(proto.created);
                localPlayerID = proto.localPlayerID;
                passCode = proto.passCode;
                isShared = proto.isShared;

                localGraphoPoints = reader.ReadInt64();
                serverGraphoPoints = reader.ReadInt64();
                loadedServerDataTimeStamp = new DateTime(reader.ReadInt64());
                currentKnownServerDataTimeStamp = new DateTime(reader.ReadInt64());
                currentKnownServerDataVersion = reader.ReadInt32();
                latestDownloadedLog = new DateTime(reader.ReadInt64());
                latestDownloadedMinilog = new DateTime(reader.ReadInt64());
                latestLogOnServer = new DateTime(reader.ReadInt64());
                latestMinilogOnServer = new DateTime(reader.ReadInt64());
                profileLoadedFromServerTimeStamp = new DateTime(reader.ReadInt64());
            }
        }

        /// <summary>
        /// Moves the player to a new ID: its folder and files, its data parts, the groups that
        /// list it and the loaded-player cache. A new research code given here replaces the old.
        /// </summary>
        public void ChangePlayerID(long oldPlayerID, long newPlayerID, string oldResearchCode = null, string newResearchCode = null)
        {
            if (oldPlayerID == newPlayerID)
            {
                return;
            }

            DirectoryInfo oldDir = DataStorage.Instance.GetPlayerDir(oldPlayerID);
            DirectoryInfo newDir = DataStorage.Instance.GetPlayerDir(newPlayerID);
            if (oldDir.Exists)
            {
                if (newDir.Exists)
                {
                    FileOperations.DelTree(true, newDir);
                    newDir.Refresh();
                }
                if (!newDir.Parent.Exists)
                {
                    newDir.Parent.Create();
                }
                oldDir.MoveTo(newDir.FullName);
                FileInfo movedPlayerFile = new FileInfo(Path.Combine(newDir.FullName, PlayerHandler.GetPlayerFileName(oldPlayerID)));
                if (movedPlayerFile.Exists)
                {
                    movedPlayerFile.Delete();
                }
            }

            playerID = newPlayerID;
            if (oldPlayerID < 0 && newPlayerID > 0)
            {
                localPlayerID = oldPlayerID;
            }
            if (newResearchCode != null && newResearchCode != oldResearchCode)
            {
                researchCode = newResearchCode;
            }
            if (progress != null)
            {
                progress.PlayerID = newPlayerID;
            }
            if (avatarSettings != null)
            {
                avatarSettings.PlayerID = newPlayerID;
            }
            if (analysisData != null)
            {
                analysisData.PlayerID = newPlayerID;
            }
            miniLogs = null;

            UserHandler.Instance.ReplacePlayerIDInGroups(oldPlayerID, newPlayerID);

            PlayerHandler.CachePlayer(this);
            if (newPlayerID != PlayerHandler.TEST_PLAYER_ID && oldPlayerID != PlayerHandler.TEST_PLAYER_ID)
            {
                SaveLocalData();
            }
        }

        #endregion

        #region Thumbnail

        /// <summary>
        /// True when there is no thumbnail, or the avatar has been saved since it was made.
        /// </summary>
        public bool ThumbnailNeedsUpdating
        {
            get
            {
                FileInfo thumbnail = GetThumbnailFile();
                if (!thumbnail.Exists)
                {
                    return true;
                }
                FileInfo avatarFile = PlayerAvatarSettings.GetFile(playerID);
                return avatarFile.Exists && avatarFile.LastWriteTimeUtc > thumbnail.LastWriteTimeUtc;
            }
        }

        public void SaveThumbnail(Texture2D texture)
        {
            if (texture == null || IsTestPlayer)
            {
                return;
            }
            FileInfo file = GetThumbnailFile();
            if (!file.Directory.Exists)
            {
                file.Directory.Create();
            }
            File.WriteAllBytes(file.FullName, texture.EncodeToPNG());
        }

        /// <summary>
        /// The saved thumbnail, or null when there is none.
        /// </summary>
        public Texture2D LoadThumbnail()
        {
            FileInfo file = GetThumbnailFile();
            if (!file.Exists)
            {
                return null;
            }
            Texture2D texture = new Texture2D(2, 2);
            return texture.LoadImage(File.ReadAllBytes(file.FullName)) ? texture : null;
        }

        private FileInfo GetThumbnailFile()
        {
            return DataStorage.Instance.GetPlayerGameFile(playerID, THUMBNAIL_FILE_NAME);
        }

        #endregion

        public GraphoSerializableID GetSerializableID()
        {
            return GraphoSerializableID.Player;
        }

        public override string ToString()
        {
            return "[Player " + playerID + " " + playerName + "]";
        }

        /// <summary>
        /// The name with control characters removed, runs of white space made one space, and the
        /// ends trimmed.
        /// </summary>
        public static string CleanPlayerName(string name)
        {
            if (name == null)
            {
                return string.Empty;
            }
            System.Text.StringBuilder cleaned = new System.Text.StringBuilder(name.Length);
            bool lastWasSpace = false;
            foreach (char c in name)
            {
                if (char.IsWhiteSpace(c))
                {
                    if (!lastWasSpace && cleaned.Length > 0)
                    {
                        cleaned.Append(' ');
                    }
                    lastWasSpace = true;
                }
                else if (!char.IsControl(c))
                {
                    cleaned.Append(c);
                    lastWasSpace = false;
                }
            }
            return cleaned.ToString().TrimEnd();
        }

        /// <summary>
        /// True for a name that is not empty once cleaned and fits MAX_NAME_LENGTH.
        /// </summary>
        public static bool IsPlayerNameOK(string name)
        {
            string cleaned = CleanPlayerName(name);
            return cleaned.Length > 0 && cleaned.Length <= MAX_NAME_LENGTH;
        }
    }
}
