using System;
using System.Collections.Generic;
using System.IO;
using QuateVia.adventuremap.serialization;
using QuateVia.player;
using UnityEngine;

namespace QuateVia.adventuremap {
    /// <summary>
    /// The map of one map scene: its nodes, paths and every map object by ID. It saves the state
    /// of its objects (deleted scene objects, saveable and spawned objects) in the player's
    /// progress under SaveName and loads it back, or sets up a fresh map with InitializeMap.
    /// </summary>
    [DisallowMultipleComponent]
    public class AdventureMap : MonoBehaviour {
        private const byte SAVE_VERSION = 1;

        [Header("Level nodes")]
        [Tooltip("Level node spawned on opened paths.")]
        public GameObject levelNodePrefab;

        [Tooltip("Holder of spawned nodes; carries the LevelPathState of the opened paths.")]
        public IdentifiableMapObject levelNodesHolder;

        [Header("Random spawns")]
        public MapRandomSpawns randomSpawnables;

        [Tooltip("When activating nodes, random nodes within their activation distance times this are activated too.")]
        public float autoActivationDistMul = 1f;

        [Header("Scene")]
        [Tooltip("Interior maps have no nav path meshes.")]
        public bool isInteriorMap;

        public Light sunLight;

        [SerializeField]
        private Camera mapCamera;

        private static AdventureMap _instance;

        private readonly Dictionary<int, IdentifiableMapObject> mapObjects = new Dictionary<int, IdentifiableMapObject>();
        private readonly HashSet<int> deletedObjects = new HashSet<int>();
        private MapNodeManager nodeManager;
        private MapPathManager pathManager;

        public static AdventureMap Instance {
            get { return _instance; }
        }

        public static bool HasInstance {
            get { return _instance != null; }
        }

        /// <summary>
        /// Name under which this map instance is saved (the map history entry, e.g. "2_Forest").
        /// </summary>
        public string SaveName { get; set; }

        public MapNodeManager NodeManager {
            get {
                if (ReferenceEquals(nodeManager, null)) {
                    nodeManager = GetComponent<MapNodeManager>();
                }
                return nodeManager;
            }
        }

        public MapPathManager PathManager {
            get {
                if (ReferenceEquals(pathManager, null)) {
                    pathManager = GetComponent<MapPathManager>();
                }
                return pathManager;
            }
        }

        /// <summary>
        /// The camera showing the map: the one set for it, else one with MapCamera logic, else the
        /// main camera.
        /// </summary>
        public Camera MapCamera {
            get {
                if (mapCamera == null) {
                    var logic = FindObjectOfType<MapCamera>();
                    mapCamera = logic != null ? logic.GetComponent<Camera>() : Camera.main;
                }
                return mapCamera;
            }
        }

        /// <summary>
        /// The map objects currently registered, by ID.
        /// </summary>
        public ICollection<IdentifiableMapObject> MapObjects {
            get { return mapObjects.Values; }
        }

        private void Awake() {
            _instance = this;
            // Objects of the map scene that woke before the map could not register; they do it now.
            foreach (var mapObject in SceneComponents<IdentifiableMapObject>()) {
                mapObject.RegisterToMap();
            }
        }

        /// <summary>
        /// The components of the type in the map's scene (the map's own children when it is in no
        /// scene), inactive ones too.
        /// </summary>
        private List<T> SceneComponents<T>() {
            var found = new List<T>();
            if (!gameObject.scene.IsValid()) {
                found.AddRange(GetComponentsInChildren<T>(true));
                return found;
            }
            foreach (GameObject root in gameObject.scene.GetRootGameObjects()) {
                found.AddRange(root.GetComponentsInChildren<T>(true));
            }
            return found;
        }

        private void OnDestroy() {
            if (_instance == this) {
                _instance = null;
            }
        }

        #region Map objects

        internal void RegisterMapObject(IdentifiableMapObject mapObject) {
            IdentifiableMapObject existing;
            if (mapObject.mapObjectID == 0 ||
                (mapObjects.TryGetValue(mapObject.mapObjectID, out existing) && existing != null && existing != mapObject)) {
                mapObject.mapObjectID = NewID();
            }
            mapObjects[mapObject.mapObjectID] = mapObject;
        }

