using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using QuateVia.adventuremap;
using QuateVia.adventuremap.serialization;
using QuateVia.avatar;
using QuateVia.avatar.customization;
using QuateVia.files;
using QuateVia.Host;
using QuateVia.ingame;
using QuateVia.game;
using QuateVia.pets;
using QuateVia.playercreation;
using QuateVia.playerselector;
using QuateVia.player;
using QuateVia.user;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using MapScreen = QuateVia.levelselector.map.MapScreen;
using MapShopPawn = QuateVia.levelselector.map.MapShopPawn;

namespace QuateVia.Tests
{
    /// <summary>
    /// The adventure map's saved state read back, a level's reward reaching the player and the
    /// shop selling for coins, through the game's own map, reward and shop classes.
    /// </summary>
    public class MapAndShopTests : IDisposable
    {
        private const int NODE_A = 101, NODE_B = 102, NODE_C = 103, NODE_R = 104, HOLDER = 200;

        private readonly string dataPath = Path.Combine(Path.GetTempPath(), "QuateViaMapTests_" + Guid.NewGuid().ToString("N"));
        private readonly Player player;

        public MapAndShopTests()
        {
            EngineLoop.Reset();
            Application.persistentDataPath = dataPath;
            GameSettings.LoadSettings(GameID.Ekapeli);
            DataStorage.CreateInstance(new LaunchConfig(GameID.Ekapeli));
            NewStart.ReadUsersAgain();
            PlayerHandler.ClearLoadedPlayerCache();
            CardsMap.ForceInit();
            WearableItems.ForceInit();
            PlayerPets.ForceInit();
            player = new Player(PlayerHandler.GetUniqueTempPlayerID());
            PlayerHandler.CurrentPlayer = player;
        }

