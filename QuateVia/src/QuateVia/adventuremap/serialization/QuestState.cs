using System.Collections.Generic;
using System.IO;
using QuateVia.player;
using UnityEngine;

namespace QuateVia.adventuremap.serialization
{
	/// <summary>
	/// The player's quests on the adventure map: the quest running now (where it started and the
	/// object to find) and the quests done. Saved in the player's progress (AdventureQuestState).
	/// </summary>
	public class QuestState
	{
		private const byte VERSION = 1;

		/// <summary>
		/// A running quest: its ID, the map instance it runs on, the node that started it and the
		/// object it asks for (0 = none).
		/// </summary>
		public class Quest
		{
			public string questID;
			public string mapInstance;
			public int introObjectID;
			public int targetObjectID;
		}

		private readonly HashSet<string> completedQuests = new HashSet<string>();

		public Quest ActiveQuest { get; private set; }

		public ICollection<string> CompletedQuests
		{
			get { return completedQuests; }
		}

		/// <summary>
		/// Levels passed when the last quest started; the quest interval counts from here.
		/// </summary>
		public int LevelsPassedAtLastQuest { get; private set; }

		public void StartQuest(QuestAsset quest, string mapInstance, int introObjectID, int targetObjectID, int levelsPassed)
		{
			ActiveQuest = new Quest
			{
				questID = quest.ID,
				mapInstance = mapInstance,
				introObjectID = introObjectID,
				targetObjectID = targetObjectID
			};
			LevelsPassedAtLastQuest = levelsPassed;
		}

		/// <summary>
		/// Ends the running quest as done: it is recorded, its reward given, the banner shown and
		/// the paths beyond its node opened.
		/// </summary>
		public void CompleteActiveQuest()
		{
			Quest quest = ActiveQuest;
			if (quest == null) { return; }
			ActiveQuest = null;
			completedQuests.Add(quest.questID);

			QuestAsset asset = null;
			if (AdventureMapLevelSelector.HasInstance && AdventureMapLevelSelector.Instance.questAssets != null)
			{
				asset = AdventureMapLevelSelector.Instance.questAssets.GetQuest(quest.questID);
			}
			if (asset != null)
			{
				GiveReward(asset);
				QuestCompletionBanner.Open(1f, asset.rewardType);
			}

			if (AdventureMap.HasInstance && AdventureState.HasInstance())
			{
				IdentifiableMapObject introNode = AdventureMap.Instance.FindMapObjectByID(quest.introObjectID);
				if (introNode != null)
				{
					AdventureState.Instance.QueueLevelCreation(introNode);
				}
			}
		}

		private static void GiveReward(QuestAsset asset)
		{
			Player player = PlayerHandler.CurrentPlayer;
			if (player == null) { return; }
			switch (asset.rewardType)
			{
				case QuestAsset.QuestRewardType.Coins:
					player.progress.ChangeCoinCount(asset.rewardAmount);
					break;
				case QuestAsset.QuestRewardType.Points:
					PointsCounter.Increase(asset.rewardAmount);
					break;
				case QuestAsset.QuestRewardType.Card:
					Card card = game.CardsMap.Instance.GetCard(asset.rewardAmount);
					if (card != null)
					{
						treasure.TreasureCard.AddCardToPlayerProfile(card, true);
					}
					break;
			}
		}

		/// <summary>
		/// Called every frame on the map: the running quest of this map is done once its object is
		/// gone (collected, destroyed or hidden).
		/// </summary>
		internal void UpdateActiveQuest(AdventureMap map)
		{
			Quest quest = ActiveQuest;
			if (quest == null || quest.targetObjectID == 0 || !AdventureState.HasInstance() ||
				quest.mapInstance != AdventureState.Instance.CurrentMapInstance)
			{
				return;
			}
			IdentifiableMapObject target = map.FindMapObjectByID(quest.targetObjectID);
			if (target == null || !target.gameObject.activeInHierarchy)
			{
				CompleteActiveQuest();
			}
		}

