using UnityEngine;

namespace QuateVia.ingame
{
    /// <summary>
    /// The render layers that game objects are put on; each value is the layer's number in the
    /// project's layer table.
    /// </summary>
    public enum ObjectLayer
    {
        INGAME = 0,
        GUI = 5
    }

    public static class ObjectLayerExtensions
    {
        /// <summary>Puts the object and all its children on the layer.</summary>
        public static void SetObjectLayer(this GameObject gameObject, ObjectLayer layer)
        {
            gameObject.SetLayerRecursively((int)layer);
        }
    }
}
