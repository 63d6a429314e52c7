/*
 * Holds a path both as grid coordinates and as the matching world points of the BezierCurve on the
 * same object. Setting PathCoordinates converts each coordinate through the grid and replaces the
 * curve's points, so grid must be assigned and Awake must have cached the curve first.
 */
using System.Collections.Generic;

using UnityEngine;
namespace QuateVia.levelselector.map
{
    [RequireComponent(typeof(BezierCurve))]
    public class MapPath : MonoBehaviour
    {
        protected List<MapScreenGrid.Coordinate> pathCoordinates;
        protected BezierCurve curve;

        public MapScreenGrid grid;

        public IList<Vector3> PathWorldPoints
        {
            get { return curve.Points; }
        }

        public virtual IList<MapScreenGrid.Coordinate> PathCoordinates
        {
            get { return pathCoordinates; }
            set
            {
                // Copies the input so later changes to the caller's list do not alter the stored
                // path.
                pathCoordinates = new List<MapScreenGrid.Coordinate>(value);
                var worldCoords = new List<Vector3>(value.Count);
                for (var i = 0; i < value.Count; ++i)
                {
                    worldCoords.Add(grid.GetWorldPositionOnCoordinates(value[i]));
                }
                curve.Points = worldCoords;
            }
        }
        public virtual float Progress { get; set; }

        public BezierCurve Curve
        {
            get { return curve; }
        }

        protected virtual void Awake()
        {
            curve = GetComponent<BezierCurve>();
        }
    }
}
