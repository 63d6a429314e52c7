using System;
using System.Collections.Generic;
using System.IO;
using QuateVia.adventuremap;
using QuateVia.adventuremap.serialization;
using QuateVia.files;
using QuateVia.game;
using QuateVia.pets;
using QuateVia.player;
using QuateVia.user;
using UnityEngine;
using Xunit;

namespace QuateVia.Tests
{
    /// <summary>
    /// The adventure map's saved state read back, a level's reward reaching the player and the
    /// shop selling for coins, through the game's own map, reward and shop classes.
    /// </summary>
    public class MapAndShopTests : IDisposable
    {
        private const int NODE_A = 101, NODE_B = 102, NODE_C = 103, HOLDER = 200;

        private readonly string dataPath = Path.Combine(Path.GetTempPath(), "QuateViaMapTests_" + Guid.NewGuid().ToString("N"));
        private readonly Player player;

        public MapAndShopTests()
        {
            EngineLoop.Reset();
            Application.persistentDataPath = dataPath;
            GameSettings.LoadSettings(GameID.Ekapeli);
            DataStorage.CreateInstance(new LaunchConfig(GameID.Ekapeli));
            PlayerHandler.ClearLoadedPlayerCache();
            CardsMap.ForceInit();
            WearableItems.ForceInit();
            PlayerPets.ForceInit();
            player = new Player(PlayerHandler.GetUniqueTempPlayerID());
            PlayerHandler.CurrentPlayer = player;
        }