        internal void UnregisterMapObject(IdentifiableMapObject mapObject) {
            IdentifiableMapObject existing;
            if (mapObjects.TryGetValue(mapObject.mapObjectID, out existing) && existing == mapObject) {
                mapObjects.Remove(mapObject.mapObjectID);
            }
        }

        /// <summary>
        /// Gives the object a fresh ID (a copy of a prefab must not keep the prefab's ID).
        /// </summary>
        internal void AssignNewID(IdentifiableMapObject mapObject) {
            AssignID(mapObject, NewID());
        }

        internal void AssignID(IdentifiableMapObject mapObject, int id) {
            UnregisterMapObject(mapObject);
            IdentifiableMapObject holder;
            if (mapObjects.TryGetValue(id, out holder) && holder != null && holder != mapObject) {
                // The loaded object takes its saved ID; whatever held it moves aside.
                mapObjects.Remove(id);
                holder.mapObjectID = NewID();
                mapObjects[holder.mapObjectID] = holder;
            }
            mapObject.mapObjectID = id;
            mapObjects[id] = mapObject;
            mapObject.RegisterToMap();
        }

        private int NewID() {
            int id;
            do {
                id = UnityEngine.Random.Range(1, int.MaxValue);
            }
            while (mapObjects.ContainsKey(id) || deletedObjects.Contains(id));
            return id;
        }

        /// <summary>
        /// The live map object with the ID, or null (also for ID 0).
        /// </summary>
        public IdentifiableMapObject FindMapObjectByID(int id) {
            IdentifiableMapObject mapObject;
            if (id != 0 && mapObjects.TryGetValue(id, out mapObject) && mapObject != null) {
                return mapObject;
            }
            return null;
        }

        /// <summary>
        /// Takes the object out of the map for good: a scene object is remembered as deleted, so it
        /// is removed again when the map loads; a dynamic object is just no longer saved.
        /// </summary>
        public void DeleteMapObject(int id) {
            IdentifiableMapObject mapObject;
            bool dynamic = false;
            if (mapObjects.TryGetValue(id, out mapObject)) {
                dynamic = mapObject != null && mapObject.ObjectType == MapObjectType.Dynamic;
                mapObjects.Remove(id);
            }
            if (!dynamic && id != 0) {
                deletedObjects.Add(id);
            }
        }

        /// <summary>
        /// A prefab by the ID a dynamic object saved: the map's level node, its random spawnables,
        /// else a Resources path.
        /// </summary>
        internal GameObject FindDynamicPrefab(string prefabID) {
            if (string.IsNullOrEmpty(prefabID)) { return null; }
            if (levelNodePrefab != null && levelNodePrefab.name == prefabID) { return levelNodePrefab; }
            if (randomSpawnables != null) {
                GameObject prefab = randomSpawnables.FindPrefab(prefabID);
                if (prefab != null) { return prefab; }
            }
            return Resources.Load<GameObject>(prefabID);
        }

        #endregion

        #region New map

        /// <summary>
        /// Sets up a map that has no save: fills the random nodes, picks the portals, puts the
        /// avatar at the start and opens the paths from there.
        /// </summary>
        public void InitializeMap() {
            if (randomSpawnables != null) {
                foreach (MapRandomNode randomNode in NodeManager.FindRandomNodes(false)) {
                    randomNode.Spawn(randomSpawnables, this);
                }
            }

            MapNode startNode = ChoosePortals();

            if (startNode != null && AvatarNavigator.HasInstance) {
                AvatarNavigator.Instance.SetStartingPosition(startNode.transform.position);
            }

            if (startNode != null) {
                PathManager.CreateLevelNodes(startNode.mapObjectID);
            }
            PathManager.BakeNavMesh(false);

            ErrorLog.LogWithoutConsole("Map " + SaveName + " initialized");
        }

