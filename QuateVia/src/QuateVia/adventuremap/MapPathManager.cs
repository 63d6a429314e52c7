/*
 * Owns the undirected graph of paths between map nodes. It answers reachability and adjacency
 * queries, draws the paths as line renderers at runtime, bakes the nav mesh from hidden path
 * meshes, and spawns level nodes along unfinished level paths. Each path stores node IDs plus
 * cached node references, which are re-resolved through NodeManager when missing. Start prunes
 * paths with missing nodes, hides the nav path meshes and gives them colliders for GetPathAtPoint,
 * then builds the lines. Baking makes the path meshes visible and signals OnNavMeshCollectSurfaces
 * with true, builds, then hides them and signals false. BakeNavMesh(float) defers a bake through a
 * countdown in Update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using QuateVia.adventuremap.serialization;

namespace QuateVia.adventuremap
{
    [DisallowMultipleComponent, ExecuteInEditMode]
    public class MapPathManager : MonoBehaviour
    {
        [Header("Runtime Path Lines")]
        [SerializeField] private LineRenderer pathLinePrefab;

        /// <summary>
        /// When unset, a holder named "Runtime Path Lines" is created under this object; its
        /// children are destroyed and rebuilt on every CreatePathLines.
        /// </summary>
        [SerializeField] private Transform pathLineHolder;
        [SerializeField] private SortingLayerOverride.SortingLayer lineSortingLayer;
        [SerializeField] private short lineSortingOrder;

        [Header("Nav Mesh Paths")]
        [SerializeField] private NavMeshSurface navMeshSurf;

        [SerializeField] private NavPathMeshes navPathMeshes;
        /// <summary>
        /// Found lazily by the NAV_PATH_HOLDER name in Start and BakeNavMesh, and left null on
        /// interior maps. Its children are path meshes that carry MapPathID components.
        /// </summary>
        private GameObject navPathHolder;
        internal const string NAV_PATH_HOLDER = "_NavMeshPaths_";

        /// <summary>
        /// Static, so the clear in OnDestroy drops the listeners registered by every manager, not
        /// just this one.
        /// </summary>
        public static event BoolDelegate OnNavMeshCollectSurfaces;

        /// <summary>
        /// Non-null while an async nav mesh update is running; further async bake requests are
        /// ignored until the coroutine clears it.
        /// </summary>
        private Coroutine asyncBakeRoutine;
        /// <summary>
        /// Seconds left until a deferred bake; zero or less means nothing is pending.
        /// </summary>
        private float scheduleBakeTime;

        /// <summary>
        /// Paths are undirected: every lookup below matches a pair of IDs in either from/to order.
        /// </summary>
        [HideInInspector]
        public List<MapPath> paths = new List<MapPath>();

        /// <summary>
        /// Line segments per unit of approximate path length, clamped to 1..31. At 1, a path of
        /// length 12.4 gets 12 segments and 13 points.
        /// </summary>
        [SerializeField] private float pathPointsPerUnit = 1f;
        [SerializeField] private bool placeLinesOnTerrain = true;
        /// <summary>
        /// Height added above the terrain hit point so lines are drawn slightly over the ground.
        /// </summary>
        [SerializeField] private float lineOffsetFromTerrain = 0.1f;
        /// <summary>
        /// With the default empty mask, TerrainRaycast hits nothing, so points keep their plain
        /// path positions.
        /// </summary>
        [SerializeField] private LayerMask terrainLayer = 0;

        public int PathCount => paths.Count;
        
        private AdventureMap _map;

        /// <summary>
        /// Lazily fetches the AdventureMap on the same GameObject and caches it.
        /// </summary>
        public AdventureMap Map
        {
            get
            {
                if (_map == null)
                {
                    _map = GetComponent<AdventureMap>();
                }

                return _map;
            }
        }

        internal bool NavMeshBaked()
        {
            return navMeshSurf.navMeshData != null;
        }
        
        /// <summary>
        /// Pruning runs first so that line building and later lookups never meet paths whose nodes
        /// are gone.
        /// </summary>
        private void Start()
        {
            RemovePathsWithMissingNodes();

            if (Application.isPlaying)
            {
                if (navPathHolder == null && !Map.isInteriorMap)
                {
                    navPathHolder = transform.FindTransformInChildren(NAV_PATH_HOLDER).gameObject;
                }

                if (navPathHolder != null)
                {
                    // The nav path meshes only feed the nav mesh bake, so they stay invisible; the
                    // MeshCollider lets GetPathAtPoint raycast against them.
                    for (int i = 0; i < navPathHolder.transform.childCount; i++)
                    {
                        Transform navPath = navPathHolder.transform.GetChild(i);
                        var r = navPath.GetComponent<Renderer>();
                        r.enabled = false;
                        navPath.gameObject.AddOrGetComponent<MeshCollider>();
                    }
                }
            }

            if (pathLinePrefab != null)
            {
                CreatePathLines();
            }
        }

        private void OnDestroy()
        {
            OnNavMeshCollectSurfaces = null;
        }

        /// <summary>
        /// Returns how many paths were filled with level nodes. It returns 0 outside play mode, for
        /// node ID 0, or when the map has no level node holder or no LevelPathState. By default it
        /// places 0.08 nodes per unit of length and at most 8 per path.
        /// </summary>
        public int CreateLevelNodes(int nodeID, float levelNodesPerUnit = 0.08f, int maxNodesPerPath = 8)
        {
            if (!Application.isPlaying || nodeID == 0)
            {
                return 0;
            }

            var levelNodeHolder = Map.levelNodesHolder;

            if (levelNodeHolder == null)
            {
                Debug.LogError("Cannot create dynamic level nodes, no level node holder set for the map!");
                return 0;
            }

            var levelPaths = levelNodeHolder.GetComponent<LevelPathState>();

            if (levelPaths == null)
            {
                Debug.LogError("Cannot create dynamic level nodes, LevelPathState is missing!");
                return 0;
            }

            return CreateLevelNodesInternal(nodeID, levelNodesPerUnit, maxNodesPerPath, levelNodeHolder, levelPaths);
        }

        /// <summary>
        /// A SpawnableNode is replaced by the object that spawned it, so paths are looked up for
        /// the spawner. Returns true if any path touching that node is not yet finished in
        /// LevelPathState.
        /// </summary>
        public bool IsNextToAClosedPath(IdentifiableMapObject node)
        {
            var node1 = node.GetComponent<SpawnableNode>();

            if (node1 != null)
            {
                node = AdventureMap.Instance.FindMapObjectByID(node1.SpawnerObjectID);
            }
            
            var levelNodeHolder = Map.levelNodesHolder;
            var levelPaths = levelNodeHolder.GetComponent<LevelPathState>();

            if (node != null)
            {
                var paths = new List<MapPath>();
                GetAllPathsForNode(node.mapObjectID, ref paths);

                foreach (var path in paths)
                {
                    if (!levelPaths.HasFinishedPath(path))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        
        /// <summary>
        /// Mirror of IsNextToAClosedPath: returns true if any path touching the node, or touching
        /// its spawner, is already finished.
        /// </summary>
        public bool IsNextToAnOpenPath(IdentifiableMapObject node)
        {
            var node1 = node.GetComponent<SpawnableNode>();

            if (node1 != null)
            {
                node = AdventureMap.Instance.FindMapObjectByID(node1.SpawnerObjectID);
            }

            var levelNodeHolder = Map.levelNodesHolder;
            var levelPaths = levelNodeHolder.GetComponent<LevelPathState>();

            if (node != null)
            {
                var paths = new List<MapPath>();
                GetAllPathsForNode(node.mapObjectID, ref paths);

                foreach (var path in paths)
                {
                    if (levelPaths.HasFinishedPath(path))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Collects the node's direct paths, then expands outward through empty and non-blocking
        /// nodes. A null node found during that walk is thrown as an exception, which is logged
        /// here; in that case 0 is returned and nothing is spawned.
        /// </summary>
        private int CreateLevelNodesInternal(int nodeID, float levelNodesPerUnit, int maxNodesPerPath,
            IdentifiableMapObject levelNodeHolder, LevelPathState levelPaths)
        {
            var nodePaths = new List<MapPath>();
            GetAllPathsForNode(nodeID, ref nodePaths);

            if (nodePaths.Count <= 0)
            {
                return 0;
            }

            var connectingEmptyPaths = new HashSet<MapPath>();

            try
            {
                GetConnectingEmptyNodePaths(nodeID, nodePaths, ref connectingEmptyPaths);

                if (connectingEmptyPaths.Count <= 0)
                {
                    return 0;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Exception while finding connected paths: " + e);
                return 0;
            }

            int pathsAdded = 0;

            // Only unfinished LevelPath paths get nodes. A path that gets zero nodes because it is
            // too short is still marked finished and counted in the result.
            foreach (var emptyNodePath in connectingEmptyPaths)
            {
                if (emptyNodePath.type != MapPathType.LevelPath)
                {
                    continue;
                }

                if (levelPaths.HasFinishedPath(emptyNodePath))
                {
                    continue;
                }

                float length = emptyNodePath.ApproximateLength();
                // Example: a length of 30 at 0.08 gives 2.4, which rounds to 2 nodes; a length of
                // 200 gives 16, which is clamped to 8.
                int nodesCount = Mathf.Clamp(Mathf.RoundToInt(levelNodesPerUnit * length), 0, maxNodesPerPath);

                if (nodesCount <= 0)
                {
                    Debug.LogWarning("No levels will be generated for path " + emptyNodePath + ", maybe it is too short?");
                }
                else
                {
                    // Starts null and is passed by ref to each ComputePathPointEvenly call on this
                    // path, so the same array is reused across the path's nodes.
                    float[] cachedCorners = null;

                    // Two extra slots cover the endpoints, which are skipped, so nodes land at
                    // interior fractions only. For 2 nodes, segments is 4 and the times are 1/3
                    // and 2/3.
                    int segments = nodesCount + 2;

                    for (int i = 0; i < segments; ++i)
                    {
                        if (i == 0 || i == segments - 1)
                        {
                            continue;
                        }

                        float time = i / (float) (segments - 1);

                        float t;
                        Vector3 point = emptyNodePath.ComputePathPointEvenly(time, ref cachedCorners, length, out t, 256);

                        // Casts from 10 units above the path point onto the terrain layer; on a
                        // miss, the path point is kept.
                        if (TerrainRaycast(point + new Vector3(0, 10, 0), out RaycastHit info))
                        {
                            point = info.point;
                        }
                        
                        var clone = DynamicMapObject.InstantiatePrefab(Map.levelNodePrefab, Map);

                        // Parenting without keeping the world position is harmless here, because
                        // the world position is assigned at the end of the loop body.
                        clone.transform.SetParent(levelNodeHolder.transform, false);
                    
                        var placeComp = clone.GetComponent<PlaceOnTerrain>();

                        if (placeComp != null)
                        {
                            point += placeComp.offset;
                        }

                        var levelNode = clone.GetComponent<MapLevelNode>();

                        if (levelNode != null)
                        {
                            levelNode.OwnerPath = emptyNodePath;
                        }
                        
                        clone.transform.position = point;
                    }
                }

                // Marking the path finished makes later calls skip it; it is also made walkable
                // and recolored as open.
                levelPaths.AddFinishedPath(emptyNodePath);
                emptyNodePath.SetNavMeshWalkable();
                emptyNodePath.SetRuntimePathColor(MapPath.OPEN_PATH_COLOR);
                pathsAdded++;
            }

            return pathsAdded;
        }

        /// <summary>
        /// Casts a ray down from 1 unit above the position, up to 10 units, against each nav path
        /// mesh collider in child order. The first hit's MapPathID from/to pair resolves the path.
        /// Returns null when nothing is hit or there is no holder.
        /// </summary>
        internal MapPath GetPathAtPoint(Vector3 position)
        {
            var ray = new Ray(position + new Vector3(0, 1, 0), Vector3.down);

            if (navPathHolder != null)
            {
                for (int i = 0; i < navPathHolder.transform.childCount; i++)
                {
                    var navPath = navPathHolder.transform.GetChild(i);
                    var meshCollider = navPath.GetComponent<MeshCollider>();

                    if (meshCollider.Raycast(ray, out RaycastHit hit, 10f))
                    {
                        var id = navPath.GetComponent<MapPathID>();
                        var path = this.GetPathBetween(id.from, id.to);
                        return path;
                    }
                }
            }
            
            return null;
        }

        /// <summary>
        /// Depth-first search over undirected paths, with processedNodes shared across the
        /// recursion to stop cycles. When routePaths is given, each path is inserted at the front
        /// while the recursion unwinds. Example: with A-B and B-C, searching A to C recurses into
        /// B, finds B-C, then adds A-B in front, giving [A-B, B-C].
        /// </summary>
        public bool IsNodeReachable(int startNodeID, int endNodeID,
            HashSet<int> processedNodes = null, List<MapPath> routePaths = null)
        {
            if (processedNodes == null)
            {
                processedNodes = new HashSet<int>();
            }
            
            var nodePaths = new List<MapPath>();
            GetAllPathsForNode(startNodeID, ref nodePaths);

            if (nodePaths.Count <= 0)
            {
                return false;
            }

            foreach (var emptyNodePath in nodePaths)
            {
                processedNodes.Add(startNodeID);

                // The end node is tested before the visited check, so a direct path to the target
                // is found even when the target was already visited.
                if (emptyNodePath.fromID == endNodeID || emptyNodePath.toID == endNodeID)
                {
                    routePaths?.Insert(0, emptyNodePath);
                    return true;
                }

                var nextNode = emptyNodePath.fromID == startNodeID ? emptyNodePath.toID : emptyNodePath.fromID;
                
                if (processedNodes.Contains(nextNode))
                {
                    continue;
                }

                var reachableFromNextNode = IsNodeReachable(nextNode, endNodeID, processedNodes, routePaths);

                if (reachableFromNextNode)
                {
                    routePaths?.Insert(0, emptyNodePath);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Never pushes a pending bake later, only earlier. With 2 s pending, a call with 5 leaves
        /// 2, while a call with 0.5 sets 0.5. A maxDelay of zero or less with nothing pending
        /// leaves nothing scheduled.
        /// </summary>
        public void BakeNavMesh(float maxDelay)
        {
            if (scheduleBakeTime <= 0 || scheduleBakeTime > maxDelay)
            {
                scheduleBakeTime = maxDelay;
            }
        }

        /// <summary>
        /// An async request is dropped while one is already running; a synchronous call does not
        /// check for a running one.
        /// </summary>
        public void BakeNavMesh(bool asyncBake = true)
        {
            if (asyncBake && asyncBakeRoutine != null)
            {
                return;
            }

            if (navMeshSurf == null)
            {
                Debug.LogError("AdventureMap needs a NavMeshSurface!");
                return;
            }

            if (navPathHolder == null && !Map.isInteriorMap)
            {
                navPathHolder = transform.FindTransformInChildren(NAV_PATH_HOLDER).gameObject;
            }
            
            // A full synchronous build is used when async is off or when there is no nav mesh data
            // yet to update. The path meshes are made visible only for the duration of the build.
            if (!asyncBake || navMeshSurf.navMeshData == null)
            {
                GatherMeshes();
                navMeshSurf.BuildNavMesh();
                HideMeshes();
            }
            else
            {
                asyncBakeRoutine = StartCoroutine(AsyncNavMeshBakeRoutine());
            }
        }

        private void HideMeshes()
        {
            if (navPathHolder != null)
            {
                for (int i = 0; i < navPathHolder.transform.childCount; i++)
                {
                    var navPath = navPathHolder.transform.GetChild(i);
                    var r = navPath.GetComponent<Renderer>();
                    r.enabled = false;
                }
            }

            if (OnNavMeshCollectSurfaces != null)
            {
                OnNavMeshCollectSurfaces(false);
            }
        }

        private void GatherMeshes()
        {
            if (navPathHolder != null)
            {
                for (int i = 0; i < navPathHolder.transform.childCount; i++)
                {
                    var navPath = navPathHolder.transform.GetChild(i);
                    var r = navPath.GetComponent<Renderer>();
                    r.enabled = true;
                }
            }

            if (OnNavMeshCollectSurfaces != null)
            {
                OnNavMeshCollectSurfaces(true);
            }
        }

        /// <summary>
        /// Waits one frame and one fixed update before gathering. The meshes are hidden right after
        /// the update is started, before it finishes, and the handle is cleared once the operation
        /// completes.
        /// </summary>
        private System.Collections.IEnumerator AsyncNavMeshBakeRoutine()
        {
            yield return null;
            yield return new WaitForFixedUpdate();

            GatherMeshes();
            
            AsyncOperation updateMethod = navMeshSurf.UpdateNavMesh(navMeshSurf.navMeshData);

            HideMeshes();

            yield return updateMethod;

            asyncBakeRoutine = null;
        }

        /// <summary>
        /// Play-mode only, and also reachable from the context menu. Every call destroys the
        /// existing lines and builds new ones for all paths.
        /// </summary>
        [ContextMenu("Recreate path lines")]
        private void CreatePathLines()
        {
            if (paths.Count <= 0 || !Application.isPlaying)
            {
                return;
            }

            if (pathLineHolder == null)
            {
                var holderGo = new GameObject("Runtime Path Lines");
                holderGo.transform.SetParent(transform, false);
                pathLineHolder = holderGo.transform;
            }

            for (int i = pathLineHolder.childCount - 1; i >= 0; i--)
            {
                Destroy(pathLineHolder.GetChild(i).gameObject);
            }

            foreach (var path in paths)
            {
                // Cached node references missing after load are resolved by ID. Paths whose nodes
                // still cannot be found, and invisible paths, get no line.
                if (path.from == null)
                {
                    path.from = Map.NodeManager.FindMapNodeByID(path.fromID);
                }
                if (path.to == null)
                {
                    path.to = Map.NodeManager.FindMapNodeByID(path.toID);
                }

                if (path.from == null || path.to == null)
                {
                    continue;
                }

                if (path.type == MapPathType.InvisiblePath)
                {
                    continue;
                }
                
                var pathLine = Instantiate(pathLinePrefab, path.from.transform.position, pathLinePrefab.transform.rotation);
                pathLine.transform.SetParent(pathLineHolder, true);
                // Level paths start with the closed color; finished ones are recolored as open by
                // ColorFinishedPaths after the loop.
                pathLine.endColor = pathLine.startColor = path.type == MapPathType.LevelPath
                    ? MapPath.CLOSED_PATH_COLOR
                    : MapPath.OPEN_PATH_COLOR;

                path.pathLineRenderer = pathLine;

                float pathLength = path.ApproximateLength();
                int segmentAmount = Mathf.Clamp(Mathf.RoundToInt(pathLength * pathPointsPerUnit), 1, 31);

                if (!placeLinesOnTerrain)
                {
                    // Without terrain placement, a path whose approximate length is within 0.025
                    // of the straight distance between its nodes is drawn with a single segment.
                    if (Mathf.Abs(pathLength -
                                  (path.from.transform.position - path.to.transform.position).magnitude) < 0.025f)
                    {
                        //If on straight line, no polish needed.
                        segmentAmount = 1;
                    }
                }

                pathLine.sortingLayerName = lineSortingLayer.ToString();
                pathLine.sortingOrder = lineSortingOrder;
                
                pathLine.useWorldSpace = true;
                pathLine.positionCount = segmentAmount + 1;

                // Samples segmentAmount+1 evenly spaced path fractions from 0 to 1 inclusive.
                for (int i = 0; i <= segmentAmount; ++i)
                {
                    float value = (float) i / segmentAmount;
                    pathLine.SetPosition(i, path.GetPathPoint(value));
                }

                if (placeLinesOnTerrain)
                {
                    //Place line points on terrain.
                    for (int i = 0; i < pathLine.positionCount; ++i)
                    {
                        var pos = pathLine.GetPosition(i);
                        // Casts from 20 units above the point over 50 units, so ground up to 30
                        // units below the point is found.
                        if (TerrainRaycast(pos + Vector3.up * 20, out RaycastHit hitInfo))
                        {
                            pos = hitInfo.point;
                            pos.y += lineOffsetFromTerrain;
                            pathLine.SetPosition(i, pos);
                        }
                    }
                }

                // Drops points that deviate less than 0.075 from the line, which undoes some of
                // the sampling on flat stretches.
                pathLine.Simplify(0.075f);
            }

            // Runs after every line exists so that finished paths and the main route can be
            // recolored on them.
            var levelHolder = Map.levelNodesHolder;
            var levelPaths = levelHolder.GetComponent<LevelPathState>();

            if (levelPaths != null)
            {
                levelPaths.ColorFinishedPaths(Map, MapPath.OPEN_PATH_COLOR);
            }

            if (MapGuidanceSystem.HasInstance)
            {
                MapGuidanceSystem.Instance.HighlightMainRoute(Map);
            }
        }

        /// <summary>
        /// Downward raycast of 50 units, limited to terrainLayer.
        /// </summary>
        private bool TerrainRaycast(Vector3 pos, out RaycastHit hitInfo)
        {
            return Physics.Raycast(pos, Vector3.down, out hitInfo, 50, terrainLayer);
        }

        /// <summary>
        /// Counts the deferred bake down each frame and fires the default async bake once it
        /// reaches zero.
        /// </summary>
        private void Update()
        {
            if (scheduleBakeTime > 0)
            {
                scheduleBakeTime -= Time.deltaTime;
                if (scheduleBakeTime <= 0)
                {
                    BakeNavMesh();
                }
            }
        }

        /// <summary>
        /// Clears the list first, so callers can reuse one list; both directions match.
        /// </summary>
        public void GetAllPathsForNode(int nodeID, ref List<MapPath> nodePaths)
        {
            nodePaths.Clear();

            foreach (var path in paths)
            {
                if (path.toID == nodeID || path.fromID == nodeID)
                {
                    nodePaths.Add(path);
                }
            }
        }

        /// <summary>
        /// Adds each path once, then continues from the far node when that node is EmptyNode or a
        /// path-blocking object that does not block until activated. Paths leading to stopping
        /// nodes are included, but the walk does not continue past those nodes. The set prevents
        /// loops on cyclic graphs.
        /// </summary>
        public void GetConnectingEmptyNodePaths(int nodeID, List<MapPath> nodePaths, ref HashSet<MapPath> connectingPaths)
        {
            if (connectingPaths == null)
            {
                connectingPaths = new HashSet<MapPath>();
            }

            foreach (var path in nodePaths)
            {
                if (connectingPaths.Contains(path))
                {
                    continue;
                }

                connectingPaths.Add(path);

                // Uses the cached node references, not the IDs, so an unresolved reference throws
                // below.
                var connectingNode = path.fromID == nodeID ? path.to : path.from;

                if (connectingNode == null)
                {
                    throw new NullReferenceException("Found null-node in a path! Check paths in path manager; offending path is " + path);
                }
                    
                var pathBlockingObject = connectingNode.GetComponent<IPathBlockingObject>();

                if (connectingNode.Type == NodeType.EmptyNode ||
                    (pathBlockingObject != null && !pathBlockingObject.BlocksPathUntilActivated()))
                {
                    var nodePaths1 = new List<MapPath>();
                    GetAllPathsForNode(connectingNode.mapObjectID, ref nodePaths1);
                    // A count of 1 means the only path is the one just arrived by.
                    if (nodePaths1.Count <= 1)
                    {
                        continue; //Node has no other connections.
                    }
                    else
                    {
                        GetConnectingEmptyNodePaths(connectingNode.mapObjectID, nodePaths1, ref connectingPaths);
                    }
                }
            }
        }

        public int CountAllPathsForNode(int nodeID)
        {
            int count = 0;

            foreach (var path in paths)
            {
                if (path.fromID == nodeID || path.toID == nodeID)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Refuses a pair that already exists in either order. Stores both the references and the
        /// IDs, and starts the new path as a straight line.
        /// </summary>
        public bool AddPathBetween(MapNode a, MapNode b, MapPathType type)
        {
            if (GetPathBetween(a.mapObjectID, b.mapObjectID) != null)
            {
                return false;
            }
            
            var newPath = new MapPath();
            newPath.from = a;
            newPath.fromID = a.mapObjectID;
            newPath.to = b;
            newPath.toID = b.mapObjectID;
            newPath.type = type;
            newPath.SetToStraightLine();
            
            paths.Add(newPath);
            
            return true;
        }

        /// <summary>
        /// Removes only the first path that matches the pair, in either order.
        /// </summary>
        public bool RemovePathBetween(int nodeIdA, int nodeIdB)
        {
            for (int i = 0; i < paths.Count; ++i)
            {
                var path = paths[i];

                if ((path.fromID == nodeIdA && path.toID == nodeIdB) || (path.fromID == nodeIdB && path.toID == nodeIdA))
                {
                    paths.RemoveAt(i);
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Iterates backward so RemoveAt does not skip entries. Nav mesh modifier objects are
        /// destroyed only in play mode, and only when asked.
        /// </summary>
        public bool RemoveAllPathsForNode(int nodeID, bool destroyNavMeshPaths = false)
        {
            bool any = false;

            for (int i = paths.Count-1; i >= 0; --i)
            {
                var path = paths[i];

                if (path.fromID == nodeID || path.toID == nodeID)
                {
                    paths.RemoveAt(i);
                    any = true;

                    if (destroyNavMeshPaths && Application.isPlaying)
                    {
                        if (path.navMeshModifier != null)
                        {
                            Destroy(path.navMeshModifier.gameObject);
                            path.navMeshModifier = null;
                        }
                    }
                }
            }

            return any;
        }

        public MapPath GetPathBetween(int nodeIdA, int nodeIdB)
        {
            for (int i = 0; i < paths.Count; ++i)
            {
                var path = paths[i];

                if ((path.fromID == nodeIdA && path.toID == nodeIdB) || (path.fromID == nodeIdB && path.toID == nodeIdA))
                {
                    return path;
                }
            }

            return null;
        }
        
        public bool HasPathBetween(int nodeIdA, int nodeIdB)
        {
            return GetPathBetween(nodeIdA, nodeIdB) != null;
        }
        
        public bool HasPathBetween(MapNode a, MapNode b)
        {
            return GetPathBetween(a.mapObjectID, b.mapObjectID) != null;
        }

        /// <summary>
        /// A path is dropped when NodeManager cannot find either end by ID. The backward loop keeps
        /// indices valid during removal.
        /// </summary>
        public void RemovePathsWithMissingNodes()
        {
            int count = 0;
            
            for (int i = paths.Count - 1; i >= 0; --i)
            {
                var path = paths[i];

                if (Map.NodeManager.FindMapNodeByID(path.fromID) == null || Map.NodeManager.FindMapNodeByID(path.toID) == null)
                {
                    paths.RemoveAt(i);
                    count++;
                }
            }

            if (count > 0)
            {
                Debug.Log("Removed " + count + " paths with missing nodes.");
            }
        }

        /// <summary>
        /// Re-binds cached references by ID. Because of the else-if, a path whose two ends are both
        /// this node only gets its from end updated.
        /// </summary>
        internal void RefreshPathsForNode(MapNode node)
        {
            int nodeId = node.mapObjectID;
            
            foreach (var path in paths)
            {
                if (path.fromID == nodeId)
                {
                    path.from = node;
                }
                else if (path.toID == nodeId)
                {
                    path.to = node;
                }
            }
        }
    }
}