		/// <summary>
		/// Drops the running quest when its map instance is dropped from the history.
		/// </summary>
		public void DeleteQuestDataForMap(string mapInstance)
		{
			if (ActiveQuest != null && ActiveQuest.mapInstance == mapInstance)
			{
				ActiveQuest = null;
			}
		}

		/// <summary>
		/// A running quest of the current map whose starting node is no longer on the map can never
		/// be finished; it is dropped.
		/// </summary>
		public void CheckForBrokenQuests()
		{
			Quest quest = ActiveQuest;
			if (quest == null || !AdventureMap.HasInstance || !AdventureState.HasInstance() ||
				quest.mapInstance != AdventureState.Instance.CurrentMapInstance)
			{
				return;
			}
			if (AdventureMap.Instance.FindMapObjectByID(quest.introObjectID) == null)
			{
				Debug.LogWarning("Quest " + quest.questID + " lost its node " + quest.introObjectID + ", dropping it");
				ActiveQuest = null;
			}
		}

		/// <summary>
		/// Shows a line of quest talk between the left speaker (the avatar when null) and the right
		/// one; onEnd runs when it is closed, or at once when there is no conversation box.
		/// </summary>
		public static void DisplayQuestText(string text, GameObject leftParticipant, GameObject rightParticipant, DefaultDelegate onEnd)
		{
			if (leftParticipant == null && AvatarNavigator.HasInstance)
			{
				leftParticipant = AvatarNavigator.Instance.gameObject;
			}
			if (ConversationSystem.HasInstance && !string.IsNullOrEmpty(text))
			{
				ConversationSystem conversation = ConversationSystem.Instance;
				if (conversation.ParseDialogue(text))
				{
					conversation.SetParticipantPortraits(leftParticipant, rightParticipant);
					if (conversation.BeginConversation(onEnd))
					{
						return;
					}
				}
			}
			if (onEnd != null)
			{
				onEnd();
			}
		}

		public byte[] Serialize()
		{
			using (var stream = new MemoryStream())
			using (var writer = new BinaryWriter(stream))
			{
				writer.Write(VERSION);
				writer.Write(completedQuests.Count);
				foreach (string id in completedQuests)
				{
					writer.Write(id);
				}
				writer.Write(LevelsPassedAtLastQuest);
				writer.Write(ActiveQuest != null);
				if (ActiveQuest != null)
				{
					writer.Write(ActiveQuest.questID ?? string.Empty);
					writer.Write(ActiveQuest.mapInstance ?? string.Empty);
					writer.Write(ActiveQuest.introObjectID);
					writer.Write(ActiveQuest.targetObjectID);
				}
				writer.Flush();
				return stream.ToArray();
			}
		}

		public void Deserialize(byte[] bytes)
		{
			completedQuests.Clear();
			ActiveQuest = null;
			using (var reader = new BinaryReader(new MemoryStream(bytes)))
			{
				reader.ReadByte(); // version
				int count = reader.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					completedQuests.Add(reader.ReadString());
				}
				LevelsPassedAtLastQuest = reader.ReadInt32();
				if (reader.ReadBoolean())
				{
					ActiveQuest = new Quest
					{
						questID = reader.ReadString(),
						mapInstance = reader.ReadString(),
						introObjectID = reader.ReadInt32(),
						targetObjectID = reader.ReadInt32()
					};
				}
			}
		}

		public void SaveState()
		{
			PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.AdventureQuestState, Serialize(), DataChangeImportance.Normal);
		}

		public void LoadState()
		{
			byte[] bytes = PlayerHandler.CurrentPlayer.progress.GetSetting<byte[]>(ProgressID.AdventureQuestState, null);
			if (bytes != null && bytes.Length > 0)
			{
				Deserialize(bytes);
			}
		}
	}
}
