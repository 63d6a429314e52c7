/*
 * Assigns render queues to the renderer's shared materials at Start, so every object sharing those
 * materials is affected.
 */
using UnityEngine;

[AddComponentMenu("Effects/SetRenderQueue")]
[RequireComponent (typeof(Renderer))]
// Sets render queue to the queue specified on the component
public class SetRenderQueue : MonoBehaviour {
	public int[] queues;
	public int queue = 1;
	
	protected void Start () {
		var r = GetComponent<Renderer>();
		if (!r || !r.sharedMaterial || queues == null)
			return;
		
		r.sharedMaterial.renderQueue = queue;
		// Per-slot queues go up to the shorter array, and slot 0 here replaces queue.
		for (int i = 0; i < queues.Length && i < r.sharedMaterials.Length; i++) {
			r.sharedMaterials[i].renderQueue = queues[i];
		}
	}
}
