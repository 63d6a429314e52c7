using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Helpers the mini-games call on their item objects: small values kept on an object (a
/// block's home position and whether it lies in a slot) and the pointer's position in the world.
/// </summary>
public static class ItemObjectExtensions
{
    private static readonly ConditionalWeakTable<GameObject, Dictionary<string, object>> internalData =
        new ConditionalWeakTable<GameObject, Dictionary<string, object>>();

    /// <summary>The value kept on the object under the key, or null when there is none.</summary>
    public static object GetInternalData(this GameObject gameObject, string key)
    {
        Dictionary<string, object> data;
        object value;
        if (internalData.TryGetValue(gameObject, out data) && data.TryGetValue(key, out value))
        {
            return value;
        }
        return null;
    }

    /// <summary>Keeps a value on the object under the key; null removes it.</summary>
    public static void SetInternalData(this GameObject gameObject, string key, object value)
    {
        Dictionary<string, object> data = internalData.GetOrCreateValue(gameObject);
        if (value == null)
        {
            data.Remove(key);
        }
        else
        {
            data[key] = value;
        }
    }

    /// <summary>
    /// The world point under the pointer on the plane z = 0 as the camera sees it; without a
    /// camera the pointer's screen position itself.
    /// </summary>
    public static Vector3 MouseToWorldPoint(this Camera camera)
    {
        Vector3 mouse = Input.mousePosition;
        if (camera == null)
        {
            return new Vector3(mouse.x, mouse.y, 0f);
        }
        mouse.z = -camera.transform.position.z;
        Vector3 world = camera.ScreenToWorldPoint(mouse);
        world.z = 0f;
        return world;
    }
}
