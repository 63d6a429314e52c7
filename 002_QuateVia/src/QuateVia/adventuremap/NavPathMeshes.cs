using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.adventuremap
{
	/// <summary>
	/// The walkable meshes made for the paths of a map, by the IDs of the nodes at their ends.
	/// </summary>
	[CreateAssetMenu(menuName = "Adventure Map/Nav Path Meshes")]
	public class NavPathMeshes : ScriptableObject
	{
		[Serializable]
		public class PathMesh
		{
			public int from;
			public int to;
			public Mesh mesh;
		}

		[SerializeField]
		private List<PathMesh> meshes = new List<PathMesh>();
	}
}
