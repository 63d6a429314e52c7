/*
 * Holds the player's adventure-map progress as one shared instance. It tracks a history of map
 * visits using visit-prefixed save names, a visit count per scene, the portal pairs used per
 * scene, pending path opening, the last level started from a node, and the levels offered for new
 * nodes. LoadState builds the instance from a player progress setting, and SaveState writes it
 * back through GraphoSerializer, which uses the versioned binary Serialize/Deserialize pair.
 * During play, WillStartLevel records the level and node, and HandleLevelPlayed matches the
 * finished level against that record. A match queues level creation, which runs at once: it
 * activates nearby random nodes, unblocks paths, opens new paths and rebakes the navmesh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using QuateVia.GraphoTools.serialization;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.player;
using UnityEngine;

namespace QuateVia.adventuremap.serialization
{
	/// <summary>
	/// The static instance is set by LoadState or CreateInstanceForTesting and cleared by
	/// FreeInstanceMemory.
	/// </summary>
	public class AdventureState : IGraphoSerializable
	{
		public AdventureState()
		{
			QuestState = new QuestState();
		}

		/// <summary>
		/// The override wins when set. Otherwise this returns the history entry at mapHistoryIndex
		/// with its visit prefix stripped, so "2_Forest" gives "Forest". It returns null when the
		/// index is out of range, which TravelMapHistory can cause by moving past the newest entry.
		/// </summary>
		public string CurrentMap
		{
			get
			{
				if (!string.IsNullOrEmpty(CurrentMapOverride)) return CurrentMapOverride;
				if (mapHistoryIndex >= 0 && mapHistoryIndex < mapHistory.Count) return RemoveVisitPrefix(mapHistory[mapHistoryIndex]);
				return null;
			}
		}

		/// <summary>
		/// Same lookup as CurrentMap but keeps the visit prefix, so it names the particular visit
		/// whose saved data applies, e.g. "2_Forest".
		/// </summary>
		public string CurrentMapInstance
		{
			get
			{
				if (!string.IsNullOrEmpty(CurrentMapOverride)) return CurrentMapOverride;
				if (mapHistoryIndex >= 0 && mapHistoryIndex < mapHistory.Count) return mapHistory[mapHistoryIndex];
				return null;
			}
		}

		public string CurrentMapOverride { get; set; }
		/// <summary>
		/// True only when an entry exists behind the current index to travel back to.
		/// </summary>
		public bool HasEarlierMapHistory => mapHistoryIndex > 0;

		/// <summary>
		/// Compares against Count - 1, so with an empty history this compares 0 with -1 and returns
		/// false.
		/// </summary>
		public bool PlayerIsOnMostRecentMap()
		{
			return mapHistoryIndex == mapHistory.Count - 1;
		}

		public QuestState QuestState { get; private set; }

		// Instance.
		private static AdventureState _instance;

		public static AdventureState Instance { get { return _instance; } }

		/// <summary>
		/// Creates a state only if none exists, so an already loaded state is kept.
		/// </summary>
		public static void CreateInstanceForTesting()
		{
			if (_instance == null)
			{
				Debug.Log("New adventurestate being created for testing! You should only get this when testing a map directly.");
				_instance = new AdventureState();
			}
		}

		public static bool HasInstance()
		{
			return _instance != null;
		}

		public int LastCoinCount { get; set; }

		// Saved state:

		private const byte BIN_VERSION = 3;
		private const int MAX_MAP_HISTORY = 5;

		/// <summary>
		/// Resets all map, portal, queue and level tracking to a new adventure and takes the
		/// player's current coin count as the baseline; PlayerHandler.CurrentPlayer must be set.
		/// </summary>
		public void Init()
		{
			QuestState = new QuestState();

			mapHistoryIndex = 0;
			mapHistory.Clear();
			mapVisits.Clear();
			mapPortalPairs.Clear();
			CurrentMapOverride = null;
			CancelQueuedLevelCreation();
			nextPlayLevels.Clear();

			lastStartedLevel = null;
			lastStartedLevelNode = 0;

			LastCoinCount = PlayerHandler.CurrentPlayer.progress.CoinCount;

			ErrorLog.LogWithoutConsole("Adventure initialized. Starting from the beginning.");
		}

		/// <summary>
		/// After this, HasInstance returns false until LoadState or CreateInstanceForTesting runs
		/// again.
		/// </summary>
		internal static void FreeInstanceMemory()
		{
			if (_instance != null)
			{
				Debug.Log("Clearing adventure state memory..");
				_instance.QuestState = null;

				_instance = null;
			}
		}

		/// <summary>
		/// Visit-prefixed save names, oldest first; AddMapToHistory caps the count at
		/// MAX_MAP_HISTORY.
		/// </summary>
		private List<string> mapHistory = new List<string>();
		/// <summary>
		/// Index into mapHistory of the current map; it can equal Count after traveling forward
		/// past the end, and then CurrentMap is null.
		/// </summary>
		private int mapHistoryIndex = 0;
		/// <summary>
		/// Per scene name, how many times the scene was added to history; this count becomes the
		/// prefix in save names.
		/// </summary>
		private Dictionary<string, int> mapVisits = new Dictionary<string, int>();
		/// <summary>
		/// Per scene name, the (start, end) portal ID pairs in the order they were added, so the
		/// last one is the most recent.
		/// </summary>
		private Dictionary<string, List<Tuple<int, int>>> mapPortalPairs = new Dictionary<string, List<Tuple<int, int>>>();
		/// <summary>
		/// Node IDs collected by AutoActivateRandomNodes whose paths are opened during
		/// HandleQueuedLevelCreation.
		/// </summary>
		private HashSet<int> additionalNodesToOpen = new HashSet<int>();

		/// <summary>
		/// Zero in both IDs means nothing is queued.
		/// </summary>
		public void CancelQueuedLevelCreation()
		{
			queuedLevelCreationNodeID = 0;
			queuedPathNodeID = 0;
		}

		/// <summary>
		/// Appends instead of replacing, so every pair used in a scene is kept; the list is created
		/// on first use.
		/// </summary>
		public void AddPortalPair(string mapSceneName, int startPortal, int endPortal)
		{
			List<Tuple<int, int>> startPortals;

			if(mapPortalPairs.TryGetValue(mapSceneName, out startPortals) == false)
			{
				startPortals = new List<Tuple<int, int>>();
				mapPortalPairs[mapSceneName] = startPortals;
			}

			startPortals.Add(new Tuple<int, int>(startPortal, endPortal));
		}

		/// <summary>
		/// Returns the most recently added pair for the scene, or the type's default value when the
		/// scene has none.
		/// </summary>
		public Tuple<int,int> GetLastUsedPortalPair(string mapSceneName)
		{
			List<Tuple<int, int>> startPortals;

			if(mapPortalPairs.TryGetValue(mapSceneName, out startPortals))
			{
				if (startPortals.Count > 0)
				{
					return startPortals[startPortals.Count - 1];
				}
			}

			return default(Tuple<int, int>);
		}

		/// <summary>
		/// Returns the stored list itself, so edits to it change the saved state; an unknown scene
		/// gets a new empty list that is not stored.
		/// </summary>
		public List<Tuple<int, int>> GetLastUsedPortalPairHistory(string mapSceneName)
		{
			List<Tuple<int, int>> startPortals;

			if(mapPortalPairs.TryGetValue(mapSceneName, out startPortals))
			{
				return startPortals;
			}

			return new List<Tuple<int, int>>();
		}

		/// <summary>
		/// The first ID is the node whose path blocker gets unblocked, the second the node paths
		/// are opened from; they differ for nodes spawned by another node.
		/// </summary>
		int queuedLevelCreationNodeID = 0;
		int queuedPathNodeID = 0;

		/// <summary>
		/// Ignored while the map scene is changing. A second call for a different node only logs a
		/// warning and replaces the earlier node. Example: a SpawnableNode with mapObjectID 40 and
		/// SpawnerObjectID 12 queues 40 for unblocking and 12 for path opening.
		/// </summary>
		public void QueueLevelCreation(IdentifiableMapObject node)
		{
			if (AdventureMapLevelSelector.MapSceneIsChanging)
			{
				Debug.LogWarning("Map scene is currently changing, skipping queuing level creation..");
				return;
			}

			if (queuedLevelCreationNodeID != 0 && queuedLevelCreationNodeID != node.mapObjectID)
			{
				Debug.LogWarning("There is already level creation queued! Previously queued node: " + queuedLevelCreationNodeID + ", new node: " + node.mapObjectID);
			}

			queuedLevelCreationNodeID = node.mapObjectID;

			// Check if we need to use a different spawner on the world map.
			// This can be relevant if user spawned a new node from some existing node (quest nodes)
			// and then travelled to another world map and finished a quest. Then we continue from the
			// spawner point in the current world map.
			int spawner = 0;
			SpawnableNode sn = node.GetComponent<SpawnableNode>();
			if (sn != null)
			{
				spawner = sn.SpawnerObjectID;
			}

			// A SpawnerObjectID of 0, or no SpawnableNode, means paths open from the node itself.
			if (spawner == 0)
			{
				spawner = node.mapObjectID;
			}

			queuedPathNodeID = spawner;

			// Just do it now.
			HandleQueuedLevelCreation();
		}

		/// <summary>
		/// With paths given, only random nodes at either end of one of those paths are checked;
		/// null or empty paths check every random node. Distances are compared squared: the
		/// threshold is autoActivationDistance squared times autoActivationDistMul, so distance 3
		/// with multiplier 2 gives 18, and a node 4 units away (16) activates. Activated nodes that
		/// don't block their path have their IDs added to the set so their paths open too.
		/// </summary>
		private static void AutoActivateRandomNodes(List<MapPath> paths, Vector3 position, AdventureMap map, ref HashSet<int> additionalNodesToOpen)
		{
			// Random nodes in this path may need to be auto-activated as well.
			List<MapRandomNode> randomNodes = map.NodeManager.FindRandomNodes(true);

			if (randomNodes != null && randomNodes.Count > 0)
			{
				if (paths != null && paths.Count > 0)
				{
					foreach (MapRandomNode rn in randomNodes)
					{
						int nodeID = rn.GetComponent<IdentifiableMapObject>().mapObjectID;

						// Is this random node affected by this path?
						if (paths.Find(p => p.fromID == nodeID || p.toID == nodeID) != null)
						{
							// Check auto-activation distance.
							float thresholdSqr = rn.autoActivationDistance * rn.autoActivationDistance * map.autoActivationDistMul;

							if ((rn.transform.position - position).sqrMagnitude < thresholdSqr)
							{
								rn.ActivateDelayed();

								if (rn.BlocksPathUntilActivated() == false)
								{
									additionalNodesToOpen.Add(nodeID);
								}
							}
						}
					}
				}
				else
				{
					foreach (MapRandomNode rn in randomNodes)
					{
						float thresholdSqr = rn.autoActivationDistance * rn.autoActivationDistance * map.autoActivationDistMul;

						if ((rn.transform.position - position).sqrMagnitude < thresholdSqr)
						{
							rn.ActivateDelayed();

							if (rn.BlocksPathUntilActivated() == false)
							{
								additionalNodesToOpen.Add(rn.GetComponent<IdentifiableMapObject>().mapObjectID);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Steps in order: activate random nodes near the spawner, unblock the queued node's path
		/// blocker, open paths from the collected random nodes and then from the spawner, and
		/// rebake the navmesh once after all paths exist. Both IDs are cleared at the end. If the
		/// scene is changing, it returns early and leaves them set.
		/// </summary>
		private void HandleQueuedLevelCreation()
		{
			if (queuedLevelCreationNodeID != 0)
			{
				ErrorLog.LogWithoutConsole("Open paths");

				if (AdventureMapLevelSelector.MapSceneIsChanging)
				{
					Debug.LogWarning("Map scene is currently changing, skipping queued level creation/node activation..");
					return;
				}

				AdventureMap map = AdventureMap.Instance;
				// Refilled for each queued creation, so nodes from an earlier call are not opened
				// again.
				additionalNodesToOpen.Clear();

				// Auto-activate random nodes near the origin node.
				IdentifiableMapObject spawnerNode = map.FindMapObjectByID(queuedPathNodeID);

				if(spawnerNode != null)
				{
					// Find paths to check auto-activation distance against. If the spawner is a level node, use only
					// the path created to continue from that node.

					List<MapPath> paths = null;

					MapLevelNode levelNode = spawnerNode.GetComponent<MapLevelNode>();

					// A level node checks only its own owner path. With no owner path, paths stays
					// null, which makes AutoActivateRandomNodes check all random nodes. Any other
					// node uses every path touching it.
					if (levelNode != null)
					{
						MapPath startingPath = levelNode.OwnerPath;

						if (startingPath != null)
						{
							paths = new List<MapPath>(1);
							paths.Add(startingPath);
						}
					}
					else
					{
						paths = new List<MapPath>();
						map.PathManager.GetAllPathsForNode(queuedPathNodeID, ref paths);
					}

					AutoActivateRandomNodes(paths, spawnerNode.transform.position, map, ref additionalNodesToOpen);
				}

				// Fetch the node - if it's a level node, we'll want to unblock its path.
				spawnerNode = map.FindMapObjectByID(queuedLevelCreationNodeID);

				if (spawnerNode == null)
				{
					Debug.LogWarning("Didn't find queued level creation node to unblock: " + queuedLevelCreationNodeID);
				}
				else
				{
					IPathBlockingObject pbo = spawnerNode.GetComponent<IPathBlockingObject>();

					if (pbo != null)
					{
						pbo.UnblockPath();
					}
				}

				foreach(int nodeID in additionalNodesToOpen)
				{
					ErrorLog.LogWithoutConsole("Opening additional paths for node " + nodeID);
					map.PathManager.CreateLevelNodes(nodeID);
				}

				// Open path from queued spawner node.
				map.PathManager.CreateLevelNodes(queuedPathNodeID);

				// Update navmesh.
				map.PathManager.BakeNavMesh();

				queuedLevelCreationNodeID = 0;
				queuedPathNodeID = 0;
			}
		}

		string lastStartedLevel = null;
		int lastStartedLevelNode = 0;

		/// <summary>
		/// Records the level and its starting node so HandleLevelPlayed can match the finished
		/// level, and resets the coin baseline to the count at level start.
		/// </summary>
		internal void WillStartLevel(GameLevel level, MapLevelNode levelNode)
		{
			lastStartedLevel = level.FullName;
			lastStartedLevelNode = levelNode.GetComponent<IdentifiableMapObject>().mapObjectID;
			LastCoinCount = PlayerHandler.CurrentPlayer.progress.CoinCount;
		}

		/// <summary>
		/// Returns false only when there is no finished-level info. If the finished name doesn't
		/// match the started one, it returns true without queuing, requesting levels or clearing
		/// the record. On a match, it queues creation from the starting node, outputs that node's
		/// transform, runs its completion handler, refreshes next play levels with a preferred
		/// count of 3, and clears the record. levelNodeTransform stays null if the node isn't
		/// found.
		/// </summary>
		internal bool HandleLevelPlayed(LastFinishedLevelInfo lastFinishedLevel, AdventureMap map, out Transform levelNodeTransform)
		{
			levelNodeTransform = null;

			if (lastFinishedLevel == null)
				return false;

			if (lastFinishedLevel.levelName.Equals(lastStartedLevel) == false)
			{
				// This is even possible in some quests (when ingame nodes are completed).
				if(string.IsNullOrEmpty(lastStartedLevel) == false)
				{
					Debug.LogWarning("Last finished level is not the same as the last started level: " + lastFinishedLevel.levelName + " vs " + lastStartedLevel);
				}

				return true;
			}
			else
			{
				// Find the level node that started this level.
				IdentifiableMapObject mapObject = map.FindMapObjectByID(lastStartedLevelNode);

				if (mapObject == null)
				{
					Debug.LogWarning("Didn't find level node that started the level " + lastStartedLevel + ", ID: " + lastStartedLevelNode);
				}
				else
				{
					// Always queue the level spawning.
					QueueLevelCreation(mapObject);

					// The node might also do something.
					MapLevelNode mln = mapObject.GetComponent<MapLevelNode>();

					levelNodeTransform = mapObject.transform;

					if (mln != null)
					{
						// Note: this could trigger a map change..
						// Note: if refactoring, make the call from a very high-level method (so an exception here wouldn't break any other calls in the process).
						mln.OnLevelComplete();
					}
				}
			}

			// These will be used to spawn new nodes in the map.
			RequestNextPlayLevels(ref nextPlayLevels, 3);

			// Cleared so the same finished-level info won't match again on a later call.
			lastStartedLevel = null;
			lastStartedLevelNode = 0;

			return true;
		}

		/// <summary>
		/// Levels offered for spawning new nodes; kept until refilled or cleared, and saved with
		/// the state.
		/// </summary>
		List<GameLevel> nextPlayLevels = new List<GameLevel>();

		/// <summary>
		/// Requests new levels only when the list is empty, so preferredCount matters only then;
		/// the live list is returned.
		/// </summary>
		internal List<GameLevel> GetNextPlayLevels(int preferredCount)
		{
			if (nextPlayLevels.Count <= 0)
			{
				RequestNextPlayLevels(ref nextPlayLevels, preferredCount);
			}

			return nextPlayLevels;
		}

		/// <summary>
		/// A null result from the selector empties the list; whether that logs an error or a
		/// warning depends on whether the level chooser must always have levels. A single level
		/// from the level queue sets MapHasQueuedLevel and consumes the queue; any other result
		/// removes that setting. The levels are shuffled, then replace the old contents.
		/// </summary>
		static void RequestNextPlayLevels(ref List<GameLevel> nextPlayLevels, int preferredCount)
		{
			List<GameLevel> levels = AdventureMapLevelSelector.Instance.FindNextPlayLevels(preferredCount);

			if (levels == null)
			{
				if (GameSettings.levelSelection.levelChooser.NeedToAlwaysHaveLevels())
				{
					// This shouldn't happen.
					Debug.LogError("Couldn't request next play levels!");
				}
				else
				{
					Debug.LogWarning("Couldn't request next play levels!");
				}
				nextPlayLevels.Clear();
				return;
			}

			if (levels.Count == 1 && levels[0].IsFromLevelQueue == true)
			{
				// Refresh setting (so it gets moved to the work report as we can't use the level now).
				PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.MapHasQueuedLevel, true, DataChangeImportance.Normal);

				AdventureMapLevelSelector.Instance.ConsumeLevelQueue();
			}
			else
			{
				PlayerHandler.CurrentPlayer.progress.RemoveSetting(ProgressID.MapHasQueuedLevel, DataChangeImportance.Normal);
			}

			// This should make the level selection a little bit random when there are multiple valid levels to choose from..
			levels.Shuffle();

			nextPlayLevels.Clear();
			nextPlayLevels.AddRange(levels);
		}

		/// <summary>
		/// Only empties the list; new levels are requested on the next GetNextPlayLevels call.
		/// </summary>
		internal void RecreateNextPlayLevels()
		{
			nextPlayLevels.Clear();
			Debug.Log("Forcing new levels to be requested..");
		}

		/// <summary>
		/// With an override set, this only clears the override and returns true without moving.
		/// Otherwise it moves by direction and clamps: below 0 stays at 0, and past the end goes to
		/// Count rather than Count - 1; both return false. Example: 3 entries, index 2, direction
		/// +1 gives index 3 and false, so CurrentMap becomes null.
		/// </summary>
		public bool TravelMapHistory(int direction)
		{
			if(string.IsNullOrEmpty(CurrentMapOverride) == false)
			{
				CurrentMapOverride = null;
				return true;
			}

			mapHistoryIndex += direction;

			if (mapHistoryIndex < 0)
			{
				mapHistoryIndex = 0;
				return false;
			}

			if (mapHistoryIndex > mapHistory.Count - 1)
			{
				mapHistoryIndex = mapHistory.Count;
				return false;
			}

			return true;
		}

		/// <summary>
		/// Strips the prefix added by GetMapSaveName only when the first character is a digit and
		/// an underscore follows position 0: "3_Cave" gives "Cave", while "Cave_2" is returned
		/// unchanged.
		/// </summary>
		static string RemoveVisitPrefix(string map)
		{
			int i = map.IndexOf('_');
			if (Char.IsNumber(map[0]) && i > 0)
			{
				return map.Substring(i + 1);
			}

			return map;
		}

		/// <summary>
		/// Keys visits by the scene name of the map's game object.
		/// </summary>
		public int GetMapVisits(AdventureMap map)
		{
			return GetMapVisits(map.gameObject.scene.name);
		}

		/// <summary>
		/// Unknown maps give 0.
		/// </summary>
		public int GetMapVisits(string mapName)
		{
			int visits = 0;
			if (mapVisits.TryGetValue(mapName, out visits))
			{
				return visits;
			}

			return 0;
		}

		void IncreaseVisits(AdventureMap map)
		{
			IncreaseVisits(map.gameObject.scene.name);
		}

		/// <summary>
		/// A missing key starts from 0, so the first visit stores 1.
		/// </summary>
		void IncreaseVisits(string mapName)
		{
			int visits = 0;
			mapVisits.TryGetValue(mapName, out visits);
			mapVisits[mapName] = visits + 1;
		}

		/// <summary>
		/// Uses the current visit count, so the second visit to "Forest" is saved as "2_Forest",
		/// separate from "1_Forest".
		/// </summary>
		public string GetMapSaveName(string mapName)
		{
			int visits = GetMapVisits(mapName);
			return string.Format("{0}_{1}", visits, mapName); // Map will have a different name in save data when revisited.
		}

		/// <summary>
		/// Visits are increased before naming, so a first visit is stored as "1_Forest". The index
		/// is not moved forward here. Past the cap, the oldest entries are dropped, and their saved
		/// map data and quest data, keyed by the prefixed name, are deleted.
		/// </summary>
		public void AddMapToHistory(string mapName)
		{
			IncreaseVisits(mapName);
			mapName = GetMapSaveName(mapName); // Maps will have a different save name when revisited.

			mapHistory.Add(mapName);

			// Delete older saved data when too many maps in history (player will not be able to revisit them).
			while (mapHistory.Count > MAX_MAP_HISTORY)
			{
				string oldestMap = mapHistory[0];
				mapHistory.RemoveAt(0);
				// Shifts the index with the list so it keeps pointing at the same entry.
				mapHistoryIndex--;

				AdventureMap.DeleteSavedData(oldestMap);

				// Cleanup unused quest data as well.
				QuestState.DeleteQuestDataForMap(oldestMap);
			}

			Debug.Log(" - Added map " + mapName + " to history. History index: " + mapHistoryIndex);
		}

		/// <summary>
		/// Calls are compiled out unless UNITY_EDITOR is defined, so this logs only in editor
		/// builds.
		/// </summary>
		[System.Diagnostics.Conditional ("UNITY_EDITOR")]
		public void PrintState()
		{
			StringBuilder s = new StringBuilder();

			s.AppendLine("<color=white><b>Adventure state:</b></color>");
			s.AppendLine(" - Current map + index: ");
			string cm = CurrentMap;
			s.Append(!string.IsNullOrEmpty(cm) ? cm : "(null)");
			s.Append(" / ");
			s.Append(mapHistoryIndex);
			s.AppendLine();

			for(int i = 0; i < mapHistory.Count; i++)
			{
				string mn = mapHistory[i];
				s.Append(" - ");
				s.Append(i);
				s.Append(": ");
				s.Append(mn);
				s.Append(" (scene visits: ");
				s.Append(GetMapVisits(RemoveVisitPrefix(mn)));
				s.Append(')');

				if (CurrentMapInstance != null && CurrentMapInstance.Equals(mn)) s.Append(" <b>*</b>");

				s.AppendLine();
			}

			s.Append("(override map: ");
			if (string.IsNullOrEmpty(CurrentMapOverride) == false)
			{
				s.Append(CurrentMapOverride);
				s.Append(" <b>*</b>");
			}
			else s.Append(" ---");
			s.AppendLine(")");

			s.AppendLine("\nNext play levels:");
			if (nextPlayLevels != null)
			{
				foreach(GameLevel l in nextPlayLevels)
				{
					s.Append(" - ");
					s.Append(l.FullName);
					s.Append(", module: ");
					s.Append(l.moduleSettings.gameModule);
					s.AppendLine();
				}
			}

			s.AppendLine("\nLast portal pairs per map:");
			if (mapPortalPairs.Count > 0)
			{
				foreach(var x in mapPortalPairs)
				{
					s.Append(" - ");
					s.Append(x.Key);
					s.Append(":");
					s.AppendLine();

					foreach(var pair in x.Value)
					{
						s.Append("start=");
						s.Append(pair.First);
						s.Append(", end=");
						s.Append(pair.Second);
						s.AppendLine();
					}
				}
			}

			Debug.Log(s);
		}

		/// <summary>
		/// The override is stored in its own setting apart from the serialized bytes, and quest
		/// state is saved separately afterwards.
		/// </summary>
		public void SaveState()
		{
			byte[] stateData = GraphoSerializer.Serialize(this);

			PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.AdventureCurrentMapOverride, CurrentMapOverride, DataChangeImportance.DoesNotTriggerSaveToServer);
			PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.AdventureState, stateData, DataChangeImportance.Normal);

			ErrorLog.LogWithoutConsole("Adventure state saved. ({0} bytes)", stateData.Length);

			QuestState.SaveState();
		}

		/// <summary>
		/// Replaces the instance. With saved bytes, it restores the override, resets the coin
		/// baseline and loads quest state; with none, it creates a fresh state without loading
		/// quest state.
		/// </summary>
		public static void LoadState()
		{
			byte[] stateData = null;
			stateData = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.AdventureState, stateData);

			if (stateData != null && stateData.Length > 0)
			{
				_instance = GraphoSerializer.Deserialize<AdventureState>(stateData);
				_instance.CurrentMapOverride = PlayerHandler.CurrentPlayer.progress.GetSetting<string>(ProgressID.AdventureCurrentMapOverride, null);

				ErrorLog.LogWithoutConsole("Adventure state loaded.");

				_instance.LastCoinCount = PlayerHandler.CurrentPlayer.progress.CoinCount;
				_instance.QuestState.LoadState();
			}
			else
			{
				_instance = new AdventureState();
			}
		}

		/// <summary>
		/// Removes the stored adventure, map save, override and quest settings, then Init resets
		/// this instance in memory.
		/// </summary>
		public void DeleteState()
		{
			PlayerHandler.CurrentPlayer.progress.RemoveSetting(ProgressID.AdventureState, DataChangeImportance.DoesNotTriggerSaveToServer);
			PlayerHandler.CurrentPlayer.progress.RemoveSetting(ProgressID.AdventureMapSaves, DataChangeImportance.DoesNotTriggerSaveToServer);
			PlayerHandler.CurrentPlayer.progress.RemoveSetting(ProgressID.AdventureCurrentMapOverride, DataChangeImportance.DoesNotTriggerSaveToServer);
			PlayerHandler.CurrentPlayer.progress.RemoveSetting(ProgressID.AdventureQuestState, DataChangeImportance.Normal);

			// Reset current state as well.
			Init();
		}

		public GraphoSerializableID GetSerializableID()
		{
			return GraphoSerializableID.AdventureState;
		}

		/// <summary>
		/// Layout in order: version byte; history count as ushort, then index and names only when
		/// the count is above 0; visit entries as name and int; both queued IDs; last started node
		/// ID, then the level name only if nonzero; next levels as name and module int; portal
		/// pairs per map as name, pair count and pairs. Deserialize reads the same order.
		/// </summary>
		public byte[] Serialize()
		{
			using (MemoryStream ms = new MemoryStream())
			using (BinaryWriter writer = new BinaryWriter(ms))
			{
				writer.Write(BIN_VERSION);

				// ---

				writer.Write((ushort)mapHistory.Count);

				if (mapHistory.Count > 0)
				{
					// Written only for a non-empty history and read back under the same condition.
					writer.Write((ushort)mapHistoryIndex);

					for (int i = 0; i < mapHistory.Count; i++)
					{
						writer.Write(mapHistory[i]);
					}
				}

				writer.Write((ushort)mapVisits.Count);
				foreach(var p in mapVisits)
				{
					writer.Write(p.Key);
					writer.Write(p.Value);
				}

				writer.Write(queuedLevelCreationNodeID);
				writer.Write(queuedPathNodeID);

				writer.Write(lastStartedLevelNode);
				// The name is written only for a nonzero node, since lastStartedLevel is null
				// otherwise and BinaryWriter cannot write a null string.
				if(lastStartedLevelNode != 0)
				{
					writer.Write(lastStartedLevel);
				}

				writer.Write((ushort)nextPlayLevels.Count);
				foreach(var level in nextPlayLevels)
				{
					writer.Write(level.FullName);
					writer.Write((int)level.moduleSettings.gameModule);
				}

				writer.Write((ushort)mapPortalPairs.Count);
				foreach(var x in mapPortalPairs)
				{
					writer.Write(x.Key);
					writer.Write(x.Value.Count);

					foreach(var p in x.Value)
					{
						writer.Write(p.First);
						writer.Write(p.Second);
					}
				}

				return ms.ToArray();
			}
		}

		/// <summary>
		/// Resets every field first, then reads Serialize's layout. Version 2 stored one portal
		/// pair per map, version 3 a list, and earlier versions no portal data; a newer version
		/// only logs a warning. Afterwards, history entries whose scene is no longer known are
		/// dropped with their visit counts.
		/// </summary>
		public void Deserialize(byte[] bytes)
		{
			mapHistory.Clear();
			mapVisits.Clear();
			mapPortalPairs.Clear();
			mapHistoryIndex = 0;
			CancelQueuedLevelCreation();
			nextPlayLevels.Clear();
			lastStartedLevelNode = 0;
			lastStartedLevel = null;
			CurrentMapOverride = null;

			using (MemoryStream ms = new MemoryStream(bytes))
			using (BinaryReader reader = new BinaryReader(ms))
			{
				int version = reader.ReadByte();

				if(version > BIN_VERSION)
				{
					Debug.LogWarning("AdventureState version is too new, probably causes problems! " + version + " vs " + BIN_VERSION);
				}

				// ---

				int c = reader.ReadUInt16();

				if(c > 0)
				{
					mapHistoryIndex = reader.ReadUInt16();

					for(int i = 0; i < c; i++)
					{
						mapHistory.Add(reader.ReadString());
					}
				}

				c = reader.ReadUInt16();
				for(int i = 0; i < c; i++)
				{
					string map = reader.ReadString();
					int visits = reader.ReadInt32();

					mapVisits[map] = visits;
				}

				queuedLevelCreationNodeID = reader.ReadInt32();
				queuedPathNodeID = reader.ReadInt32();

				lastStartedLevelNode = reader.ReadInt32();
				if(lastStartedLevelNode != 0)
				{
					lastStartedLevel = reader.ReadString();
				}

				c = reader.ReadInt16();
				for(int i = 0; i < c; i++)
				{
					// Each level entry is read inside its own try block, so a failure logs an
					// error and reading moves on; levels not found are skipped.
					try
					{
						string lvlName = reader.ReadString();
						int moduleID = reader.ReadInt32();

						var nextLevel = GameLevels.Instance.GetLevel(lvlName, true);

						if(nextLevel == null)
						{
							Debug.LogWarning("Couldn't find level " + lvlName + ", skipping..");
							continue;
						}

						nextLevel = nextLevel.DeepCopy();
						
						// Only levels whose module is Generic take the saved module. A saved
						// Generic module is replaced by a random pick from possibleGameModules,
						// applied to the copy rather than the level returned by GetLevel.
						if (nextLevel.moduleSettings.gameModule == IngameModule.Generic)
						{
							IngameModule module = (IngameModule) moduleID;

							if(module == IngameModule.Generic)
							{
								Debug.LogWarning(" - Generic module for " + lvlName + ", trying to fix..");
								module = nextLevel.moduleSettings.possibleGameModules[UnityEngine.Random.Range(0, nextLevel.moduleSettings.possibleGameModules.Length)];
							}

							nextLevel.settings.SetBaseSettings(module);
						}

						nextPlayLevels.Add(nextLevel);
					}
					catch (Exception ex)
					{
						Debug.LogError("Error while reading levels: " + ex);
					}
				}

				if(version == 2)
				{
					// Backwards compatibility.
					c = reader.ReadUInt16();

					for(int i = 0; i < c; i++)
					{
						string mapName = reader.ReadString();
						int start = reader.ReadInt32();
						int end = reader.ReadInt32();

						List<Tuple<int, int>> portals = new List<Tuple<int, int>>();
						portals.Add(new Tuple<int, int>(start, end));

						mapPortalPairs[mapName] = portals;
					}
				}

				if(version >= 3)
				{
					c = reader.ReadUInt16();

					for(int i = 0; i < c; i++)
					{
						string mapName = reader.ReadString();
						int portalCount = reader.ReadInt32();

						List<Tuple<int, int>> portals = new List<Tuple<int, int>>();
						mapPortalPairs[mapName] = portals;

						for(int j = 0; j < portalCount; j++)
						{
							int start = reader.ReadInt32();
							int end = reader.ReadInt32();

							portals.Add(new Tuple<int, int>(start, end));
						}
					}
				}
			}

			// Clean up old stuff.
			if(AdventureMapLevelSelector.HasInstance && AdventureMapLevelSelector.Instance.mapScenes != null)
			{
				MapScenes scenes = AdventureMapLevelSelector.Instance.mapScenes;

				// Runs backwards so RemoveAt doesn't shift entries still to be checked. Example: 4
				// entries with index 2; removing entry 1 moves the index to 1, still on the same
				// map.
				for(int i = mapHistory.Count-1; i >= 0; i--)
				{
					string mapInstance = mapHistory[i];
					string mapName = RemoveVisitPrefix(mapInstance);

					if(scenes.HasScene(mapName) == false)
					{
						Debug.LogWarning(" - Scene " + mapName + " in map history doesn't exist, removing..");
						mapHistory.RemoveAt(i);
						mapVisits.Remove(mapName);

						if (mapHistoryIndex >= i && mapHistoryIndex > 0) mapHistoryIndex--;
					}
				}
			}
		}
	}
}
