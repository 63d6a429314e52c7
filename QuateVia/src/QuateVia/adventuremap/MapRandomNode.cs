using System;
using System.IO;
using QuateVia.adventuremap.serialization;
using UnityEngine;
using Random = UnityEngine.Random;

namespace QuateVia.adventuremap {
    /// <summary>
    /// Placeholder node that spawns one allowed item, or a level node as fallback. The item stays
    /// hidden until the node is activated or a delay runs out.
    /// </summary>
    [DisallowMultipleComponent]
    public class MapRandomNode : MapNodeState, IPathBlockingObject, IAdventureMapCallback {

        [SerializeField]
        [Tooltip("If true, the thing spawned here is visible (revealed) without user interaction. Useful for \"dead end\" random nodes, so the player can see what's waiting at the end of the path.")]
        private bool alwaysVisibleAfterSpawning = false;

        int spawnedObjectID = 0;
        GameObject spawnedObject;

        // Levels can always be spawned, so the enum list has a default absence of levels
        // Everything else can be excluded manually
        // Defaults to allow anything
        [Flags]
        public enum RandomNodeSpawnType {
            /// <summary>
            /// Bit 2 (value 4) is not used.
            /// </summary>
            Shop                                    = 1 << 0,   // 1
            StickerBook                             = 1 << 1,   // 2
            Chest                                   = 1 << 3,   // 8
            GoldCollectible                         = 1 << 4,   // 16
            HideAndSeek                             = 1 << 5,   // 32
            Fluff                                   = 1 << 6,   // 64
            PetSurprise                             = 1 << 7,   // 128
            Jukebox                                 = 1 << 8    // 256
        };

        [Header("Random node")]
        [BitMask]
        [Tooltip("Types of dynamic nodes that can spawn here. Levels can always spawn.")]
        public RandomNodeSpawnType allowedSpawnableNodes = (RandomNodeSpawnType)~0;

        [Tooltip("When activating other nodes (such as clearing levels) within this distance from this random node, it is also auto-activated.")]
        public float autoActivationDistance = 10f;

        public override NodeType Type { get { return NodeType.RandomNode; } }
        public bool Activated { get; internal set; }