        public void Dispose()
        {
            PlayerHandler.ExitPlayer();
            EngineLoop.Reset();
            PlayerHandler.ClearLoadedPlayerCache();
            UserHandler.Reload();
            Application.persistentDataPath = null;
            if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        private static MapNode Node(GameObject map, string name, int id, Vector3 position)
        {
            MapNode node = Child(map, name).AddComponent<MapNode>();
            node.mapObjectID = id;
            node.transform.position = position;
            return node;
        }

        /// <summary>
        /// A map scene as the map scenes are made: nodes A, B and C with authored IDs, a path A-B
        /// with its nav path mesh, and the level node holder. Built inactive, so every object has
        /// its ID when the map wakes.
        /// </summary>
        private static AdventureMap BuildMap(GameObject levelNodePrefab)
        {
            var root = new GameObject("Forest map");
            root.SetActive(false);
            AdventureMap map = root.AddComponent<AdventureMap>();
            GameObject navPath = Child(Child(root, "_NavMeshPaths_"), "A-B");
            navPath.AddComponent<MeshRenderer>();
            MapPathID pathID = navPath.AddComponent<MapPathID>();
            pathID.from = NODE_A;
            pathID.to = NODE_B;

            MapNode a = Node(root, "A", NODE_A, Vector3.zero);
            MapNode b = Node(root, "B", NODE_B, new Vector3(40f, 0f, 0f));
            Node(root, "C", NODE_C, new Vector3(0f, 0f, 20f));

            GameObject holder = Child(root, "Level nodes");
            map.levelNodesHolder = holder.AddComponent<SaveableMapObject>();
            map.levelNodesHolder.mapObjectID = HOLDER;
            holder.AddComponent<LevelPathState>();
            map.levelNodePrefab = levelNodePrefab;

            map.PathManager.AddPathBetween(a, b, MapPathType.LevelPath);
            root.SetActive(true);
            EngineLoop.RunFrames(1);
            return map;
        }

        [Fact]
        public void MapStateIsSavedAndLoadedBackEqual()
        {
            AdventureState.CreateInstanceForTesting();
            AdventureState.Instance.Init();
            AdventureState.Instance.AddMapToHistory("Forest");
            string saveName = AdventureState.Instance.CurrentMapInstance;

            GameObject levelNodePrefab = Resources.Load<GameObject>("Test level node");
            levelNodePrefab.AddComponent<DynamicMapObject>();
            levelNodePrefab.AddComponent<SpawnableNode>();

            // Playing on the map: the path from A opens with level nodes, C is used up, the pet
            // comes along and a quest starts.
            AdventureMap map = BuildMap(levelNodePrefab);
            Assert.Equal(1, map.PathManager.CreateLevelNodes(NODE_A));
            map.DeleteMapObject(NODE_C);
            UnityEngine.Object.Destroy(map.NodeManager.FindMapNodeByID(NODE_C).gameObject);

            PlayerPets.PetAsset cat = PlayerPets.Instance.GetPetAsset(1);
            PlayerPets.SetCurrentPet(player, cat.cardID, cat.assetID);
            GameObject pet = DynamicMapObject.InstantiatePrefab(cat.mapPetPrefab, map);
            pet.GetComponent<DynamicMapObject>().prefabPath = "PetAssets/Prefabs/Cat";
            pet.GetComponent<PlayerPet>().PetCardID = cat.cardID;
            pet.transform.position = new Vector3(3f, 0f, 4f);

            QuestAsset quest = ScriptableObject.CreateInstance<QuestAsset>();
            quest.questID = "lost bird";
            AdventureState.Instance.QuestState.StartQuest(quest, saveName, NODE_B, 0, 2);

            var saved = new Dictionary<int, Vector3>();
            foreach (var mapObject in map.MapObjects)
            {
                if (mapObject is DynamicMapObject) saved[mapObject.mapObjectID] = mapObject.transform.position;
            }
            Assert.Equal(4, saved.Count); // three level nodes and the pet

            map.SaveName = saveName;
            map.SaveContent();
            AdventureState.Instance.SaveState();
            UnityEngine.Object.Destroy(map.gameObject);
            EngineLoop.RunFrames(1);

            // The scene again, as it loads fresh, and the save read back into it.
            AdventureState.LoadState();
            Assert.Equal(saveName, AdventureState.Instance.CurrentMapInstance);
            Assert.Equal("lost bird", AdventureState.Instance.QuestState.ActiveQuest.questID);
            Assert.Equal(NODE_B, AdventureState.Instance.QuestState.ActiveQuest.introObjectID);

            AdventureMap loaded = BuildMap(levelNodePrefab);
            loaded.SaveName = saveName;
            Assert.True(loaded.LoadContent());
            EngineLoop.RunFrames(1);

            var read = new Dictionary<int, Vector3>();
            foreach (var mapObject in loaded.MapObjects)
            {
                if (mapObject is DynamicMapObject) read[mapObject.mapObjectID] = mapObject.transform.position;
            }
            Assert.Equal(saved.Keys, read.Keys);
            foreach (var entry in saved)
            {
                Assert.True((entry.Value - read[entry.Key]).sqrMagnitude < 1e-6f);
            }
            Assert.Null(loaded.FindMapObjectByID(NODE_C));
            MapPath path = loaded.PathManager.GetPathBetween(NODE_A, NODE_B);
            Assert.True(loaded.levelNodesHolder.GetComponent<LevelPathState>().HasFinishedPath(path));
            Assert.True(path.navMeshModifier.walkable);
            Assert.Equal(cat.cardID, PlayerPet.Instance.PetCardID);
            Assert.Equal(cat.cardID, PlayerPets.CurrentPlayerPetID);
            // The path is open, so nothing more opens from A.
            Assert.Equal(0, loaded.PathManager.CreateLevelNodes(NODE_A));
        }

        [Fact]
        public void LevelResultAddsItsRewardToThePlayer()
        {
            var ui = new GameObject("Map UI");
            CoinCounterNew counter = ui.AddComponent<CoinCounterNew>();
            CollectibleRewards rewards = ui.AddComponent<CollectibleRewards>();
            rewards.coinCounter = counter;
            AvatarButtonManager buttons = ui.AddComponent<AvatarButtonManager>();
            buttons.petsButton = new GameObject("Pets button").AddComponent<UnityEngine.UI.Button>();
            AvatarButtonManager.UpdateButtonsAvailability();
            Assert.False(buttons.petsButton.gameObject.activeSelf);

            // The level paid 12 coins and a pet card; back on the map the coins fly in and the
            // finished level is worth 1000 points.
            int before = player.progress.CoinCount;
            player.progress.ChangeCoinCount(12);
            treasure.TreasureCard.AddCardToPlayerProfile(CardsMap.Instance.GetCard(2001), true);
            PointsCounter.Increase(1000);
            rewards.SpawnCollectibles(before, player.progress.CoinCount - before, Vector3.zero, new Vector3(5f, 0f, 0f));
            EngineLoop.RunFrames(1);
            Assert.True(counter.ShownCoins < before + 12);

            for (int i = 0; i < 200 && rewards.FlyingCount > 0; i++) EngineLoop.RunFrames(1);
            Assert.Equal(0, rewards.FlyingCount);
            Assert.Equal(before + 12, counter.ShownCoins);
            Assert.Equal(before + 12, player.progress.CoinCount);
            Assert.Equal(1000, PointsCounter.Points);
            PlayerInventory inventory = player.progress.GetSetting(ProgressID.playerInventory, new PlayerInventory());
            Assert.True(inventory.HasCard(2001));
            Assert.True(buttons.petsButton.gameObject.activeSelf);
        }

        [Fact]
        public void ShopSellsForEnoughCoinsAndRefusesTooFew()
        {
            CardInfo cap = CardsMap.Instance.GetCardInfo(1001);
            int price = ShopContents.GetPrice(cap);
            Assert.True(price > 0);
            player.progress.ChangeCoinCount(price + 5);

            Assert.True(ShopScreen.Sell(player, cap));
            Assert.Equal(5, player.progress.CoinCount);
            Assert.True(player.progress.GetSetting(ProgressID.playerInventory, new PlayerInventory()).HasCard(1001));
            // The cap is worn: its item is among the avatar's equipped items.
            Assert.Contains(100, player.avatarSettings.GetEquippedItems());

            CardInfo crown = CardsMap.Instance.GetCardInfo(1003);
            Assert.True(ShopContents.GetPrice(crown) > 5);
            Assert.False(ShopScreen.Sell(player, crown));
            Assert.Equal(5, player.progress.CoinCount);
            Assert.False(player.progress.GetSetting(ProgressID.playerInventory, new PlayerInventory()).HasCard(1003));
            Assert.DoesNotContain(102, player.avatarSettings.GetEquippedItems());

            // A card the player has is not sold twice.
            player.progress.ChangeCoinCount(100);
            Assert.False(ShopScreen.Sell(player, cap));
        }
    }
}