        /// <summary>
        /// Start and end portals: the portals set as such, else random ones (the end the farthest
        /// from the start). The pair is recorded in the adventure state. Returns the start node, or
        /// the first node of the map when it has no portals.
        /// </summary>
        private MapNode ChoosePortals() {
            var portals = new List<MapPortalNode>();
            foreach (MapNode node in NodeManager.Nodes) {
                var portal = node.GetComponent<MapPortalNode>();
                if (portal != null) { portals.Add(portal); }
            }

            MapPortalNode start = portals.Find(p => p.portalType == MapPortalNode.PortalType.Start);
            MapPortalNode end = portals.Find(p => p.portalType == MapPortalNode.PortalType.End);
            var free = portals.FindAll(p => p.portalType == MapPortalNode.PortalType.Random);
            if (start == null && free.Count > 0) {
                start = free[UnityEngine.Random.Range(0, free.Count)];
                free.Remove(start);
                start.SetPortalType(MapPortalNode.PortalType.Start);
            }
            if (end == null && free.Count > 0) {
                end = free[0];
                foreach (var p in free) {
                    if ((p.transform.position - start.transform.position).sqrMagnitude >
                        (end.transform.position - start.transform.position).sqrMagnitude) {
                        end = p;
                    }
                }
                free.Remove(end);
                end.SetPortalType(MapPortalNode.PortalType.End);
            }
            // Portals not used as either end are closed off.
            foreach (var p in free) {
                p.gameObject.SetActive(false);
            }

            if (start != null && AdventureState.HasInstance()) {
                AdventureState.Instance.AddPortalPair(gameObject.scene.name,
                    start.GetComponent<IdentifiableMapObject>().mapObjectID,
                    end != null ? end.GetComponent<IdentifiableMapObject>().mapObjectID : 0);
            }

            if (start != null) {
                return start.GetComponent<MapNode>();
            }
            return NodeManager.Nodes.Count > 0 ? NodeManager.Nodes[0] : null;
        }

        #endregion

        #region Saving

        /// <summary>
        /// Saves the map under SaveName in the current player's progress.
        /// </summary>
        public void SaveContent() {
            if (string.IsNullOrEmpty(SaveName)) {
                SaveName = gameObject.scene.name;
            }
            byte[] data = SerializeContent();
            var progress = PlayerHandler.CurrentPlayer.progress;
            var saves = progress.GetSetting<Dictionary<string, byte[]>>(ProgressID.AdventureMapSaves, null) ??
                new Dictionary<string, byte[]>();
            saves[SaveName] = data;
            progress.SetSetting(ProgressID.AdventureMapSaves, saves, DataChangeImportance.Normal);

            foreach (var callback in SceneComponents<IAdventureMapCallback>()) {
                callback.OnMapSaved();
            }
        }

        /// <summary>
        /// Loads the map saved under SaveName; false when there is no save for it.
        /// </summary>
        public bool LoadContent() {
            var saves = PlayerHandler.CurrentPlayer.progress.GetSetting<Dictionary<string, byte[]>>(ProgressID.AdventureMapSaves, null);
            byte[] data;
            if (saves == null || string.IsNullOrEmpty(SaveName) || !saves.TryGetValue(SaveName, out data) || data == null) {
                return false;
            }

            DeserializeContent(data);
            PathManager.BakeNavMesh(false);

            foreach (var callback in SceneComponents<IAdventureMapCallback>()) {
                callback.OnMapLoaded();
            }
            return true;
        }

        /// <summary>
        /// Removes the save of a map instance from the current player's progress.
        /// </summary>
        public static void DeleteSavedData(string saveName) {
            if (PlayerHandler.CurrentPlayer == null) { return; }
            var progress = PlayerHandler.CurrentPlayer.progress;
            var saves = progress.GetSetting<Dictionary<string, byte[]>>(ProgressID.AdventureMapSaves, null);
            if (saves != null && saves.Remove(saveName)) {
                progress.SetSetting(ProgressID.AdventureMapSaves, saves, DataChangeImportance.Normal);
            }
        }

