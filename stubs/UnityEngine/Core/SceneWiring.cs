// Stand-in for what Unity's scenes and prefabs hold, written for this project. No scene or prefab
// is written here, so their objects are made from class names and their references are blank
// placeholders. This is the one mechanism for it; these paths use it:
//  - scene objects: SceneWiring.CreateSceneObject(name, classNames), which the host's
//    SceneManager.sceneBuilder calls with the classes that a scene holds;
//  - prefabs from Resources: a blank prefab or component asked from Resources.Load without a
//    file, and a prefab described by a file "<path>.prefab.txt" under the resources folder;
//  - ScriptableObjects that Resources makes (from JSON or blank): their object references are
//    blank assets.
// Every object made here is a placeholder object: it stands for content that is not written.
//  - Before a component of a game class (a class not of this stand-in) on a placeholder object
//    wakes (Awake), each of its serialized fields (public or [SerializeField], not static,
//    readonly or [NonSerialized]) that is null gets what Unity's serializer would have put there:
//    * a Component type: a child object named after the field carrying that component. For a
//      game type its class is the subclass named like the field, its owner or the scene's module
//      if there is one (BubbleGame's BaseTrialBehaviour is a BubbleGameTrialBehaviour: 6 leading
//      letters or more shared), else the type itself; an abstract game type without such a
//      subclass, and an interface, get nothing. An abstract type of the stand-in gets a concrete
//      one (Graphic -> Image, TMP_Text -> TextMeshProUGUI, ...). A child of that name already
//      holding the type (from a prefab file) is used instead;
//      A field that the scene's module fits gets that module of the object's scene instead (none
//      on a prefab, which cannot refer to a scene object): the module is not made twice;
//    * a GameObject: the child of that name (from a description file), else a blank active child
//      object named after the field;
//    * a field whose name says "prefab" or "template": an asset instead (an object in no scene,
//      not updated, only copied by Instantiate), holding the component for a Component type;
//    * ScriptableObject, AudioClip, Sprite, Texture, Material and other assets: a blank instance;
//    * arrays: one blank element as above (a default value for value types), as scenes give
//      arrays their content; empty for strings and when no element can be made;
//    * List<T>: empty; strings: ""; [Serializable] classes: a new instance, filled too.
//    Objects are made down to MaxDepth placeholder levels (a copy made by Instantiate starts
//    again at 0); below that only lists, strings, plain classes and arrays of values are filled.
//    The fields are filled when the object is made too, so a prefab read without being copied
//    has them. Components of the stand-in itself keep their defaults, but blank art (sprite,
//    texture, clip, mesh) is put where they show it: missing art is a blank placeholder.
//  - What the game asks of a placeholder object, it has: GetComponent/GetComponentInChildren of
//    a component that it lacks adds a blank one (its class chosen as above, the object's name
//    being the hint: a blank "LoginFailDialog" asked for its BaseMenu gets a LoginFailDialog);
//    transform.Find of a missing child and GetChild past the last child add blank children.
//    Objects that the game makes itself, and the stand-in's own lookups, never get this.
//
// Description file of a prefab ("<resource path>.prefab.txt") or of a scene's part (the host's
// "<scene>.scene.txt"): one entry per line, '#' starts a comment. The root is the prefab itself,
// or the scene's object; the current object is the one whose lines are indented under it.
//   ClassName                  a component on the current object (full or short class name); a
//                              class that the object already holds is that component
//   - ChildName                a child object; the lines indented deeper below it describe it
//   + Name                     (scenes) another root object of the scene, woken after the
//                              scene's object (a screen's robot after its screen)
//   member = value             a field or property of the last component named on the object (of
//                              the object itself before one: tag, layer, active): a literal, or
//                              for references a path of child names from the root ("." is the
//                              root; a path may start with another root's name) giving the object,
//                              its transform or its component of the member's type; lists and
//                              arrays take paths or literals separated by commas; a value in
//                              JSON ({...} or [...]) is a serialized value as Unity's serializer
//                              reads it (a Vector3 {"x": 1}, a list of plain classes) or, for a
//                              ScriptableObject member, a new asset holding those fields; a
//                              reference "Resources/<path>" is the prefab that <path>.prefab.txt
//                              describes (an asset, in no scene); "a.b = value" sets member b
//                              of the serializable value in member a
//   placeholder = false        (on the object) it holds only what the lines say: the game's
//                              GetComponent of a component it lacks gives null (a map node that
//                              is no portal), as on a scene object
//   event -> PATH Class.Method [argument]
//                              the editor's call on an event (onClick, onEndEdit, ...) of that
//                              component: Method of the component Class at PATH (or of the
//                              object itself when Class is GameObject: GameObject.SetActive false)
// A class not in the build is logged and left out.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>Makes scene objects and prefabs from class names and fills their references with placeholders.</summary>
    public static class SceneWiring
    {
        /// <summary>How many levels of placeholder objects are made below a scene object or a prefab copy.</summary>
        public const int MaxDepth = 3;

        const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Assembly s_StandIn = typeof(Object).Assembly;
        static readonly Type[] s_Art = { typeof(Sprite), typeof(Texture), typeof(Texture2D), typeof(AudioClip), typeof(Mesh) };
        static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();
        static readonly Dictionary<Assembly, Type[]> s_AssemblyTypes = new Dictionary<Assembly, Type[]>();

        /// <summary>
        /// Creates a root object in the scene being loaded (else the active one) holding the named
        /// classes in order, then activates it: the references are filled before each Awake. The
        /// last class found is the scene's module. A class not in the build is logged and left out.
        /// </summary>
        public static GameObject CreateSceneObject(string name, params string[] classNames)
        {
            return CreateSceneObject(name, classNames, null);
        }

        /// <summary>
        /// As above, then builds what the description file (when there is one) says under it, before
        /// the references are filled; the scene's other roots it describes wake after this one.
        /// </summary>
        public static GameObject CreateSceneObject(string name, string[] classNames, string descriptionFile)
        {
            var go = new GameObject(name, SceneManager.SceneForNewObjects);
            go.m_ActiveSelf = false;
            go.m_Placeholder = true;
            foreach (var className in classNames)
            {
                var c = AddNamed(go, className, name);
                if (c != null) go.m_WireContext = c.GetType();
            }
            Action activateOtherRoots = descriptionFile != null && File.Exists(descriptionFile) ? Describe(go, descriptionFile, "Scene " + name) : null;
            WireTree(go.m_Transform);
            go.SetActive(true);
            activateOtherRoots?.Invoke();
            return go;
        }

        /// <summary>A class by full name ("QuateVia.EkapeliInitializer") or short name, game classes first.</summary>
        public static Type FindType(string name)
        {
            lock (s_Types)
            {
                if (s_Types.TryGetValue(name, out var known)) return known;
            }
            Type found = null, standIn = null;
            foreach (var asm in Assemblies())
            {
                Type t = asm.GetType(name, false);
                if (t == null)
                {
                    foreach (var e in TypesOf(asm)) if (e.Name == name && !e.IsNested) { t = e; break; }
                }
                if (t == null) continue;
                if (asm == s_StandIn) standIn = t;
                else { found = t; break; }
            }
            found = found ?? standIn;
            if (found != null) lock (s_Types) s_Types[name] = found;
            return found;
        }

        /// <summary>The loaded assemblies that may hold components (the program's references loaded first).</summary>
        static IEnumerable<Assembly> Assemblies()
        {
            var entry = Assembly.GetEntryAssembly();
            if (entry != null)
            {
                foreach (var r in entry.GetReferencedAssemblies())
                {
                    try { Assembly.Load(r); } catch (IOException) { } catch (BadImageFormatException) { }
                }
            }
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                string n = asm.GetName().Name;
                if (asm.IsDynamic || n.StartsWith("System") || n.StartsWith("Microsoft") || n == "mscorlib" || n == "netstandard" || n.StartsWith("xunit")) continue;
                yield return asm;
            }
        }

        static Type[] TypesOf(Assembly asm)
        {
            lock (s_AssemblyTypes)
            {
                if (s_AssemblyTypes.TryGetValue(asm, out var types)) return types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = Array.FindAll(e.Types, t => t != null); }
                s_AssemblyTypes[asm] = types;
                return types;
            }
        }

        static Component AddNamed(GameObject go, string className, string where)
        {
            Type t = FindType(className);
            if (t == null || !typeof(Component).IsAssignableFrom(t) || t.IsAbstract)
            {
                Debug.LogWarning(where + ": class " + className + " is not in the build; left out");
                return null;
            }
            var c = go.AddComponent(t);
            if (c != null) FillArt(c);
            return c;
        }

        /// <summary>Reads a prefab description file into a template object (an asset in no scene).</summary>
        internal static GameObject LoadPrefabFile(string file, string assetName)
        {
            var root = NewAsset(assetName, null);
            Describe(root, file, "Prefab " + assetName)();
            WireTree(root.m_Transform);
            return root;
        }

        /// <summary>
        /// Builds what a description file says under the root (see the file's head for the lines):
        /// children, components, values, references and the editor's event calls. References and
        /// calls are set once the whole file is read, so a line may name an object described below it.
        /// Returns what wires and activates the other roots ("+ Name" lines), for after the root's own.
        /// </summary>
        static Action Describe(GameObject root, string file, string where)
        {
            var roots = new List<GameObject> { root };
            var stack = new List<(int indent, GameObject go)> { (-1, root) };
            var lastComponent = new Dictionary<GameObject, object>();
            var later = new List<Action>();
            var inactive = new HashSet<GameObject>();
            foreach (var raw in File.ReadAllLines(file))
            {
                int hash = raw.IndexOf('#');
                string line = (hash >= 0 ? raw.Substring(0, hash) : raw).TrimEnd();
                string entry = line.Trim();
                if (entry.Length == 0) continue;
                int indent = line.Length - line.TrimStart().Length;
                while (stack.Count > 1 && stack[stack.Count - 1].indent >= indent) stack.RemoveAt(stack.Count - 1);
                var owner = stack[stack.Count - 1].go;
                lastComponent.TryGetValue(owner, out var target);
                int arrow = entry.IndexOf(" -> ", StringComparison.Ordinal), equals = entry.IndexOf(" = ", StringComparison.Ordinal);
                if (entry.StartsWith("+"))
                {
                    var other = new GameObject(entry.Substring(1).Trim(), root.m_Scene, root.m_Transform is RectTransform);
                    other.m_ActiveSelf = false;
                    other.m_Placeholder = true;
                    other.m_WireDepth = 0;
                    other.m_WireContext = root.m_WireContext;
                    roots.Add(other);
                    stack.Add((indent, other));
                }
                else if (entry.StartsWith("-"))
                {
                    var child = NewChild(owner, entry.Substring(1).Trim());
                    child.m_WireDepth = 0;
                    stack.Add((indent, child));
                }
                else if (arrow > 0)
                {
                    // event -> PATH Class.Method [argument]
                    string eventName = entry.Substring(0, arrow).Trim();
                    string[] call = entry.Substring(arrow + 4).Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                    int dot = call.Length > 1 ? call[1].LastIndexOf('.') : -1;
                    var events = target ?? owner;
                    later.Add(() =>
                    {
                        var member = Member(events, eventName);
                        var unityEvent = member?.Get(events) as Events.UnityEventBase;
                        if (unityEvent == null && member != null && typeof(Events.UnityEventBase).IsAssignableFrom(member.Type) && !member.Type.IsAbstract)
                        {
                            // An event field that nothing made yet: the serializer's instance.
                            unityEvent = (Events.UnityEventBase)Activator.CreateInstance(member.Type);
                            member.Set(events, unityEvent);
                        }
                        var go = Find(roots, call[0]);
                        Type calleeType = dot > 0 ? FindType(call[1].Substring(0, dot)) ?? typeof(void) : null;
                        Object callee = go == null || calleeType == null ? null : calleeType == typeof(GameObject) ? go : (Object)go.Existing(calleeType);
                        if (unityEvent == null || callee == null) Debug.LogWarning(where + ": no event " + eventName + " or target " + string.Join(" ", call));
                        else unityEvent.persistentCalls.Add(new Events.PersistentCall { target = callee, methodName = call[1].Substring(dot + 1), argument = call.Length > 2 ? call[2] : null });
                    });
                }
                else if (equals > 0)
                {
                    // member = value: on the object's last component line (on the object itself before one)
                    string name = entry.Substring(0, equals).Trim(), value = entry.Substring(equals + 3).Trim();
                    var holder = target ?? owner;
                    // "a.b = value": the member b of the (serializable) value that member a holds
                    for (int dot; holder != null && (dot = name.IndexOf('.')) > 0; name = name.Substring(dot + 1)) holder = Member(holder, name.Substring(0, dot))?.Get(holder);
                    if (holder == null) { Debug.LogWarning(where + ": no value holds " + entry); continue; }
                    var member = Member(holder, name);
                    if (name == "active" && target == null)
                    {
                        owner.m_ActiveSelf = value == "true";
                        if (owner.m_ActiveSelf) inactive.Remove(owner);
                        else inactive.Add(owner);
                    }
                    else if (name == "placeholder" && target == null) owner.m_Placeholder = value == "true";
                    else if (member == null) Debug.LogWarning(where + ": no member " + name + " on " + holder.GetType().Name);
                    else if (value.StartsWith("{") || value.StartsWith("[")) member.Set(holder, Json(member.Type, value));
                    else if (typeof(Object).IsAssignableFrom(member.Type) || member.Type.IsArray || member.Type.IsGenericType && member.Type.GetGenericTypeDefinition() == typeof(List<>))
                        later.Add(() => member.Set(holder, Reference(roots, member.Type, value, where)));
                    else member.Set(holder, Parse(member.Type, value));
                }
                else
                {
                    Type t = FindType(entry);
                    var existing = t != null && typeof(Component).IsAssignableFrom(t) ? owner.Existing(t) : null;
                    var added = existing ?? AddNamed(owner, entry, where);
                    if (added != null) lastComponent[owner] = added;
                }
            }
            foreach (var set in later) set();
            return () =>
            {
                foreach (var other in roots)
                {
                    if (other == root) continue;
                    WireTree(other.m_Transform);
                    other.SetActive(!inactive.Contains(other));
                }
            };
        }

        /// <summary>The object at a path of child names ("Panel/Button") from the root, or from another root named first; "." is the root.</summary>
        static GameObject Find(List<GameObject> roots, string path)
        {
            if (path == ".") return roots[0];
            string[] names = path.Split('/');
            foreach (var start in roots)
            {
                var t = start.m_Transform;
                int i = 0;
                if (start != roots[0])
                {
                    if (start.name != names[0]) continue;
                    i = 1;
                }
                for (; t != null && i < names.Length; i++) t = t.m_Children.Find(c => c.name == names[i]);
                if (t != null) return t.m_GameObject;
            }
            return null;
        }

        /// <summary>What a reference line names: the object, its transform or its component of the type; for arrays and lists, each of a comma-separated list.</summary>
        static object Reference(List<GameObject> roots, Type type, string value, string where)
        {
            Type element = type.IsArray ? type.GetElementType() : type.IsGenericType ? type.GetGenericArguments()[0] : null;
            if (element != null)
            {
                var items = new List<object>();
                foreach (var path in value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    items.Add(typeof(Object).IsAssignableFrom(element) ? Reference(roots, element, path.Trim(), where) : Parse(element, path.Trim()));
                }
                var list = type.IsArray ? (IList)Array.CreateInstance(element, items.Count) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < items.Count; i++)
                {
                    if (type.IsArray) list[i] = items[i];
                    else list.Add(items[i]);
                }
                return list;
            }
            // A prefab of the resources folder (one that a ".prefab.txt" file describes), not a scene object.
            var go = value.StartsWith("Resources/") ? Resources.Load<GameObject>(value.Substring(10)) : Find(roots, value);
            object found = go == null ? null : type == typeof(GameObject) || type == typeof(Object) ? go : typeof(Transform).IsAssignableFrom(type) ? go.m_Transform : (object)go.Existing(type);
            if (found == null) Debug.LogWarning(where + ": no " + type.Name + " at " + value);
            return found;
        }

        /// <summary>
        /// A JSON value as Unity serializes it: a value or list of values, or a new ScriptableObject
        /// (its other fields blank) holding what the JSON says.
        /// </summary>
        static object Json(Type type, string value)
        {
            var json = System.Text.Json.JsonDocument.Parse(value).RootElement;
            if (!typeof(ScriptableObject).IsAssignableFrom(type)) return JsonFill.Convert(json, type);
            var so = ScriptableObject.CreateInstance(type);
            JsonFill.Fill(so, json);
            Wire(so, null, 1);
            return so;
        }

        /// <summary>A literal of the type: an enum member, a number, true/false, a colour "r,g,b,a" or a string.</summary>
        internal static object Parse(Type type, string value)
        {
            if (type.IsEnum) return Enum.Parse(type, value, true);
            if (type == typeof(Color))
            {
                var c = Array.ConvertAll(value.Split(','), v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture));
                return new Color(c[0], c[1], c[2], c.Length > 3 ? c[3] : 1f);
            }
            return Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>A field or property of the object or its bases by name (public or not), or null.</summary>
        static MemberAccess Member(object target, string name)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, Declared);
                if (f != null) return new MemberAccess { Type = f.FieldType, Get = f.GetValue, Set = f.SetValue };
                var p = t.GetProperty(name, Declared);
                if (p != null && p.GetIndexParameters().Length == 0) return new MemberAccess { Type = p.PropertyType, Get = p.GetValue, Set = (o, v) => p.SetValue(o, v) };
            }
            return null;
        }

        class MemberAccess
        {
            public Type Type;
            public Func<object, object> Get;
            public Action<object, object> Set;
        }

        /// <summary>Fills the references of every game component that the hierarchy holds now.</summary>
        internal static void WireTree(Transform t)
        {
            var found = new List<Component>();
            Collect(t, found);
            foreach (var c in found) Wire(c, c.m_GameObject, c.m_GameObject.m_WireDepth);
        }

        static void Collect(Transform t, List<Component> found)
        {
            foreach (var c in t.m_GameObject.m_Components) if (IsGameClass(c.GetType())) found.Add(c);
            foreach (var child in t.m_Children) Collect(child, found);
        }

        static bool IsGameClass(Type t) { return t.Assembly != s_StandIn; }

        /// <summary>Called before a behaviour's Awake: a game component on a placeholder object gets its references.</summary>
        internal static void BeforeAwake(Behaviour b)
        {
            var go = b.m_GameObject;
            if (go != null && go.m_Placeholder && IsGameClass(b.GetType())) Wire(b, go, go.m_WireDepth);
        }

        /// <summary>A blank prefab asset (in no scene): a placeholder object with a RectTransform, as a child.</summary>
        internal static GameObject NewAsset(string name, GameObject owner)
        {
            var go = new GameObject(name, (SceneData)null, true);
            go.m_Placeholder = true;
            if (owner != null)
            {
                go.m_WireDepth = owner.m_WireDepth + 1;
                go.m_WireContext = owner.m_WireContext;
            }
            return go;
        }

        /// <summary>A placeholder child (in the parent's scene, or an asset child) linked under the parent; a RectTransform.</summary>
        static GameObject NewChild(GameObject parent, string name)
        {
            var scene = parent.RootScene;
            var go = new GameObject(name, (SceneData)null, true);
            go.m_Placeholder = true;
            go.m_WireDepth = parent.m_WireDepth + 1;
            go.m_WireContext = parent.m_WireContext;
            go.m_Transform.m_Parent = parent.m_Transform;
            parent.m_Transform.m_Children.Add(go.m_Transform);
            if (scene != null) EngineLoop.Register(go);
            return go;
        }

        /// <summary>
        /// The component that the game asks of a placeholder object and that it lacks: added blank
        /// (a concrete class for an abstract one). Null for interfaces.
        /// </summary>
        internal static Component Supply(GameObject go, Type type)
        {
            Type concrete = typeof(Component).IsAssignableFrom(type) ? Concrete(type, go.name.Replace("(Clone)", ""), go.m_WireContext?.Name) : null;
            if (concrete == null || concrete == typeof(Component)) return null;
            var c = go.AddComponent(concrete);
            if (c == null) return null;
            FillArt(c);
            if (IsGameClass(concrete)) Wire(c, go, go.m_WireDepth);
            return c;
        }

        /// <summary>The child that the game looks for on a placeholder object: a blank placeholder child.</summary>
        internal static Transform SupplyChild(Transform parent, string name)
        {
            return NewChild(parent.m_GameObject, name).m_Transform;
        }

        /// <summary>
        /// Fills the null serialized fields of the object (a component, a ScriptableObject or a
        /// serializable value). Without an owner object, object placeholders are assets.
        /// </summary>
        internal static void Wire(object target, GameObject owner, int depth)
        {
            for (var t = target.GetType(); t != null && t.Assembly != s_StandIn && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(Declared))
                {
                    if (f.IsInitOnly || f.IsLiteral || (f.Attributes & FieldAttributes.NotSerialized) != 0 || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))) continue;
                    object value = f.GetValue(target);
                    if (value != null && !(value is Object o && !o)) continue;
                    object blank = Blank(f.FieldType, f.Name, target.GetType(), owner, depth);
                    if (blank != null) f.SetValue(target, blank);
                }
            }
        }

        /// <summary>What the serializer gives a field of this type that nothing set; null for types it does not keep.</summary>
        static object Blank(Type type, string fieldName, Type ownerType, GameObject owner, int depth)
        {
            if (type == typeof(string)) return "";
            if (type.IsArray) return type.GetArrayRank() == 1 ? BlankArray(type.GetElementType(), fieldName, ownerType, owner, depth) : null;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            if (typeof(Object).IsAssignableFrom(type)) return depth >= MaxDepth ? null : Placeholder(type, fieldName, ownerType, owner, depth);
            if (type.IsClass && !type.IsAbstract && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type)
                && !typeof(IEnumerable).IsAssignableFrom(type) && !type.Assembly.GetName().Name.StartsWith("System") && type.Assembly != typeof(object).Assembly
                && type.GetConstructor(Declared & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null)
            {
                // Unity's serializer stops nesting plain classes at a depth of about 7.
                if (depth > 6) return null;
                object value = Activator.CreateInstance(type, true);
                if (IsGameClass(type)) Wire(value, owner, depth + 1);
                return value;
            }
            return null;
        }

        /// <summary>An array holding one blank element, as scenes give arrays their content; empty when no element can be made.</summary>
        static Array BlankArray(Type element, string fieldName, Type ownerType, GameObject owner, int depth)
        {
            object item = element.IsValueType ? Activator.CreateInstance(element) : element == typeof(string) ? null : Blank(element, fieldName, ownerType, owner, depth);
            var array = Array.CreateInstance(element, item == null ? 0 : 1);
            if (item != null) array.SetValue(item, 0);
            return array;
        }

        static bool LooksLikePrefab(string fieldName)
        {
            return fieldName.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0 || fieldName.IndexOf("template", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        static Object Placeholder(Type type, string fieldName, Type ownerType, GameObject owner, int depth)
        {
            string name = fieldName.TrimStart('_');
            bool asset = owner == null || LooksLikePrefab(fieldName);
            if (type == typeof(GameObject) || type == typeof(Object))
            {
                var named = asset ? null : owner.m_Transform.m_Children.Find(c => string.Equals(c.name, name, StringComparison.OrdinalIgnoreCase));
                return named != null ? named.m_GameObject : asset ? NewAsset(name, owner) : NewChild(owner, name);
            }

            if (typeof(Component).IsAssignableFrom(type))
            {
                if (owner != null && owner.m_WireContext != null && IsGameClass(type) && type.IsAssignableFrom(owner.m_WireContext))
                {
                    // A reference to the scene's module is to the one the scene holds; a prefab
                    // (in no scene) cannot hold one, so the game sets it after copying.
                    var scene = owner.RootScene;
                    if (scene == null) return null;
                    foreach (var o in EngineLoop.FindObjects(owner.m_WireContext, true, false))
                    {
                        if (o is Component module && module.m_GameObject.RootScene == scene) return module;
                    }
                }
                Type concrete = Concrete(type, fieldName, ownerType.Name, owner?.m_WireContext?.Name);
                if (concrete == null) return null;
                if (owner != null)
                {
                    foreach (var child in owner.m_Transform.m_Children)
                    {
                        if (string.Equals(child.name, name, StringComparison.OrdinalIgnoreCase) && child.m_GameObject.Existing(concrete) is Component found) return found;
                    }
                }
                var go = asset ? NewAsset(name, owner) : NewChild(owner, name);
                var c = go.AddComponent(concrete);
                if (c == null) return null;
                FillArt(c);
                if (IsGameClass(concrete)) Wire(c, go, go.m_WireDepth);
                return c;
            }

            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                Type concrete = Concrete(type, fieldName, ownerType.Name);
                if (concrete == null) return null;
                var so = ScriptableObject.CreateInstance(concrete);
                so.name = name;
                if (IsGameClass(concrete)) Wire(so, null, depth + 1);
                return so;
            }
            return BlankAsset(type, name);
        }

        /// <summary>A blank asset of a plain asset type (texture, sprite, clip, material, ...), or null.</summary>
        static Object BlankAsset(Type type, string name)
        {
            Object blank = null;
            if (type == typeof(Material)) blank = new Material((Shader)null);
            else if (type == typeof(Texture)) blank = new Texture2D();
            else if (!type.IsAbstract && type.GetConstructor(Declared & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null)
                blank = (Object)Activator.CreateInstance(type, true);
            if (blank != null) blank.name = name;
            return blank;
        }

        /// <summary>
        /// Puts blank art into the public sprite/texture/clip/mesh fields and properties of a
        /// stand-in component that are empty, and a blank child into its empty RectTransform ones
        /// (a scroll view's content and viewport).
        /// </summary>
        static void FillArt(Component c)
        {
            for (var t = c.GetType(); t != null && t.Assembly == s_StandIn && t != typeof(Component); t = t.BaseType)
            {
                foreach (var f in t.GetFields(Declared))
                {
                    if (f.IsPublic && f.GetValue(c) == null) f.SetValue(c, BlankReference(f.FieldType, f.Name, c));
                }
                foreach (var p in t.GetProperties(Declared))
                {
                    if (p.GetIndexParameters().Length > 0 || p.GetSetMethod() == null || p.GetGetMethod() == null) continue;
                    if (p.GetValue(c) == null) p.SetValue(c, BlankReference(p.PropertyType, p.Name, c));
                }
            }
        }

        static Object BlankReference(Type type, string name, Component owner)
        {
            if (Array.IndexOf(s_Art, type) >= 0) return BlankAsset(type, name);
            if (type == typeof(RectTransform)) return (RectTransform)NewChild(owner.gameObject, name).m_Transform;
            return null;
        }

        /// <summary>
        /// The class of a placeholder of this type. A game type: its concrete subclass named like
        /// one of the hints (the field, its owner's class, the scene's module; or the object's
        /// name), else the type itself unless it is abstract. A type of the stand-in: itself, or a
        /// concrete one for an abstract type (Graphic -> Image, TMP_Text -> TextMeshProUGUI, else
        /// the first of the stand-in). Null for interfaces.
        /// </summary>
        static Type Concrete(Type type, params string[] hints)
        {
            if (type.IsInterface) return null;
            if (IsGameClass(type))
            {
                foreach (var hint in hints)
                {
                    Type named = type.IsSealed ? null : Named(type, hint);
                    if (named != null) return named;
                }
                return type.IsAbstract ? null : type;
            }
            if (!type.IsAbstract) return type;
            if (type == typeof(TMPro.TMP_Text)) return typeof(TMPro.TextMeshProUGUI);
            if (type == typeof(UI.Graphic) || type == typeof(UI.MaskableGraphic)) return typeof(UI.Image);
            foreach (var t in TypesOf(s_StandIn))
            {
                if (!t.IsAbstract && !t.IsGenericTypeDefinition && type.IsAssignableFrom(t)) return t;
            }
            return null;
        }

        /// <summary>The concrete class of the type (or a subclass) sharing the most leading letters, 6 or more, with the name (case ignored).</summary>
        static Type Named(Type type, string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            Type best = null;
            int bestLength = 5;
            foreach (var t in TypesOf(type.Assembly))
            {
                if (t.IsAbstract || t.IsGenericTypeDefinition || !type.IsAssignableFrom(t)) continue;
                int n = 0;
                while (n < t.Name.Length && n < name.Length && char.ToLowerInvariant(t.Name[n]) == char.ToLowerInvariant(name[n])) n++;
                if (n > bestLength || n == bestLength && n > 5 && best != null && t.Name.Length < best.Name.Length) { best = t; bestLength = n; }
            }
            return best;
        }
    }
}
