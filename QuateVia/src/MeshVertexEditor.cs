/*
 * An empty component, limited to one per GameObject, that requires a MeshFilter.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[DisallowMultipleComponent]
public class MeshVertexEditor : MonoBehaviour
{

}
