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

		/// <summary>
		/// The mesh of the path between the nodes (either way round), or null.
		/// </summary>
		public Mesh GetMesh(int nodeA, int nodeB)
		{
			foreach (var m in meshes)
			{
				if ((m.from == nodeA && m.to == nodeB) || (m.from == nodeB && m.to == nodeA))
				{
					return m.mesh;
				}
			}
			return null;
		}

		public void SetMesh(int nodeA, int nodeB, Mesh mesh)
		{
			meshes.RemoveAll(m => (m.from == nodeA && m.to == nodeB) || (m.from == nodeB && m.to == nodeA));
			meshes.Add(new PathMesh { from = nodeA, to = nodeB, mesh = mesh });
		}
	}
}