        /// <summary>
        /// Format: version, deleted scene object IDs, then per saveable object its type, ID and a
        /// length-prefixed block (a dynamic object's block starts with its prefab and parent ID).
        /// Parents are written before their children so they exist when the children are made.
        /// </summary>
        internal byte[] SerializeContent() {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream)) {
                writer.Write(SAVE_VERSION);

                writer.Write(deletedObjects.Count);
                foreach (int id in deletedObjects) {
                    writer.Write(id);
                }

                var saveables = new List<SaveableMapObject>();
                foreach (var mapObject in mapObjects.Values) {
                    var saveable = mapObject as SaveableMapObject;
                    if (saveable != null) {
                        saveables.Add(saveable);
                    }
                }
                saveables.Sort((a, b) => Depth(a.transform).CompareTo(Depth(b.transform)));

                writer.Write(saveables.Count);
                foreach (var saveable in saveables) {
                    writer.Write((byte)saveable.ObjectType);
                    writer.Write(saveable.mapObjectID);
                    using (var block = new MemoryStream())
                    using (var blockWriter = new BinaryWriter(block)) {
                        saveable.WriteState(blockWriter);
                        blockWriter.Flush();
                        byte[] bytes = block.ToArray();
                        writer.Write(bytes.Length);
                        writer.Write(bytes);
                    }
                }
                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads what SerializeContent wrote: dynamic objects now in the map are replaced by the
        /// saved ones, deleted scene objects are removed and the others take their saved state.
        /// </summary>
        internal void DeserializeContent(byte[] data) {
            foreach (var mapObject in new List<IdentifiableMapObject>(mapObjects.Values)) {
                if (mapObject != null && mapObject.ObjectType == MapObjectType.Dynamic) {
                    UnregisterMapObject(mapObject);
                    mapObject.gameObject.SetActive(false);
                    Destroy(mapObject.gameObject);
                }
            }

            using (var reader = new BinaryReader(new MemoryStream(data))) {
                int version = reader.ReadByte();
                if (version > SAVE_VERSION) {
                    Debug.LogWarning("Map save version " + version + " is newer than " + SAVE_VERSION);
                }

                int deletedCount = reader.ReadInt32();
                for (int i = 0; i < deletedCount; i++) {
                    int id = reader.ReadInt32();
                    deletedObjects.Add(id);
                    IdentifiableMapObject deleted = FindMapObjectByID(id);
                    if (deleted != null) {
                        UnregisterMapObject(deleted);
                        deleted.gameObject.SetActive(false);
                        Destroy(deleted.gameObject);
                    }
                }

                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++) {
                    var type = (MapObjectType)reader.ReadByte();
                    int id = reader.ReadInt32();
                    byte[] block = reader.ReadBytes(reader.ReadInt32());
                    try {
                        LoadObject(type, id, block);
                    } catch (Exception e) {
                        Debug.LogError("Failed to load map object " + id + ": " + e);
                    }
                }
            }
        }

        private void LoadObject(MapObjectType type, int id, byte[] block) {
            using (var reader = new BinaryReader(new MemoryStream(block))) {
                SaveableMapObject saveable;
                if (type == MapObjectType.Dynamic) {
                    string prefabPath = reader.ReadString();
                    int parentID = reader.ReadInt32();
                    GameObject prefab = FindDynamicPrefab(prefabPath);
                    if (prefab == null) {
                        Debug.LogWarning("Prefab " + prefabPath + " of map object " + id + " not found");
                        return;
                    }
                    IdentifiableMapObject parent = FindMapObjectByID(parentID);
                    GameObject copy = Instantiate(prefab, parent != null ? parent.transform : transform, false);
                    copy.name = prefab.name;
                    var dynamicObject = copy.GetComponent<DynamicMapObject>() ?? copy.AddComponent<DynamicMapObject>();
                    dynamicObject.prefabPath = prefabPath;
                    AssignID(dynamicObject, id);
                    saveable = dynamicObject;
                } else {
                    saveable = FindMapObjectByID(id) as SaveableMapObject;
                    if (saveable == null) {
                        Debug.LogWarning("Saved map object " + id + " is no longer in the map");
                        return;
                    }
                }
                saveable.ReadState(reader);
            }
        }

        private static int Depth(Transform t) {
            int depth = 0;
            for (Transform p = t.parent; p != null; p = p.parent) {
                depth++;
            }
            return depth;
        }

        #endregion
    }
}
