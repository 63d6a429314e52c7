using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui
{
    /// <summary>
    /// Finds or makes the UI parts that a screen's prefab normally holds: a part left unassigned
    /// is looked up among the screen's children by name, else made as a new child of that name.
    /// A screen calls these in Awake, so it works from a blank prefab too.
    /// </summary>
    internal static class UIElements
    {
        /// <summary>
        /// The field's component, else the one on the child of that name, else a new child with one.
        /// </summary>
        internal static T Ensure<T>(ref T field, Component owner, string name) where T : Component
        {
            if (field == null)
            {
                Transform child = owner.transform.Find(name);
                if (child != null)
                {
                    field = child.GetComponent<T>();
                }
                if (field == null)
                {
                    field = (child != null ? child.gameObject : NewChild(owner, name)).AddComponent<T>();
                }
            }
            return field;
        }

        /// <summary>
        /// As Ensure, for a text field (made as a TextMeshProUGUI).
        /// </summary>
        internal static TMP_Text EnsureText(ref TMP_Text field, Component owner, string name)
        {
            if (field == null)
            {
                TextMeshProUGUI text = null;
                field = Ensure(ref text, owner, name);
            }
            return field;
        }

        /// <summary>
        /// The field's object, else the child of that name, else a new child.
        /// </summary>
        internal static GameObject EnsureObject(ref GameObject field, Component owner, string name)
        {
            if (field == null)
            {
                Transform child = owner.transform.Find(name);
                field = child != null ? child.gameObject : NewChild(owner, name);
            }
            return field;
        }

        /// <summary>
        /// A button whose clicks call onClick. The listener is added whether the button was
        /// assigned, found or made: the prefab's stand-in wires no click events.
        /// </summary>
        internal static Button EnsureButton(ref Button field, Component owner, string name, UnityEngine.Events.UnityAction onClick)
        {
            Ensure(ref field, owner, name);
            if (onClick != null)
            {
                field.onClick.AddListener(onClick);
            }
            return field;
        }

        private static GameObject NewChild(Component owner, string name)
        {
            GameObject go = new GameObject(name);
            go.AddComponent<RectTransform>();
            go.transform.SetParent(owner.transform, false);
            return go;
        }
    }
}
