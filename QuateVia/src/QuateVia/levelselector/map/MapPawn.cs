/*
 * Serves as the base for every pawn on the level map. It reads its grid cell from the required
 * GridPositioner and keeps the player's standing cell relative to that cell. It measures its
 * bounds from a MapPawnBounds component. Subclasses provide alpha and the saved progress data,
 * while Activate and CreateJoint do nothing here.
 */
using System;

using UnityEngine;
using UnityEngine.Events;

using QuateVia.ingame.lettertracing;
namespace QuateVia.levelselector.map
{
    [System.Serializable]
    [RequireComponent(typeof(GridPositioner))]
    public abstract class MapPawn : MonoBehaviour
    {
        GridPositioner m_positioner;
        MapLevelProgress m_level;
        protected MapPawnBounds m_pawnBounds;

        /// <summary>
        /// Player spot relative to the pawn, one column before it by default. Setting
        /// PlayersPosition stores the difference, e.g. pawn at (2,5) and player set to (2,4) stores
        /// (0,-1), so the spot follows when the pawn moves.
        /// </summary>
        [SerializeField]
        MapScreenGrid.Coordinate m_playersOffset = new MapScreenGrid.Coordinate(0, -1);
        public MapScreenGrid.Coordinate PlayersPosition
        {
            get { return Positioner.GetPosition() + m_playersOffset; }
            set { m_playersOffset = value - Positioner.GetPosition(); }
        }

        public GridPositioner Positioner
        {
            get
            {
                // Fetched on first use; RequireComponent keeps a GridPositioner on this object.
                if(m_positioner == null)
                    m_positioner = GetComponent<GridPositioner>();

                return m_positioner;
            }
            set
            {
                m_positioner = value;
            }
        }

        public MapLevelProgress Level
        {
            get { return m_level; }
            set { m_level = value; }
        }

        public virtual MapPawnBounds PawnBounds
        {
            get
            {
                if(m_pawnBounds == null)
                    m_pawnBounds = GetComponent<MapPawnBounds>();

                return m_pawnBounds;
            }
        }

        public bool Weakened { get; set; }

        public virtual bool ShouldSave
        {
            get { return true; }
        }

        public abstract float Alpha { get; set; }

        #region Stuff
        public virtual Bounds GetPawnBoundsOnGrid(MapScreenGrid grid)
        {
            // Uses the Positioner property, which fetches the component when not yet cached.
            return GetPawnBoundsOnGrid(grid, Positioner.GetPosition());
        }

        public virtual Bounds GetPawnBoundsOnGrid(MapScreenGrid grid, MapScreenGrid.Coordinate coordinates)
        {
            // Bounds is a value type, so moving this copy's center to the cell's world position
            // leaves the stored bounds unchanged and lets any cell be tested, not only the current
            // one.
            var bounds = PawnBounds.LocalBounds;
            var worldPos = grid.GetWorldPositionOnCoordinates(coordinates);
            bounds.center += worldPos;
            return bounds;
        }
        #endregion

        #region Actions
        public virtual void Activate()
        {

        }

        public virtual void CreateJoint()
        {
        }
        #endregion

        #region ICustomSerializable
        public abstract MapLevelProgress.Pawn GetProgressData();
        #endregion
    }
}
