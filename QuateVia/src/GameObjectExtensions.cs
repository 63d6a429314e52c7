using System;
using System.Collections.Generic;
using QuateVia.game;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Helpers on GameObjects: components, event listeners and clickability (through EventDispatcher),
/// layers, and the logical screen coordinates that items are laid out in (x and y from -1 at the
/// left/bottom edge of the screen to 1 at the right/top edge).
/// </summary>
public static class GameObjectExtensions
{
    /// <summary>
    /// The object's component of type T, added first if it has none.
    /// </summary>
    public static T AddOrGetComponent<T>(this GameObject gameObject) where T : Component
    {
        T component = gameObject.GetComponent<T>();
        if (component == null)
        {
            component = gameObject.AddComponent<T>();
        }
        return component;
    }

    /// <summary>
    /// Adds a listener of T events to the object's EventDispatcher (added if missing).
    /// </summary>
    public static void AddEventListener<T>(this GameObject gameObject, GameEventListener<T> listener) where T : BaseEvent
    {
        EventDispatcher.AddEventListener(gameObject, listener);
    }

    /// <summary>
    /// Adds a listener of T events to the object of the component.
    /// </summary>
    public static void AddEventListener<T>(this Component component, GameEventListener<T> listener) where T : BaseEvent
    {
        EventDispatcher.AddEventListener(component.gameObject, listener);
    }

    /// <summary>
    /// Removes one listener of T events from the object.
    /// </summary>
    public static void RemoveEventListener<T>(this GameObject gameObject, GameEventListener<T> listener) where T : BaseEvent
    {
        EventDispatcher.RemoveEventListener(gameObject, listener);
    }

    /// <summary>
    /// Removes every listener of T events from the object.
    /// </summary>
    public static void RemoveEventListeners<T>(this GameObject gameObject) where T : BaseEvent
    {
        EventDispatcher.RemoveEventListeners<T>(gameObject);
    }

    /// <summary>
    /// Tells whether the object has a listener of T events.
    /// </summary>
    public static bool ExistsEventListener<T>(this GameObject gameObject) where T : BaseEvent
    {
        return EventDispatcher.ExistsEventListener<T>(gameObject);
    }

    /// <summary>
    /// Makes the object take clicks or ignore them.
    /// </summary>
    public static void SetClickable(this GameObject gameObject, bool clickable)
    {
        gameObject.AddOrGetComponent<EventDispatcher>().SetClickable(clickable);
    }

    /// <summary>
    /// Whether the object is active and takes clicks now (not paused, not made unclickable).
    /// </summary>
    public static bool IsClickable(this GameObject gameObject)
    {
        if (!gameObject.activeInHierarchy)
        {
            return false;
        }
        EventDispatcher dispatcher = gameObject.GetComponent<EventDispatcher>();
        return dispatcher == null || (dispatcher.enabled && dispatcher.IsClickable());
    }

    /// <summary>
    /// Puts the object and all its children on the layer.
    /// </summary>
    public static void SetLayerRecursively(this GameObject gameObject, int layer)
    {
        gameObject.layer = layer;
        foreach (Transform child in gameObject.transform)
        {
            child.gameObject.SetLayerRecursively(layer);
        }
    }

    /// <summary>
    /// The same as SetLayerRecursively.
    /// </summary>
    public static void ChangeLayerRecursively(this GameObject gameObject, int layer)
    {
        gameObject.SetLayerRecursively(layer);
    }

    /// <summary>
    /// The first T on the object or anywhere below it, inactive children included.
    /// </summary>
    public static T GetComponentInChildrenRecursive<T>(this GameObject gameObject) where T : Component
    {
        return gameObject.GetComponentInChildren<T>(true);
    }

    /// <summary>
    /// Instantiates the prefab with the copy kept inactive until init has run on it, so the
    /// copy's own Awake and Start already see what init set.
    /// </summary>
    public static GameObject InstantiateCustom(this GameObject prefab, Action<GameObject> init)
    {
        bool wasActive = prefab.activeSelf;
        prefab.SetActive(false);
        GameObject instance = Object.Instantiate(prefab);
        prefab.SetActive(wasActive);

        if (init != null)
        {
            init(instance);
        }
        instance.SetActive(wasActive);
        return instance;
    }

