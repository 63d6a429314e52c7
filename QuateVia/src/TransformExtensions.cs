/*
 * Extension methods for searching a transform hierarchy. The Find methods check the given
 * transform first and then its children depth-first in child order, returning the first match or
 * null. GetComponentUpwards walks the other way, through the parents.
 */
using UnityEngine;

public static class TransformExtensions {

    public static Transform FindApproximateInChildren(this Transform root, string name) {
        // Uses a case-insensitive substring match, so "ok" matches "OkButton".
        if (root.name.ToLowerInvariant().Contains(name.ToLowerInvariant())) return root;
        for (int i = 0; i < root.childCount; i++) {
            Transform result = FindApproximateInChildren(root.GetChild(i), name);
            if (result != null) return result;
        }
        return null;

    }
    public static Transform FindTransformInChildren(this Transform parent, string name) {
		if (parent.name.Equals(name)) return parent;

		int childCount = parent.childCount;

		for (int i = 0; i < childCount; i++) {
			Transform child = parent.GetChild(i);
			Transform result = FindTransformInChildren(child, name);

			if (result != null) return result;
		}

		return null;
	}

	public static Transform FindTransformInChildrenIgnoreCase(this Transform parent, string name) {
		if (parent.name.EqualsIgnoreCase(name)) return parent;

		int childCount = parent.childCount;

		for (int i = 0; i < childCount; i++) {
			Transform child = parent.GetChild(i);
			Transform result = FindTransformInChildrenIgnoreCase(child, name);

			if (result != null) return result;
		}

		return null;
	}

	public static Transform FindOnlyActive(this Transform parent, string name) {
		if (parent.name.Equals(name)) return parent;

		int childCount = parent.childCount;

		// Only direct children are checked for being active; below an active child the search goes
		// through FindTransformInChildren, which does not check activity.
		for (int i = 0; i < childCount; i++) {
			Transform child = parent.GetChild(i);
			if (!child.gameObject.activeInHierarchy) continue; //skip inactive children
			Transform result = FindTransformInChildren(child, name);

			if (result != null) return result;
		}

		return null;
	}

    public static T GetComponentUpwards<T>(this Transform transform) where T:Component {
        // Null input returns null, and the transform's own component is preferred over any
        // parent's.
        if(transform == null) return null;
        T component = transform.GetComponent<T>();
        if(component != null) return component;

        if(transform.parent == null) return null;
        return transform.parent.GetComponentUpwards<T>();
    }
}
