// Stand-in for Unity's rendering (cameras, renderers, materials, meshes, lights), written for this project: it keeps its state and draws/plays/simulates nothing.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{

    /// <summary>A camera: keeps its settings and maps points between world, viewport and screen from its Transform and the Screen size.</summary>
    public class Camera : Behaviour
    {
        float _aspect = -1f;

        public bool orthographic;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public float depth;
        public int cullingMask = -1;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture;

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (var c in allCameras) if (c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        /// <summary>The camera being rendered (set while Render runs).</summary>
        public static Camera current { get; private set; }

        /// <summary>Enabled cameras on active objects, by depth.</summary>
        public static Camera[] allCameras
        {
            get
            {
                var list = new List<Camera>();
                foreach (var c in FindObjectsOfType<Camera>()) if (c != null && c.enabled && c.gameObject.activeInHierarchy) list.Add(c);
                list.Sort((a, b) => a.depth.CompareTo(b.depth));
                return list.ToArray();
            }
        }

        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

        /// <summary>Width over height: the pixel size's unless set.</summary>
        public float aspect
        {
            get { return _aspect > 0f ? _aspect : (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); }
            set { _aspect = value; }
        }

        /// <summary>Half the view height at the given distance along the view direction.</summary>
        float HalfHeight(float z) { return orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0) * z; }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = HalfHeight(local.z);
            if (h == 0f) return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(local.x / (2f * h * aspect) + 0.5f, local.y / (2f * h) + 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float h = HalfHeight(position.z);
            var local = new Vector3((position.x - 0.5f) * 2f * h * aspect, (position.y - 0.5f) * 2f * h, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            if (orthographic) return new Ray(near, transform.rotation * Vector3.forward);
            return new Ray(near, ViewportToWorldPoint(new Vector3(position.x, position.y, farClipPlane)) - near);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(new Vector3(position.x / pixelWidth, position.y / pixelHeight, 0f));
        }

        /// <summary>Renders nothing; Camera.current is this camera while it runs.</summary>
        public void Render()
        {
            current = this;
            current = null;
        }
    }

    /// <summary>Base of the renderers: enabled, materials, sorting and world bounds.</summary>
    public class Renderer : Component
    {
        protected Material[] _materials = new Material[0];
        bool _instanced;

        public bool enabled = true;
        public int sortingOrder;
        public string sortingLayerName = "Default";
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;

        /// <summary>Shown when enabled on an active object (nothing is culled here).</summary>
        public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }

        public Material sharedMaterial
        {
            get { return _materials.Length > 0 ? _materials[0] : null; }
            set
            {
                var m = _materials.Length == 0 ? new Material[1] : (Material[])_materials.Clone();
                m[0] = value;
                _materials = m;
                _instanced = false;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])_materials.Clone(); }
            set { _materials = value != null ? (Material[])value.Clone() : new Material[0]; _instanced = false; }
        }

        /// <summary>The renderer's own copies of its materials, made on first use as in Unity.</summary>
        public Material[] materials
        {
            get
            {
                if (!_instanced)
                {
                    var m = new Material[_materials.Length];
                    for (int i = 0; i < m.Length; i++) m[i] = _materials[i] != null ? new Material(_materials[i]) : new Material((Shader)null);
                    _materials = m;
                    _instanced = true;
                }
                return (Material[])_materials.Clone();
            }
            set { sharedMaterials = value; _instanced = true; }
        }

        public Material material
        {
            get { if (_materials.Length == 0) { _materials = new Material[1]; _instanced = false; } return materials[0]; }
            set { sharedMaterial = value; _instanced = true; }
        }

        /// <summary>The local box of what is drawn (a point at the pivot unless a subclass knows better).</summary>
        protected virtual Bounds LocalBounds { get { return new Bounds(Vector3.zero, Vector3.zero); } }

        /// <summary>The world-space box holding the local bounds' eight corners.</summary>
        public Bounds bounds { get { return TransformBounds(transform, LocalBounds); } }

        internal static Bounds TransformBounds(Transform t, Bounds local)
        {
            Vector3 min = local.min, max = local.max;
            var result = new Bounds(t.TransformPoint(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
                result.Encapsulate(t.TransformPoint(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z)));
            return result;
        }
    }

    public class MeshRenderer : Renderer
    {
        protected override Bounds LocalBounds
        {
            get
            {
                var f = Existing<MeshFilter>();
                return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : base.LocalBounds;
            }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        readonly Dictionary<int, float> _blendShapes = new Dictionary<int, float>();
        public Mesh sharedMesh;
        public Transform[] bones = new Transform[0];
        public Transform rootBone;

        public void SetBlendShapeWeight(int index, float value) { _blendShapes[index] = value; }

        protected override Bounds LocalBounds { get { return sharedMesh != null ? sharedMesh.bounds : base.LocalBounds; } }
    }

    public class SpriteRenderer : Renderer
    {
        Vector2? _size;
        public Sprite sprite;
        public Color color = Color.white;

        /// <summary>The drawn size: the sprite's unless set.</summary>
        public Vector2 size
        {
            get { return _size ?? (sprite != null ? (Vector2)sprite.bounds.size : Vector2.zero); }
            set { _size = value; }
        }

        protected override Bounds LocalBounds { get { return sprite != null ? sprite.bounds : base.LocalBounds; } }
    }

    /// <summary>A line through points; it keeps them and its widths and colours.</summary>
    public class LineRenderer : Renderer
    {
        Vector3[] _positions = new Vector3[0];
        public bool useWorldSpace = true;
        public bool loop;
        public Color startColor = Color.white, endColor = Color.white;

        public int positionCount
        {
            get { return _positions.Length; }
            set { Array.Resize(ref _positions, Math.Max(0, value)); }
        }

        public void SetPosition(int index, Vector3 position) { _positions[index] = position; }
        public Vector3 GetPosition(int index) { return _positions[index]; }

        public void SetPositions(Vector3[] positions)
        {
            Array.Copy(positions, _positions, Math.Min(positions.Length, _positions.Length));
        }

        /// <summary>Drops the points that lie within tolerance of the line between their neighbours (Ramer-Douglas-Peucker).</summary>
        public void Simplify(float tolerance)
        {
            if (_positions.Length < 3) return;
            var keep = new bool[_positions.Length];
            keep[0] = keep[_positions.Length - 1] = true;
            MarkKept(0, _positions.Length - 1, tolerance, keep);
            var kept = new System.Collections.Generic.List<Vector3>();
            for (int i = 0; i < _positions.Length; i++) if (keep[i]) kept.Add(_positions[i]);
            _positions = kept.ToArray();
        }

        void MarkKept(int first, int last, float tolerance, bool[] keep)
        {
            float max = 0f; int index = -1;
            Vector3 a = _positions[first], ab = _positions[last] - a;
            for (int i = first + 1; i < last; i++)
            {
                Vector3 ap = _positions[i] - a;
                float d = ab.sqrMagnitude > 0f ? Vector3.Cross(ab, ap).magnitude / ab.magnitude : ap.magnitude;
                if (d > max) { max = d; index = i; }
            }
            if (index < 0 || max <= tolerance) return;
            keep[index] = true;
            MarkKept(first, index, tolerance, keep);
            MarkKept(index, last, tolerance, keep);
        }
    }

    /// <summary>A shader by name; property names map to ids.</summary>
    public class Shader : Object
    {
        static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        internal static readonly Dictionary<int, string> _names = new Dictionary<int, string>();
        static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();

        public int renderQueue = 2000;

        /// <summary>The shader of that name (one instance per name).</summary>
        public static Shader Find(string name)
        {
            Shader s;
            // An unknown name makes and keeps a new shader here, so this never gives null, unlike
            // Unity, where Shader.Find returns null when no shader of that name is found.
            if (!_shaders.TryGetValue(name, out s)) _shaders[name] = s = new Shader { name = name };
            return s;
        }

        public static int PropertyToID(string name)
        {
            int id;
            if (!_ids.TryGetValue(name, out id))
            {
                _ids[name] = id = _ids.Count + 1;
                _names[id] = name;
            }
            return id;
        }
    }

    /// <summary>A material: its shader and its properties kept in dictionaries by property id.</summary>
    public class Material : Object
    {
        readonly Dictionary<int, Color> _colors = new Dictionary<int, Color>();
        readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
        int _renderQueue = -1;

        public Shader shader;

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : "Material"; }

        /// <summary>A copy of another material with all its properties.</summary>
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            _renderQueue = source._renderQueue;
            foreach (var kv in source._colors) _colors[kv.Key] = kv.Value;
            foreach (var kv in source._floats) _floats[kv.Key] = kv.Value;
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        /// <summary>The queue set on the material, else its shader's.</summary>
        public int renderQueue
        {
            get { return _renderQueue >= 0 ? _renderQueue : (shader != null ? shader.renderQueue : 2000); }
            set { _renderQueue = value; }
        }

        public void SetColor(string name, Color value) { _colors[Shader.PropertyToID(name)] = value; }
        public void SetColor(int nameID, Color value) { _colors[nameID] = value; }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { Color c; return _colors.TryGetValue(nameID, out c) ? c : Color.white; }

        /// <summary>Activates a pass for immediate drawing; nothing is drawn, so it always succeeds.</summary>
        public bool SetPass(int pass) { return pass >= 0; }
    }

    /// <summary>Mesh data: vertices, triangles, uvs, colours, normals and bounds.</summary>
    public class Mesh : Object
    {
        /// <summary>
        /// The mesh arrays are plain fields that hand out the mesh's own arrays, so writing an
        /// element changes the mesh at once. In Unity, reading vertices, uv, colors or normals
        /// gives a copy, which has to be assigned back.
        /// </summary>
        public Vector3[] vertices = new Vector3[0];
        /// <summary>
        /// Triangles are stored with no check here. Unity checks the indices against the vertex
        /// count when they are set and refuses indices past the last vertex.
        /// </summary>
        public int[] triangles = new int[0];
        public Vector2[] uv = new Vector2[0];
        public Color[] colors = new Color[0];
        public Vector3[] normals = new Vector3[0];
        public Bounds bounds;
        public int blendShapeCount;

        public Mesh() { name = ""; }

        /// <summary>A copy of another mesh (what MeshFilter.mesh hands out).</summary>
        internal Mesh(Mesh source)
        {
            name = source.name + " Instance";
            vertices = (Vector3[])source.vertices.Clone();
            triangles = (int[])source.triangles.Clone();
            uv = (Vector2[])source.uv.Clone();
            colors = (Color[])source.colors.Clone();
            normals = (Vector3[])source.normals.Clone();
            bounds = source.bounds;
            blendShapeCount = source.blendShapeCount;
        }

        public void Clear()
        {
            vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; colors = new Color[0]; normals = new Vector3[0];
            bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            bounds = b;
        }
    }

    public class MeshFilter : Component
    {
        Mesh _mesh;
        bool _own;

        public Mesh sharedMesh { get { return _mesh; } set { _mesh = value; _own = false; } }

        /// <summary>The filter's own copy of its mesh, made on first use as in Unity.</summary>
        public Mesh mesh
        {
            get
            {
                if (!_own) { _mesh = _mesh != null ? new Mesh(_mesh) : new Mesh(); _own = true; }
                return _mesh;
            }
            set { _mesh = value; _own = true; }
        }
    }

    public enum LightType { Spot, Directional, Point, Area }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public float intensity = 1f;
        public Color color = Color.white;
    }

    /// <summary>Immediate-mode drawing: the calls are accepted and nothing is kept.</summary>
    public static class GL
    {
        public const int QUADS = 7;
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
        public static void TexCoord2(float x, float y) { }
        public static void Vertex3(float x, float y, float z) { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }

    /// <summary>Sorts a group of renderers together; keeps its layer and order.</summary>
    public class SortingGroup : Behaviour
    {
        public int sortingOrder;
    }
}
