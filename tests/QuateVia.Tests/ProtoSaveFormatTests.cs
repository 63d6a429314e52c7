/*
 * Checks that protobuf-net writes and reads back the save messages for players, avatars, progress,
 * users, world state and mini logs without losing fields. Each test builds messages with values
 * that differ from the defaults, such as negative numbers, false flags and nested lists and
 * dictionaries. It passes them through RoundTrip and compares the results field by field, often as
 * tuples. No files or engine state are used, so the class needs no setup or teardown.
 */
using System.Collections.Generic;
using System.IO;
using ProtoBuf;
using QuateVia.Protobuf.GameObject;
using QuateVia.Protobuf.Logging;
using QuateVia.Protobuf.Player;
using QuateVia.Protobuf.User;
using Xunit;

namespace QuateVia.Tests
{
	/// <summary>
	/// The save formats of parts 001 and 003 (players, users, the map, the mini logs), written and read back with protobuf-net.
	/// </summary>
	public class ProtoSaveFormatTests
	{
		static T RoundTrip<T>(T value)
		{
			using (var stream = new MemoryStream())
			{
				Serializer.Serialize(stream, value);
				// Without rewinding, Deserialize would start at the end of the written bytes and
				// return an empty message.
				stream.Position = 0;
				return Serializer.Deserialize<T>(stream);
			}
		}

		[Fact]
		public void PlayerWithProgressAvatarAndPlayedLevelsReadsBackEqual()
		{
			// Fields get values other than their defaults, because a default value would read back
			// equal even if it were never written.
			var player = new ProtoPlayer { playerID = 7, playerName = "Aino", gender = 1, excludeFromAnalysis = true, passCode = "1234", created = 99 };
			// The negative skinColor and equipped item check that signed numbers survive encoding.
			var avatar = new ProtoAvatarSettings { playerID = 7, gender = 1, skinColor = -5, equippedItems = new List<int> { 3, -4 }, newAvatarHeadModel = 2 };
			var level = new ProtoPlayedLevel { levelName = "L1", timesTried = 3, timesPassedOrSkipped = 2 };
			// The arguments are correct, wrong and time stamp, in the same order as the check at
			// the end compares them.
			level.levelResults.Add(new ProtoPlayedLevelResult(8, 2, 1234));
			var progress = new ProtoPlayerProgress
			{
				playerID = 7, coinCount = 42, timeStamp = 5,
				progressData = new List<ProtoPlayerProgressData> { new ProtoPlayerProgressData { progressID = 2, dataType = 1, bytes = new byte[] { 1, 2, 3 } } },
				playedLevels = new ProtoPlayedLevels { levels = new Dictionary<string, ProtoPlayedLevel> { { "L1", level } } },
			};

			var p = RoundTrip(player);
			var a = RoundTrip(avatar);
			var g = RoundTrip(progress);

			// Gender and the level counters are cast to int so they compare with plain integer
			// tuples.
			Assert.Equal(("Aino", 1, true, "1234", 99L), (p.playerName, (int)p.gender, p.excludeFromAnalysis, p.passCode, p.created));
			Assert.Equal(new List<int> { 3, -4 }, a.equippedItems);
			Assert.Equal(-5, a.skinColor);
			// hairColorPrefabID is never set, so this compares the avatar's default value with the
			// value read back.
			Assert.Equal(avatar.hairColorPrefabID, a.hairColorPrefabID);
			Assert.Equal(2, a.newAvatarHeadModel);
			Assert.Equal(42, g.coinCount);
			Assert.Equal(new byte[] { 1, 2, 3 }, g.progressData[0].bytes);
			var readLevel = g.playedLevels.levels["L1"];
			Assert.Equal((3, 2), ((int)readLevel.timesTried, (int)readLevel.timesPassedOrSkipped));
			Assert.Equal((8, 2, 1234L), ((int)readLevel.levelResults[0].correct, (int)readLevel.levelResults[0].wrong, readLevel.levelResults[0].timeStamp));
		}

		[Fact]
		public void UsersSaveWithGroupRightsReadsBackEqual()
		{
			var user = new ProtoUser
			{
				userID = 11, userName = "teacher", userType = 2, timeStamp = 3, playerIDs = new List<long> { 7, 8 },
				currentPlayerGroupID = 21,
				playerGroupRights = new List<ProtoPlayerGroupRights> { new ProtoPlayerGroupRights { userID = 11, groupID = 21, rightsType = 3 } },
			};
			var save = RoundTrip(new ProtoUsersSave { users = new List<ProtoUser> { user } });

			var u = Assert.Single(save.users);
			Assert.Equal((11L, "teacher", 2, 21L), (u.userID, u.userName, (int)u.userType, u.currentPlayerGroupID));
			Assert.Equal(new List<long> { 7, 8 }, u.playerIDs);
			var rights = Assert.Single(u.playerGroupRights);
			Assert.Equal((11L, 21L, 3), (rights.userID, rights.groupID, rights.rightsType));
		}

		[Fact]
		public void WorldStateDynamicPrefabReadsBackAsItsSubtype()
		{
			var prefab = new ProtoDynamicPrefab { name = "Pet", objectSceneID = 4, prefabAssetPath = "pets/cat", position = new ProtoVector3(1, 2, 3), isActive = false };
			// The list is typed as the base ProtoGameObject, so getting a ProtoDynamicPrefab back
			// shows the subtype is written into the data and restored.
			var objects = RoundTrip(new List<ProtoGameObject> { prefab });
			var world = RoundTrip(new ProtoWorldState { sceneName = "Map", randomSeed = 17, additionalScenes = new List<string> { "Booster" } });

			var read = Assert.IsType<ProtoDynamicPrefab>(Assert.Single(objects));
			Assert.Equal(("Pet", 4, "pets/cat", false), (read.name, read.objectSceneID, read.prefabAssetPath, read.isActive));
			Assert.Equal((1f, 2f, 3f), (read.position.x, read.position.y, read.position.z));
			Assert.Equal(("Map", 17, "Booster"), (world.sceneName, world.randomSeed, world.additionalScenes[0]));
		}

		[Fact]
		public void MiniLogArchiveWithTrialsReadsBackEqual()
		{
			var log = new ProtoMiniLog { levelName = "L2", startDate = 100, levelTime = 12.5f };
			// Each time field has its own value, so two swapped fields would fail the tuple
			// comparison.
			log.trials.Add(new ProtoMiniLogTrial { target = "ka", answer = "ko", answerWasCorrect = false, trialTime = 2.5f, trialSelectableTime = 2f, pauseTime = 0.5f });
			var archive = RoundTrip(new ProtoMiniLogArchive { playerID = 7, miniLogs = new List<ProtoMiniLog> { log } });

			var l = Assert.Single(archive.miniLogs);
			Assert.Equal(("L2", 100L, 12.5f), (l.levelName, l.startDate, l.levelTime));
			var t = Assert.Single(l.trials);
			Assert.Equal(("ka", "ko", false, 2.5f, 2f, 0.5f), (t.target, t.answer, t.answerWasCorrect, t.trialTime, t.trialSelectableTime, t.pauseTime));
		}
	}
}
