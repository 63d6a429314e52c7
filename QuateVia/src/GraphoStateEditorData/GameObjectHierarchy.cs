using UnityEngine;

namespace GraphoStateEditorData
{
    /// <summary>
    /// Building object hierarchies.
    /// </summary>
    public static class GameObjectHierarchy
    {
        /// <summary>
        /// Makes child a child of parent, keeping the child's local position, rotation and scale.
        /// </summary>
        public static void AddChild(this GameObject parent, GameObject child)
        {
            child.transform.SetParent(parent.transform, false);
        }
    }
}
