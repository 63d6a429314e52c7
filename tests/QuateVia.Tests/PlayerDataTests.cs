/*
 * Saves players, users and player groups through PlayerHandler, UserHandler and the groups, then
 * reloads them from a fresh data folder. Each test writes its data, then recreates DataStorage and
 * rereads the users, so the checked values come from disk and not from objects still held in
 * memory. The constructor points Application.persistentDataPath at a unique temporary folder
 * before creating the storage. Dispose exits the player, flushes PlayerDataSaver, clears the cache
 * and deletes that folder. The last test feeds made-up mini logs through a PlayerDataProcessor and
 * checks the alerts and stats, then rebuilds them for the reloaded player.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QuateVia.adaptation;
using QuateVia.files;
using QuateVia.player;
using QuateVia.player.alerts;
using QuateVia.player.stats;
using QuateVia.Protobuf.Logging;
using QuateVia.Protobuf.User;
using QuateVia.user;
using UnityEngine;
using Xunit;

namespace QuateVia.Tests
{
    /// <summary>
    /// Players, users and groups saved and loaded back through PlayerHandler and UserHandler,
    /// and level results reaching the stats provider and the alert processors.
    /// </summary>
    public class PlayerDataTests : IDisposable
    {
        /// <summary>
        /// The GUID suffix gives each test instance its own folder, so separate runs do not read
        /// each other's saves.
        /// </summary>
        private readonly string dataPath = Path.Combine(Path.GetTempPath(), "QuateViaPlayerTests_" + Guid.NewGuid().ToString("N"));

        public PlayerDataTests()
        {
            EngineLoop.Reset();
            // This is set before DataStorage.CreateInstance and the user reread below, so both
            // work on the temporary folder.
            Application.persistentDataPath = dataPath;
            DataStorage.CreateInstance(new LaunchConfig(GameID.Ekapeli));
            NewStart.ReadUsersAgain();
            PlayerHandler.ClearLoadedPlayerCache();
        }

        public void Dispose()
        {
            PlayerHandler.ExitPlayer();
            // Pending player data is flushed here, before the folder is deleted at the end of
            // Dispose.
            PlayerDataSaver.Instance.SaveToDisk();
            PlayerHandler.ClearLoadedPlayerCache();
            // Cleared so the path of the folder about to be deleted does not stay set after this
            // test.
            Application.persistentDataPath = null;
            EngineLoop.Reset();
            if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
        }

        /// <summary>
        /// A local player created the way the new player form does it.
        /// </summary>
        private static Player CreateLocalPlayer(string name)
        {
            Player player = new Player(PlayerHandler.GetUniqueTempPlayerID());
            player.playerName = name;
            player.progress.SetSetting(ProgressID.letterCase, ItemCase.UPPER);
            // The callback ignores the registration result, so the tests use the player as soon as
            // RegisterNewPlayer returns.
            PlayerHandler.RegisterNewPlayer(player, new List<long>(), (result, p, oldID, newID) => { });
            return player;
        }

        private static ProtoMiniLog MiniLog(string levelName, int correct, int wrong)
        {
            // The first correct trials answer their target and the rest answer another syllable;
            // for example MiniLog(name, 6, 14) gives 20 trials with 6 right, a correct fraction of
            // 6 / 20 = 0.3.
            ProtoMiniLog log = new ProtoMiniLog { levelName = levelName, startDate = DateTime.UtcNow.Ticks, levelTime = 40f };
            for (int i = 0; i < correct + wrong; i++)
            {
                log.trials.Add(new ProtoMiniLogTrial { target = "ka", answer = i < correct ? "ka" : "ko", answerWasCorrect = i < correct, trialTime = 2f });
            }
            return log;
        }

        [Fact]
        public void PlayerWithProgressAndAvatarSettingsIsSavedAndLoadedBackEqual()
        {
            Player player = new Player(PlayerHandler.GetUniqueTempPlayerID());
            player.playerName = "Aino";
            player.gender = Gender.girl;
            player.ResearchCode = "R-17";
            player.avatarSettings.Gender = Gender.girl;
            player.avatarSettings.HairColorPrefabID = 416910926;
            player.progress.SetSetting(ProgressID.letterCase, ItemCase.UPPER);
            player.progress.ChangeCoinCount(12);
            player.progress.SetSetting(ProgressID.levelQueue, new List<string> { "Demo:1", "Stream 1:Level 2" });
            player.progress.PutToDictionary(ProgressID.BirdFeathers, "red", true);
            player.progress.playedLevels.AddTimes("Stream 1:Level 1", 2, 1);
            PlayerHandler.RegisterNewPlayer(player, new List<long>(), (result, p, oldID, newID) => { });

            // Clearing the cache and recreating the storage before rereading the users makes
            // GetPlayer build a new object from the saved data, which Assert.NotSame then checks.
            PlayerHandler.ClearLoadedPlayerCache();
            DataStorage.CreateInstance(new LaunchConfig(GameID.Ekapeli));
            NewStart.ReadUsersAgain();
            Player loaded = UserHandler.Instance.CurrentUser.GetPlayer(player.playerID);
            Assert.NotNull(loaded);
            Assert.NotSame(player, loaded);
            // The progress and avatar values are read only after LoadLocalData has been called on
            // the reloaded player.
            loaded.LoadLocalData();

            Assert.Equal("Aino", loaded.playerName);
            Assert.Equal(Gender.girl, loaded.gender);
            Assert.Equal("R-17", loaded.ResearchCode);
            Assert.Equal(player.createdTimeStamp, loaded.createdTimeStamp);
            Assert.False(loaded.IsRegistered);
            Assert.Equal(12, loaded.progress.CoinCount);
            Assert.Equal(ItemCase.UPPER, loaded.progress.GetLetterCase());
            Assert.Equal(new List<string> { "Demo:1", "Stream 1:Level 2" }, loaded.progress.GetSetting<List<string>>(ProgressID.levelQueue));
            Assert.True(loaded.progress.GetFromDictionary(ProgressID.BirdFeathers, "red", false));
            Assert.Equal(2, loaded.playedLevels.GetTimesTriedAllLevels());
            Assert.Equal(1, loaded.playedLevels.GetTimesPassed());
            Assert.Equal(Gender.girl, loaded.avatarSettings.Gender);
            Assert.Equal(416910926, loaded.avatarSettings.HairColorPrefabID);
            // Comparing the serialized forms also catches any field that is not asserted one by
            // one above.
            Assert.Equal(player.progress.Serialize(), loaded.progress.Serialize());
            Assert.Equal(player.avatarSettings.Serialize(), loaded.avatarSettings.Serialize());
        }

        [Fact]
        public void UserWithTwoGroupsIsSavedAndLoaded()
        {
            User user = new User(42, "teacher@example.com");
            user.RefreshToken = "refresh-1";
            UserHandler.Instance.AddUser(user);
            long[][] members = { new long[] { 7, 8 }, new long[] { 8, 9 } };
            for (int i = 0; i < 2; i++)
            {
                // Groups 101 and 102 get the names Class 1A and Class 1B from 'A' + i, and player
                // 8 belongs to both, so a shared member must survive in each group's own file.
                PlayerGroup group = user.CreatePlayerGroup(101 + i, "Class 1" + (char)('A' + i));
                foreach (long id in members[i]) group.AddPlayer(new Player(id));
                group.SaveToFile();
                user.playerGroupRights.Add(new ProtoPlayerGroupRights { userID = 42, groupID = 101 + i, rightsType = (int)GroupRightsType.OWNER });
            }
            // The second group is made current, so reading back 102 shows the current group is
            // saved and not just taken as the first one.
            user.CurrentGroup = user.LoadPlayerGroup(102);
            UserHandler.Instance.SaveToFile();

            DataStorage.CreateInstance(new LaunchConfig(GameID.Ekapeli));
            NewStart.ReadUsersAgain();
            // The name is looked up with different letter case than it was saved with, so the test
            // expects FindUser to ignore case.
            User loaded = UserHandler.Instance.FindUser("TEACHER@example.com");
            Assert.NotNull(loaded);
            Assert.NotSame(user, loaded);
            Assert.Equal(42, loaded.UserID);
            Assert.False(loaded.isLocal);
            Assert.Equal("refresh-1", loaded.RefreshToken);
            Assert.Equal(2, loaded.playerGroupRights.Count);
            Assert.Equal(102, loaded.CurrentGroup.groupID);
            List<PlayerGroup> groups = loaded.GetAllPlayerGroups();
            PlayerGroup first = groups.Find(g => g.groupID == 101);
            PlayerGroup second = groups.Find(g => g.groupID == 102);
            Assert.Equal("Class 1A", first.groupName);
            Assert.Equal(new List<long> { 7, 8 }, first.playerIDs);
            Assert.Equal("Class 1B", second.groupName);
            Assert.Equal(new List<long> { 8, 9 }, second.playerIDs);
            // No group 103 was created, so loading it gives null, and the local user still exists
            // after the users are read back.
            Assert.Null(loaded.LoadPlayerGroup(103));
            Assert.NotNull(UserHandler.Instance.GetUser(User.LOCAL_USER_ID));
        }

        [Fact]
        public void LevelResultsRaiseTheAlertOfTheirProcessorsRuleAndReachTheStats()
        {
            // The processor gets three listeners: the stats provider and two alert processors,
            // which each level result reaches.
            PlayerDataProcessor processor = new PlayerDataProcessor();
            processor.AddListener(new GraphoLearnPlayerStatsProvider(true, true));
            processor.AddListener(new OverallPercentageAlertProcessor());
            processor.AddListener(new ReverseReadingAlertProcessor());

            // 6 of 20 right is under the 50 % of a high alert; no answer reverses its target.
            Player struggling = CreateLocalPlayer("Eino");
            processor.ProcessLevelResult(struggling, MiniLog("Stream 1:Level 1", 6, 14));
            Assert.Equal(PlayerAlertLevel.HighAlert, struggling.alerts.GetLevel("OverallPercentage"));
            Assert.Equal(PlayerAlertLevel.NoAlert, struggling.alerts.GetLevel("ReverseReading"));
            // Six right out of twenty trials is 0.3, compared to three decimal places.
            Assert.Equal(0.3f, BasePlayerStatsProvider.GetCorrectFraction(struggling), 3);
            Assert.Single(struggling.MiniLogs.miniLogs);
            // The processed log is kept on the player and counted as not yet synched.
            Assert.True(struggling.HasUnSynchedLogs());

            // 19 of 20 right raises nothing.
            Player doingWell = CreateLocalPlayer("Aada");
            processor.ProcessLevelResult(doingWell, MiniLog("Stream 1:Level 1", 19, 1));
            Assert.Equal(PlayerAlertLevel.NoAlert, doingWell.alerts.HighestLevel);

            // The stats and alert state are saved: rebuilt from the saved log they are the same.
            PlayerHandler.ClearLoadedPlayerCache();
            // Once the cache is cleared, the player is read back and RebuildPlayerData recomputes
            // its stats from the saved log, so the 0.3 and the high alert must come from saved
            // data.
            Player reloaded = UserHandler.Instance.CurrentUser.GetPlayer(struggling.playerID);
            reloaded.LoadLocalData();
            processor.RebuildPlayerData(reloaded);
            Assert.Equal(PlayerAlertLevel.HighAlert, PlayerAlerts.Evaluate(reloaded, processor).GetLevel("OverallPercentage"));
            Assert.Equal(0.3f, BasePlayerStatsProvider.GetCorrectFraction(reloaded), 3);
        }
    }
}
