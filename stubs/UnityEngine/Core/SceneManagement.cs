// Stand-in for Unity's UnityEngine.SceneManagement, written for this project: scenes are not
// assets here. Loading a scene makes an empty scene, destroys the old scenes' objects (Single
// mode; objects kept with DontDestroyOnLoad stay) and calls SceneManager.sceneBuilder, which the
// host or a test sets to create the scene's objects.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    /// <summary>Whether a load replaces the loaded scenes or adds to them.</summary>
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    /// <summary>The engine's record of one loaded scene.</summary>
    internal sealed class SceneData
    {
        internal int handle;
        internal string name;
        internal int buildIndex = -1;
        internal bool loaded = true;
    }

    /// <summary>A handle to a loaded scene.</summary>
    public struct Scene
    {
        internal readonly SceneData m_Data;

        internal Scene(SceneData data) { m_Data = data; }

        public int handle { get { return m_Data == null ? 0 : m_Data.handle; } }
        public string name { get { return m_Data?.name; } }
        public bool isLoaded { get { return m_Data != null && m_Data.loaded; } }

        /// <summary>True for a scene that is loaded (an unloaded or never-found scene is not valid).</summary>
        public bool IsValid() { return m_Data != null && m_Data.loaded; }

        public GameObject[] GetRootGameObjects()
        {
            var roots = new List<GameObject>();
            GetRootGameObjects(roots);
            return roots.ToArray();
        }

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            if (m_Data == null) return;
            foreach (var go in EngineLoop.LiveObjects())
            {
                if (go.transform.parent == null && go.m_Scene == m_Data) rootGameObjects.Add(go);
            }
        }

        public static bool operator ==(Scene a, Scene b) { return a.m_Data == b.m_Data; }
        public static bool operator !=(Scene a, Scene b) { return a.m_Data != b.m_Data; }
        public override bool Equals(object other) { return other is Scene s && s.m_Data == m_Data; }
        public override int GetHashCode() { return handle; }
    }

    /// <summary>Loads and unloads scenes and tells the game about it.</summary>
    public static class SceneManager
    {
        /// <summary>
        /// Called with the scene's name when a scene loads: after the old objects are gone and
        /// before sceneLoaded. Objects it creates belong to the loading scene. Set by the host/tests.
        /// </summary>
        public static Action<string> sceneBuilder;

        /// <summary>The scene names of the build, by build index. When not empty, only these load.</summary>
        public static List<string> buildScenes = new List<string>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        static readonly List<SceneData> s_Loaded = new List<SceneData>();
        static SceneData s_Active, s_Loading, s_DontDestroy;
        static int s_NextHandle;

        static SceneManager() { ResetScenes(); }

        /// <summary>The scene new objects go to: the scene being loaded, else the active one.</summary>
        internal static SceneData SceneForNewObjects { get { return s_Loading ?? s_Active; } }

        /// <summary>The scene of the objects kept with DontDestroyOnLoad.</summary>
        internal static SceneData DontDestroyScene { get { return s_DontDestroy; } }

        public static int sceneCount { get { return s_Loaded.Count; } }
        public static int sceneCountInBuildSettings { get { return buildScenes.Count; } }

        public static Scene GetActiveScene() { return new Scene(s_Active); }

        public static Scene GetSceneAt(int index) { return new Scene(s_Loaded[index]); }

        public static Scene GetSceneByName(string name)
        {
            foreach (var s in s_Loaded)
            {
                if (string.Equals(s.name, name, StringComparison.OrdinalIgnoreCase)) return new Scene(s);
            }
            return new Scene(null);
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.IsValid() || !s_Loaded.Contains(scene.m_Data)) return false;
            SetActive(scene.m_Data);
            return true;
        }

        static void SetActive(SceneData data)
        {
            var old = s_Active;
            s_Active = data;
            if (old != data) activeSceneChanged?.Invoke(new Scene(old), new Scene(data));
        }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (Resolve(ref sceneName, -1, out int index)) Load(sceneName, index, mode);
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            string sceneName = null;
            if (Resolve(ref sceneName, sceneBuildIndex, out int index)) Load(sceneName, index, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }

        /// <summary>Loads at the start of a later frame (once allowSceneActivation is true), then completes.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            return Resolve(ref sceneName, -1, out int index) ? LoadLater(sceneName, index, mode) : null;
        }

        static AsyncOperation LoadLater(string sceneName, int index, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            Action step = null;
            step = () =>
            {
                if (!op.allowSceneActivation)
                {
                    op.progress = 0.9f;
                    EngineLoop.RunNextFrame(step);
                    return;
                }
                Load(sceneName, index, mode);
                op.Complete();
            };
            EngineLoop.RunNextFrame(step);
            return op;
        }

        /// <summary>Unloads the scene on the next frame: its objects are destroyed.</summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.IsValid()) return null;
            var op = new AsyncOperation();
            EngineLoop.RunNextFrame(() =>
            {
                Unload(scene.m_Data);
                if (s_Active == scene.m_Data && s_Loaded.Count > 0) SetActive(s_Loaded[0]);
                op.Complete();
            });
            return op;
        }

        /// <summary>Finds the name and build index; false (with an error) for a scene not in the build.</summary>
        static bool Resolve(ref string sceneName, int buildIndex, out int index)
        {
            if (sceneName == null)
            {
                index = buildIndex;
                if (buildIndex >= 0 && buildIndex < buildScenes.Count)
                {
                    sceneName = buildScenes[buildIndex];
                    return true;
                }
                Debug.LogError("Scene with build index " + buildIndex + " couldn't be loaded because it is not in the build settings.");
                return false;
            }
            index = -1;
            for (int i = 0; i < buildScenes.Count; i++)
            {
                if (string.Equals(buildScenes[i], sceneName, StringComparison.OrdinalIgnoreCase)) index = i;
            }
            if (index >= 0 || buildScenes.Count == 0) return true;
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
            return false;
        }

        static void Load(string sceneName, int buildIndex, LoadSceneMode mode)
        {
            var data = new SceneData { handle = ++s_NextHandle, name = sceneName, buildIndex = buildIndex };
            if (mode == LoadSceneMode.Single)
            {
                var old = s_Active;
                s_Active = data;
                foreach (var s in s_Loaded.ToArray()) Unload(s);
                s_Active = old;
            }
            s_Loaded.Add(data);
            if (mode == LoadSceneMode.Single)
            {
                SetActive(data);
                Time.LevelLoaded();
            }
            var previous = s_Loading;
            s_Loading = data;
            try
            {
                sceneBuilder?.Invoke(sceneName);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                s_Loading = previous;
            }
            sceneLoaded?.Invoke(new Scene(data), mode);
        }

        static void Unload(SceneData data)
        {
            foreach (var go in new Scene(data).GetRootGameObjects()) EngineLoop.DestroyNow(go);
            data.loaded = false;
            s_Loaded.Remove(data);
            sceneUnloaded?.Invoke(new Scene(data));
        }

        /// <summary>Back to one empty, unnamed active scene (EngineLoop.Reset).</summary>
        internal static void ResetScenes()
        {
            s_Loaded.Clear();
            s_Active = new SceneData { handle = ++s_NextHandle, name = "" };
            s_Loaded.Add(s_Active);
            s_DontDestroy = new SceneData { handle = ++s_NextHandle, name = "DontDestroyOnLoad" };
            s_Loading = null;
        }
    }

    /// <summary>Paths of the build's scenes.</summary>
    public static class SceneUtility
    {
        internal static string PathOf(string sceneName)
        {
            return sceneName.Contains("/") ? sceneName : "Assets/Scenes/" + sceneName + ".unity";
        }

        /// <summary>"Assets/Scenes/&lt;name&gt;.unity" of the build scene, or "" past the list.</summary>
        public static string GetScenePathByBuildIndex(int buildIndex)
        {
            var scenes = SceneManager.buildScenes;
            return buildIndex >= 0 && buildIndex < scenes.Count ? PathOf(scenes[buildIndex]) : "";
        }
    }
}