        /// <summary>
        /// Any failure while spawning disables this node instead of letting the exception
        /// propagate.
        /// </summary>
        internal void Spawn(MapRandomSpawns randomSpawns, AdventureMap map) {
            try {
                bool hasQuestTrigger = GetComponent<QuestTrigger>() != null;
                var allowedSpawnables = allowedSpawnableNodes;
                // With quests enabled, a quest-triggered node never spawns hide-and-seek, gold or
                // pet surprise items.
                if (hasQuestTrigger && game.GameSettings.adventureMapSettings.EnableQuests) {
                    allowedSpawnables &= ~RandomNodeSpawnType.HideAndSeek;
                    allowedSpawnables &= ~RandomNodeSpawnType.GoldCollectible;
                    allowedSpawnables &= ~RandomNodeSpawnType.PetSurprise;
                }

                try {
                    if (player.PlayerHandler.CurrentPlayer != null && player.PlayerHandler.CurrentPlayer.progress != null) {
                        // Hide-and-seek is dropped when the level chooser cannot read word
                        // content. Some choosers throw NotImplementedException, which is ignored.
                        var chooserContent = game.GameSettings.levelSelection.levelChooser.CanRead(adaptation.ContentType.Words);
                        if (!chooserContent) {
                            allowedSpawnables &= ~RandomNodeSpawnType.HideAndSeek;
                        }
                    }

                } catch (NotImplementedException) {

                }
                // Level fallback is allowed only when no quest trigger is attached. A quest node
                // may come back with a null spawn.
                bool isFallback = DoSpawn(gameObject, out spawnedObject, allowedSpawnables, randomSpawns, map, !hasQuestTrigger);
                if (spawnedObject != null) {
                    spawnedObjectID = spawnedObject.GetComponent<IdentifiableMapObject>().mapObjectID;
                }
                if (!isFallback) {
                    // Option 1: Never make visible but activate immediately after spawning
                    // Option 2: Always visible after spawning
                    // Option 3: Allow the spawned object to determine option 1 or 2
                    bool visibleAfter = alwaysVisibleAfterSpawning;
                    if (!alwaysVisibleAfterSpawning) {
                        IRandomNodeSpawnable rNode = spawnedObject.GetComponent<IRandomNodeSpawnable>();
                        if (rNode != null) {
                            visibleAfter = rNode.IsVisibleAfterSpawning();
                        }
                    } else {
                        // Assertion: avoid mixing option 2 with behaviour that relies on closed random nodes..
                        int mapObjectId = GetComponent<IdentifiableMapObject>().mapObjectID;
                        // Always-visible is meant for dead ends. More than one path falls back to
                        // the hidden behaviour.
                        if (map.PathManager.CountAllPathsForNode(mapObjectId) > 1) {
                            Debug.LogError("Random node " + gameObject.name + " has several path connections while having \"Always visible after spawning\" set! That setting is intended for dead-ends only, where only one path connects to the node.", gameObject);
                            visibleAfter = false;
                        }
                    }

                    // Should reveal now?
                    if (visibleAfter) {
                        OnActivate();
                    } else {
                        // Hide the spawned node, otherwise it would be visible to the player
                        spawnedObject.SetActive(false);
                    }
                } else {
                    // No node spawned (default to level node)
                    // Normal case unless we have a quest attached to this node
                    if (GetComponent<QuestTrigger>() == null) {
                        OnActivate(); // This shouldn't wind up active, but just in case, set active right now
                    } else {
                        // Spawn a quest in an incative state so we can activate it later
                        InstantiateSpawn(gameObject, transform.position, out spawnedObject, map.randomSpawnables.fluffSpawnerPrefab, map);
                        spawnedObjectID = spawnedObject.GetComponent<IdentifiableMapObject>().mapObjectID;

                        // Can't be active, because we should always have an openable quest (which will be destroyed upon open)
                        // as activating this Random Node will spawn a level.
                        spawnedObject.SetActive(false);
                    }
                }
            } catch (Exception ex) {
                Debug.LogError("Unable to spawn random node " + gameObject + "!: " + ex);
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Return true if used the fallback method of spawning the level node instead!
        /// </summary>
        internal static bool DoSpawn(GameObject spawner, out GameObject spawnedObject, RandomNodeSpawnType allowedSpawnableNodes, MapRandomSpawns randomSpawns, AdventureMap map, bool allowLevelSpawns) {
            Vector3 spawnPos = spawner.transform.position;
            var isLevelDefaultSpawn = false;
            var spawnPrefab = randomSpawns.ChooseSpawnable(allowedSpawnableNodes, spawnPos, spawner);

            if (spawnPrefab == null) {
                // nothing was found -> fall back to spawning a game level node
                spawnPrefab = map.levelNodePrefab;
                isLevelDefaultSpawn = true;

                // should level nodes even appear here?
                if (!allowLevelSpawns) {
                    spawnedObject = null;
                    return true;
                }
            }

            // Height alignment (place on terrain)
            RaycastHit spawnHit;
            // Casts down from 5 units above the spawner, over a distance of 50, against the
            // Terrain layer only. On a miss the spawner's own position is used.
            if (Physics.Raycast(spawnPos + new Vector3(0f, 5f, 0f), Vector3.down, out spawnHit, 50f, 1 << LayerMask.NameToLayer("Terrain"))) {
                spawnPos = spawnHit.point;

                var placeOnTerrain = spawnPrefab.GetComponent<PlaceOnTerrain>();
                if (placeOnTerrain != null) {
                    spawnPos += placeOnTerrain.offset;
                }
            }
            InstantiateSpawn(spawner, spawnPos, out spawnedObject, spawnPrefab, map);

            return isLevelDefaultSpawn;
        }

        public void OnMapSaved() {
            // NOP
        }

        public void OnMapLoaded() {

            // Delay any checks until a new update cycle
            EventScheduler.Instance.ScheduleEvent(OpenIfSpawnMissing, 0.1f);
        }

        private void OpenIfSpawnMissing() {
            try {
                // The scheduled callback may outlive this component. Unity's null check catches
                // destroyed objects.
                if (this == null || gameObject == null) {
                    return; // Because this event might occur after this random node is destroyed
                }

                var mo = GetComponent<SaveableMapObject>();
                if (mo.ParentMap == null) {
                    return; // Because maps are replaced during saving etc. and some maps are not reloaded (eg: transit maps)
                }

                var questTrigger = GetComponent<QuestTrigger>();
                if (questTrigger == null || !questTrigger.IsQuestTriggerBlockingPath()) {
                    // A node whose spawn is gone, between an open and a closed path, gets a level
                    // queued so the path can continue.
                    if (FindSpawnedObject() == null && AdventureMap.Instance.PathManager.IsNextToAClosedPath(GetComponent<IdentifiableMapObject>()) && AdventureMap.Instance.PathManager.IsNextToAnOpenPath(GetComponent<IdentifiableMapObject>())) {
                        Debug.Log("Open up", gameObject);
                        AdventureState.Instance.QueueLevelCreation(GetComponent<IdentifiableMapObject>());
                    }
                }
            } catch (Exception ex) {
                Debug.LogError(ex, gameObject);
            }
        }

        private static void InstantiateSpawn(GameObject spawner, Vector3 spawnPos, out GameObject spawnedObject, GameObject spawnPrefab, AdventureMap map) {
            spawnedObject = DynamicMapObject.InstantiatePrefab(spawnPrefab, map);

            spawnedObject.transform.SetParent(map.levelNodesHolder.transform, false);
            spawnedObject.transform.position = spawnPos;

            SpawnableNode spawnedNode = spawnedObject.GetComponent<SpawnableNode>();
            if (spawnedNode == null) {
                Debug.LogError("Prefabs spawned by RandomNode need to have SpawnableNode-component!", spawnPrefab);
            } else {
                // Links the spawn back to this node by map object id.
                spawnedNode.SpawnerObjectID = spawner.GetComponent<IdentifiableMapObject>().mapObjectID;
            }
        }

        float delayToActivate;

        /// <summary>
        /// Add a delay (in seconds) until this fella activates automatically
        /// </summary>
        public void ActivateDelayed(float delay = 1f) {
            delayToActivate = delay;
        }

        public override void OnActivate() {
            // Same code is used on Start if level already been cleared

            if (Activated) {
                return;
            }

            // After a load only the id is known, so the object is looked up again on the parent
            // map.
            if (spawnedObject == null && spawnedObjectID != 0) {
                // Spawned objects are deactivated when loading, so attempt to load it from IDs
                FindSpawnedObject();
            }

            var questTrigger = GetComponent<QuestTrigger>();
            // An accepted quest trigger replaces the reveal. The node is hidden and marked
            // activated.
            if (questTrigger != null && questTrigger.OnActivate()) {
                Debug.Log(" QUEST trigger activated, skipping random node activation..", gameObject);

                // Assertion of quest trigger, hacky but works
                gameObject.SetActive(false);
                Activated = true;

                return;
            }

            if (spawnedObject == null) {
                Debug.LogError("Couldn't find spawned object, cannot activate! Spawn ID: " + spawnedObjectID);
                // Without a spawn, a level is queued so the path is not left blocked.
                AdventureState.Instance.QueueLevelCreation(GetComponent<IdentifiableMapObject>());
                gameObject.SetActive(false);
                return;
            }

            // Make the spawned node visible
            spawnedObject.SetActive(true);

            // Hide this!
            gameObject.SetActive(false);

            Activated = true;

            // Reveal the spawned object
            var spawnable = spawnedObject.GetComponent<IRandomNodeSpawnable>();
            if (spawnable != null) {
                spawnable.OnSpawnedNodeReveal();
            }
        }

        public bool BlocksPathUntilActivated() {
            var questTrigger = GetComponent<QuestTrigger>();
            if (questTrigger != null && questTrigger.IsQuestTriggerBlockingPath()) {
                return true;
            }

            // Exit early in most common use cases
            if (Activated || delayToActivate > 0f) {
                if (FindSpawnedObject() != null) {
                    IPathBlockingObject blocking = spawnedObject.GetComponent<IPathBlockingObject>();
                    if (blocking != null && !blocking.BlocksPathUntilActivated()) {
                        return false;
                    }
                }
            }

            // A spawn that was recorded but is now gone means this node was already dealt with.
            if (spawnedObjectID != 0 && FindSpawnedObject() == null && questTrigger == null) {
                // Case: the random node already handled un-blocking itself, perhaps even have loaded
                return false;
            }

            // Random node blocks
            return true;
        }

        private GameObject FindSpawnedObject() {
            var ourObject = GetComponent<SaveableMapObject>();

            // Keeps the previous reference when the id is not found on the map.
            var spawnedObjObj = ourObject.ParentMap.FindMapObjectByID(spawnedObjectID);
            if (spawnedObjObj != null) {
                spawnedObject = spawnedObjObj.gameObject;
            }

            return spawnedObject;
        }

        public void UnblockPath() {
            // nop
        }

        /// <summary>
        /// Layout is the activated flag, the spawn id, then the delay. Older data without the
        /// trailing float still loads.
        /// </summary>
        public override byte[] SerializeBytes() {
            using (var stream = new MemoryStream()) {
                using (var writer = new BinaryWriter(stream)) {
                    writer.Write(Activated);
                    writer.Write(spawnedObjectID);
                    writer.Write(delayToActivate); // newin 28 Oct 2017
                }

                return stream.ToArray();
            }
        }

        public override void DeserializeBytes(byte[] bytes) {
            using (var stream = new MemoryStream(bytes)) {
                using (var reader = new BinaryReader(stream)) {
                    Activated = reader.ReadBoolean();
                    spawnedObjectID = reader.ReadInt32();

                    delayToActivate = 0f;
                    // The delay is read only when bytes remain, and defaults to 0.
                    if (stream.Position < stream.Length) { // newin 28 Oct 2017
                        delayToActivate = reader.ReadSingle();
                    }
                }
            }
        }

        private void Update() {
            // Only way to make sure delay is not forgotton on reloads
            if (delayToActivate > 0f) {
                delayToActivate -= Time.deltaTime;
                if (delayToActivate <= 0f) {
                    OnActivate();
                }
            }
        }
    }
}