        public void Dispose()
        {
            SceneManager.sceneBuilder = null;
            SceneManager.buildScenes.Clear();
            BasePlayerCreationForm.newPlayer = null;
            // A created player is highlighted in the next player selection, in another test's game.
            typeof(PlayerSelector).GetField("highlightNewPlayer", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            PlayerHandler.ExitPlayer();
            EngineLoop.Reset();
            PlayerHandler.ClearLoadedPlayerCache();
            Application.persistentDataPath = null;
            if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
        }

        /// <summary>The map scene "Forest" loaded as the host builds it (its map, nodes, paths and the level node holder).</summary>
        private static AdventureMap LoadMap()
        {
            SceneManager.LoadScene("Forest");
            EngineLoop.RunFrames(1);
            Assert.True(AdventureMap.HasInstance, "the map scene holds its map");
            return AdventureMap.Instance;
        }

        [Fact]
        public void MapStateIsSavedAndLoadedBackEqual()
        {
            AdventureState.CreateInstanceForTesting();
            AdventureState.Instance.Init();
            AdventureState.Instance.AddMapToHistory("Forest");
            string saveName = AdventureState.Instance.CurrentMapInstance;

            // Playing on the map: the paths from A open with level nodes, C is used up, the pet
            // comes along and a quest starts.
            GameStart.Prepare(dataPath);
            AdventureMap map = LoadMap();
            Assert.Equal(3, map.PathManager.CreateLevelNodes(NODE_A));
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
            Assert.Equal(9, saved.Count); // 3 + 3 + 2 level nodes and the pet

            map.SaveName = saveName;
            map.SaveContent();
            AdventureState.Instance.SaveState();

            // The scene again, as it loads fresh, and the save read back into it.
            AdventureState.LoadState();
            Assert.Equal(saveName, AdventureState.Instance.CurrentMapInstance);
            Assert.Equal("lost bird", AdventureState.Instance.QuestState.ActiveQuest.questID);
            Assert.Equal(NODE_B, AdventureState.Instance.QuestState.ActiveQuest.introObjectID);

            AdventureMap loaded = LoadMap();
            loaded.SaveName = saveName;
            Assert.True(loaded.LoadContent());
            // Read as loaded, before the pet starts following the avatar.
            var read = new Dictionary<int, Vector3>();
            foreach (var mapObject in loaded.MapObjects)
            {
                if (mapObject is DynamicMapObject) read[mapObject.mapObjectID] = mapObject.transform.position;
            }
            EngineLoop.RunFrames(1);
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
            // The paths are open, so nothing more opens from A.
            Assert.Equal(0, loaded.PathManager.CreateLevelNodes(NODE_A));
        }

        /// <summary>The game started as the host starts it, with the test's player.</summary>
        private void StartGame()
        {
            // The build's scenes as the host fills them: the selector's list of map scenes names
            // the map scene "Forest", which the host builds too.
            GameStart.Prepare(dataPath);
            EkapeliInitializer.Initialize();
            PlayerHandler.RegisterNewPlayer(player, new List<long>(), (result, p, oldID, newID) => { });
            PlayerHandler.CurrentPlayer = player;
        }

        /// <summary>The adventure map selector opened as a level selector is, until its map takes input.</summary>
        private static AdventureMapLevelSelector OpenAdventureMap()
        {
            Game.Instance.ActivateModule(SceneName.ADVENTURE_MAP_LEVEL_SELECTOR);
            for (int i = 0; i < 600 && !(AdventureMapLevelSelector.HasInstance && AdventureMapLevelSelector.Instance.EnableInputs); i++) EngineLoop.RunFrames(1);
            Assert.True(AdventureMap.HasInstance, "the map scene is loaded");
            Assert.True(AdventureMapLevelSelector.Instance.EnableInputs, "the map is ready");
            return AdventureMapLevelSelector.Instance;
        }

        /// <summary>
        /// Clicks the level node: its click event (its prefab's) opens the level menu once the avatar
        /// has walked there, and the menu's first level button starts the level's mini-game.
        /// </summary>
        private static BaseTrialGame StartNodeLevel(MapLevelNode node)
        {
            node.GetComponent<MapObjectClickable>().OnPointerClick(null);
            RadialLevelMenu menu = AdventureMapLevelSelector.Instance.radialLevelMenu;
            var levelButtons = (List<GameObject>)typeof(RadialLevelMenu).GetField("levelButtons", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(menu);
            for (int i = 0; i < 2000 && !(menu.gameObject.activeSelf && levelButtons.Count > 0); i++) EngineLoop.RunFrames(1);
            Assert.True(levelButtons.Count > 0, "the avatar walks to the node and its level menu opens");
            EngineLoop.RunFrames(60);
            Button levelButton = levelButtons[0].GetComponent<Button>();
            levelButton.onClick.Invoke();
            BaseTrialGame game = null;
            for (int i = 0; i < 600 && (game = GameModule.FindModule<BaseTrialGame>()) == null; i++) EngineLoop.RunFrames(1);
            Assert.True(game != null, "the level's mini-game runs");
            return game;
        }

        [Fact]
        public void AdventureMapOpensWithThePlayersStateAndALevelClearedThereStartsAQuest()
        {
            StartGame();
            // The player has been on the map before: its saved state names the map.
            AdventureState.CreateInstanceForTesting();
            AdventureState.Instance.Init();
            AdventureState.Instance.AddMapToHistory("Forest");
            string saveName = AdventureState.Instance.CurrentMapInstance;
            AdventureState.Instance.SaveState();
            AdventureState.CreateInstanceForTesting();

            OpenAdventureMap();
            Assert.Equal(saveName, AdventureState.Instance.CurrentMapInstance);

            // The level node next to the quest node R (the last of the path A-R) is clicked.
            Vector3 questNode = AdventureMap.Instance.NodeManager.FindMapNodeByID(NODE_R).transform.position;
            StartNodeLevel(UnityEngine.Object.FindObjectsOfType<MapLevelNode>().OrderBy(n => (n.transform.position - questNode).sqrMagnitude).First());
            Assert.NotNull(GameHandler.Instance.CurrentLevel);

            // The level, played to its end by the test robot, ends in Ekapeli's own selector, which
            // leaves it to the map: opened again, the map clears the node, R wakes and its quest
            // starts; its object found ends it with coins.
            Ekapeli.EkapeliInstance.ToggleTestRobot();
            for (int i = 0; i < 6000 && player.playedLevels.GetTimesTriedAllLevels() == 0; i++) EngineLoop.RunFrames(1);
            Ekapeli.EkapeliInstance.ToggleTestRobot();
            for (int i = 0; i < 600 && GameModule.FindModule<BaseTrialGame>() != null; i++) EngineLoop.RunFrames(1);
            OpenAdventureMap();
            EngineLoop.RunFrames(120);
            QuestState quests = AdventureState.Instance.QuestState;
            Assert.Equal("lostBird", quests.ActiveQuest?.questID);
            int coins = player.progress.CoinCount;
            AdventureMap.Instance.FindMapObjectByID(quests.ActiveQuest.targetObjectID).GetComponent<MapObjectClickable>().OnPointerClick(null);
            for (int i = 0; i < 2000 && quests.ActiveQuest != null; i++) EngineLoop.RunFrames(1);
            Assert.Equal(coins + 20, player.progress.CoinCount);
        }

        [Fact]
        public void AvatarCustomizationSavesTheChosenHairColourWithTheNewPlayer()
        {
            GameStart.Prepare(dataPath);
            EkapeliInitializer.Initialize();
            Player newPlayer = new Player(PlayerHandler.GetUniqueTempPlayerID());
            newPlayer.playerName = "Eetu";
            BasePlayerCreationForm.newPlayer = newPlayer;
            Game.Instance.ActivateModule(SceneName.PLAYER_CREATION);
            PlayerAvatarCustomization customization = null;
            for (int i = 0; i < 100 && customization == null; i++)
            {
                EngineLoop.RunFrames(1);
                customization = GameModule.FindModule<PlayerAvatarCustomization>();
            }
            Assert.True(customization != null, "the customization scene is loaded");

            // The scene's hair colour chooser offers the unlocked colours: another colour's button
            // clicked, then Apply.
            EngineLoop.RunFrames(2);
            HairColorChooser chooser = customization.colorChoosers.GetComponentInChildren<HairColorChooser>();
            Assert.True(chooser.colorsHolder.childCount > 1, "the unlocked hair colours are offered");
            ColorSelectionButton colour = chooser.colorsHolder.GetComponentsInChildren<ColorSelectionButton>()
                .First(b => b.colorUnlock.prefabID != newPlayer.avatarSettings.HairColorPrefabID);
            HostScreen.Click("Hair/Colors/" + colour.name);
            Assert.Equal(colour.colorUnlock.prefabID, newPlayer.avatarSettings.HairColorPrefabID);
            HostScreen.Click("applyButton");
            for (int i = 0; i < 100 && GameModule.FindModule<PlayerSelector>() == null; i++) EngineLoop.RunFrames(1);
            Assert.True(GameModule.FindModule<PlayerSelector>() != null, "player selection opens");

            PlayerHandler.ClearLoadedPlayerCache();
            DataStorage.CreateInstance(new LaunchConfig(GameID.Ekapeli));
            NewStart.ReadUsersAgain();
            Player loaded = UserHandler.Instance.CurrentUser.GetPlayer(newPlayer.playerID);
            loaded.LoadLocalData();
            Assert.Equal("Eetu", loaded.playerName);
            Assert.Equal(colour.colorUnlock.prefabID, loaded.avatarSettings.HairColorPrefabID);
        }

        [Fact]
        public void LevelResultRewardReachesTheMapUIAndCardsAreUsedFromTheInventory()
        {
            StartGame();
            OpenAdventureMap();
            int points = PointsCounter.Points;

            // A level node's level, played by the test robot (Ctrl+F2); as it ends, the map is
            // started again (the console's startScene) before Ekapeli's own selector: its coins
            // are not the player's yet, and the map credits them and flies them to its counter,
            // which goes up from the old count; the finished level is worth 1000 points.
            StartNodeLevel(UnityEngine.Object.FindObjectsOfType<MapLevelNode>().First());
            Ekapeli.EkapeliInstance.ToggleTestRobot();
            for (int i = 0; i < 6000 && player.playedLevels.GetTimesTriedAllLevels() == 0; i++) EngineLoop.RunFrames(1);
            Ekapeli.EkapeliInstance.ToggleTestRobot();
            Assert.Equal(0, player.progress.CoinCount);
            AdventureMapLevelSelector selector = OpenAdventureMap();
            TMP_Text counter = GameObject.Find("ADVENTURE_MAP_LEVEL_SELECTOR/MapUI/Coins/Text").GetComponent<TMP_Text>();
            var shown = new List<int>();
            for (int i = 0; i < 300; i++, EngineLoop.RunFrames(1)) shown.Add(int.Parse(counter.text));
            int coins = player.progress.CoinCount;
            Assert.True(coins > 0, "the level's coins are credited on the map");
            Assert.Equal(0, shown[0]);
            Assert.Contains(shown, n => n > 0 && n < coins);
            Assert.Equal(coins, int.Parse(counter.text));
            Assert.Equal(points + 1000, PointsCounter.Points);

            // A pet card in the inventory shows the pets button.
            AvatarButtonManager buttons = UnityEngine.Object.FindObjectOfType<AvatarButtonManager>();
            Assert.False(buttons.petsButton.gameObject.activeSelf);
            treasure.TreasureCard.AddCardToPlayerProfile(CardsMap.Instance.GetCard(2001), true);
            PlayerInventory inventory = player.progress.GetSetting(ProgressID.playerInventory, new PlayerInventory());
            Assert.True(inventory.HasCard(2001));
            Assert.True(buttons.petsButton.gameObject.activeSelf);

            // The pets button opens the inventory's pets tab, which shows a button per card: the pet
            // card's click makes it the player's pet, and the selector hears the card used. Back on
            // the map the pet follows the avatar.
            HostScreen.Click("PetsButton");
            Assert.True(selector.inventoryActivator.IsOpen);
            InventoryHandler handler = selector.inventoryActivator.inventory;
            Assert.Equal(BaseInventory.InventoryTab.Pets, handler.CurrentTab);
            Card used = null;
            handler.CardActivatedListeners += card => used = card;
            HostScreen.Click("Inventory/Cards/CatPetCard");
            Assert.Equal(2001, used.Info.prefabID);
            Assert.Equal(2001, PlayerPets.CurrentPlayerPetID);
            HostScreen.Click("Inventory/CloseButton");
            Transform avatar = AvatarNavigator.Instance.transform;
            avatar.position += new Vector3(20f, 0f, 0f);
            EngineLoop.RunFrames(600);
            Assert.Equal(2001, PlayerPet.Instance.PetCardID);
            Assert.True((PlayerPet.Instance.transform.position - avatar.position).magnitude < PlayerPet.Instance.followDistance + 0.1f);

            // In the wearables tab a card's click puts its item on, and a second click takes it off;
            // the avatar saves them to the player's avatar settings.
            treasure.TreasureCard.AddCardToPlayerProfile(CardsMap.Instance.GetCard(1001), true);
            treasure.TreasureCard.AddCardToPlayerProfile(CardsMap.Instance.GetCard(1002), true);
            HostScreen.Click("WearablesButton");
            HostScreen.Click("Inventory/Cards/CapCard");
            HostScreen.Click("Inventory/Cards/SunglassesCard");
            Assert.Contains(100, player.avatarSettings.GetEquippedItems());
            HostScreen.Click("Inventory/Cards/CapCard");
            Assert.Equal(new List<int> { 101 }, player.avatarSettings.GetEquippedItems());

            // The shop card, used from the cards tab by its use button, spins and opens the map's shop
            // of hats, which offers the one not owned.
            treasure.TreasureCard.AddCardToPlayerProfile(CardsMap.Instance.GetCard(371354957), true);
            HostScreen.Click("CardsButton");
            HostScreen.Click("Inventory/Cards/ShopCard");
            HostScreen.Click("Inventory/UseButton");
            for (int i = 0; i < 300 && ShopScreen.Instance == null; i++) EngineLoop.RunFrames(1);
            Assert.Single(ShopScreen.Instance.contents.Items);
        }

        [Fact]
        public void ShopSellsForEnoughCoinsAndRefusesTooFew()
        {
            // A level played: the map's new batch gets a shop pawn, whose click opens its shop; the
            // shop's exit leads back to the map, rebuilt from the saved batch with the shop pawn.
            StartGame();
            player.playedLevels.AddTimes("Practice:Level 3", 1, 1);
            Game.Instance.ActivateModule(SceneName.MAP_LEVEL_SELECTOR);
            for (int i = 0; i < 100 && MapScreen.Instance == null; i++) EngineLoop.RunFrames(1);
            string shop = MapScreen.Instance.levelCreator.LastLevel.levels.Pawns.OfType<MapShopPawn>().Single().name;
            HostScreen.Click(shop);
            for (int i = 0; i < 100 && ShopScreen.Instance == null; i++) EngineLoop.RunFrames(1);
            Assert.Equal(3, ShopScreen.Instance.contents.Items.Count);
            HostScreen.Click("exitButton");
            for (int i = 0; i < 100 && MapScreen.Instance == null; i++) EngineLoop.RunFrames(1);
            Assert.Equal(shop, MapScreen.Instance.levelCreator.LastLevel.levels.Pawns.OfType<MapShopPawn>().Single().name);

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
