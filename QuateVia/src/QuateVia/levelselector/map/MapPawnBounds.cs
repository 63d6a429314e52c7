/*
 * Holds a box set in local terms; WorldBounds moves its center by the object's position but
 * ignores rotation and scale.
 */
using UnityEngine;
namespace QuateVia.levelselector.map
{
	public class MapPawnBounds : MonoBehaviour
	{
		[SerializeField]
		Bounds m_bounds;

		public Vector3 Center
		{
			get { return m_bounds.center; }
			set { m_bounds.center = value; }
		}

		public Vector3 Size
		{
			get { return m_bounds.size; }
			set { m_bounds.size = value; }
		}

		public Bounds LocalBounds
		{
			get { return m_bounds; }
		}

		public Bounds WorldBounds
		{
			get { return new Bounds(transform.position + m_bounds.center, m_bounds.size); }
		}
	}
}