    /// <summary>
    /// The object's width on screen in logical units (2 is the full screen width), from the
    /// bounds of its renderers; 0 when it has none.
    /// </summary>
    public static float GetLogicalWidth(this GameObject gameObject)
    {
        Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
        if (renderers.Length == 0)
        {
            return 0f;
        }
        Bounds bounds = renderers[0].bounds;
        for (int i = 1; i < renderers.Length; i++)
        {
            bounds.Encapsulate(renderers[i].bounds);
        }

        Camera cam = Camera.main;
        if (cam == null)
        {
            return bounds.size.x;
        }
        Vector3 left = cam.WorldToScreenPoint(new Vector3(bounds.min.x, bounds.center.y, bounds.center.z));
        Vector3 right = cam.WorldToScreenPoint(new Vector3(bounds.max.x, bounds.center.y, bounds.center.z));
        return Mathf.Abs(right.x - left.x) / Screen.width * 2f;
    }

    /// <summary>
    /// The world bounds of the object's renderers (its children's too, inactive ones only with
    /// includeInactive). With ignoreRotation they are measured as if the object were not
    /// rotated. An object without renderers gives empty bounds at its position.
    /// </summary>
    public static Bounds GetBounds(this GameObject gameObject, bool ignoreRotation, bool includeInactive)
    {
        Transform transform = gameObject.transform;
        Quaternion rotation = transform.rotation;
        if (ignoreRotation)
        {
            transform.rotation = Quaternion.identity;
        }

        Bounds bounds = new Bounds(transform.position, Vector3.zero);
        bool first = true;
        foreach (Renderer renderer in gameObject.GetComponentsInChildren<Renderer>(includeInactive))
        {
            if (first)
            {
                bounds = renderer.bounds;
                first = false;
            }
            else
            {
                bounds.Encapsulate(renderer.bounds);
            }
        }

        if (ignoreRotation)
        {
            transform.rotation = rotation;
        }
        return bounds;
    }

    /// <summary>
    /// Moves the object to a logical screen position, keeping its distance from the camera.
    /// </summary>
    public static void SetLogicalPosition(this GameObject gameObject, float x, float y)
    {
        Transform transform = gameObject.transform;
        Camera cam = Camera.main;
        if (cam == null)
        {
            transform.position = new Vector3(x, y, transform.position.z);
            return;
        }
        float depth = cam.WorldToScreenPoint(transform.position).z;
        Vector3 screenPoint = new Vector3((x + 1f) * 0.5f * Screen.width, (y + 1f) * 0.5f * Screen.height, depth);
        transform.position = cam.ScreenToWorldPoint(screenPoint);
    }

    /// <summary>
    /// The scene object of that name, created empty when there is none.
    /// </summary>
    public static GameObject FindOrCreateGameObject(string name)
    {
        GameObject found = GameObject.Find(name);
        return found != null ? found : new GameObject(name);
    }

    /// <summary>
    /// Whether the player can see the object: it is active, any renderer it has is enabled and,
    /// with requireOnScreen, its position is inside the main camera's view.
    /// </summary>
    public static bool IsVisibleToPlayer(GameObject gameObject, bool requireOnScreen)
    {
        if (gameObject == null || !gameObject.activeInHierarchy)
        {
            return false;
        }

        Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
        if (renderers.Length > 0)
        {
            bool anyEnabled = false;
            foreach (Renderer renderer in renderers)
            {
                anyEnabled |= renderer.enabled;
            }
            if (!anyEnabled)
            {
                return false;
            }
        }

        if (requireOnScreen && Camera.main != null)
        {
            Vector3 viewport = Camera.main.WorldToViewportPoint(gameObject.transform.position);
            return viewport.z >= 0f && viewport.x >= 0f && viewport.x <= 1f && viewport.y >= 0f && viewport.y <= 1f;
        }
        return true;
    }

    /// <summary>
    /// Fills results with every T in the loaded scenes (inactive ones too with includeInactive).
    /// </summary>
    public static void FindObjectsOfType<T>(bool includeInactive, List<T> results) where T : Object
    {
        results.Clear();
        results.AddRange(Object.FindObjectsOfType<T>(includeInactive));
    }
}
