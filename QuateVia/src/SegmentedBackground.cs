using System.Collections.Generic;
using QuateVia;
using UnityEngine;

public class SegmentedBackground : MonoBehaviour
{
    private List<Bounds> segmentBounds;
    /// <summary>
    /// Segments are laid out end to end along one axis starting at 0; each stored bound's center is
    /// its offset within one full cycle of length segmentSizeSum.
    /// </summary>
    private float segmentSizeSum; //Total size of the segments combined, i.e. 5 segments of size 4 and 5 segments of size 5.5 --> 5 * 4 + 5 * 5.5 = 47.5

    [SerializeField] private List<Transform> m_backgroundSegments;
    public Camera backgroundCamera;
    [SerializeField] private bool isVertical;

    private Vector3 oldCameraPosition = Vector3.zero;

    private void Start()
    {
        segmentSizeSum = 0f;
        segmentBounds = new List<Bounds>(m_backgroundSegments.Count);
        for (int i = 0; i < m_backgroundSegments.Count; i++)
        {
            Bounds segmentBound = m_backgroundSegments[i].gameObject.GetBounds(true, false); //Ignore rotation, seeing as it has been removed from the calculation anyway
            if (isVertical)
            {
                // Center is half the size plus the running total, e.g. sizes 4 then 5.5 give
                // centers 2 and 6.75.
                segmentBounds.Add(new Bounds(new Vector3(0, segmentBound.extents.y + segmentSizeSum, 0), segmentBound.size));
                segmentSizeSum += segmentBound.size.y;
            }
            else
            {
                segmentBounds.Add(new Bounds(new Vector3(segmentBound.extents.x + segmentSizeSum, 0, 0), segmentBound.size));
                segmentSizeSum += segmentBound.size.x;
            }
        }
    }

    private void LateUpdate()
    {
        Vector3 cameraPosition = backgroundCamera.transform.position;
        // Repositioning only when the camera moved more than 0.01 units (squared distance 0.0001).
        if ((cameraPosition - oldCameraPosition).sqrMagnitude > 0.0001f)
        {
            oldCameraPosition = cameraPosition;
            UpdateSegmentPositions(cameraPosition);
        }
    }

    public Transform GetLastSegment(out Bounds bounds)
    {
        float greatestPosition = float.MinValue;
        Transform result = null;
        bounds = new Bounds();

        for (int i = 0; i < m_backgroundSegments.Count; i++)
        {
            Transform segment = m_backgroundSegments[i];
            // Last means furthest along the scroll axis in world space; returns null with default
            // bounds when there are no segments.
            float axisPosition = isVertical ? segment.transform.position.y : segment.transform.position.x;
            if (axisPosition > greatestPosition)
            {
                result = segment.transform;
                bounds = segmentBounds[i];
                greatestPosition = axisPosition;
            }
        }

        return result;
    }

    private void UpdateSegmentPositions(Vector3 position)
    {
        int segmentsSpan;
        if (isVertical)
        {
            // Integer count of whole cycles below the camera; e.g. cycle 47.5, camera at 100 gives
            // floor((100-23.75)/47.5) = 1.
            segmentsSpan = Mathf.FloorToInt((position.y - segmentSizeSum * 0.5f) / segmentSizeSum); //The amount of times required to decrease the initial position of the leftmost segment to the left to fully encompass the camera position
            for (int i = 0; i < m_backgroundSegments.Count; i++)
            {
                Vector3 segmentPosition = m_backgroundSegments[i].position;
                float lowPos = segmentBounds[i].center.y + (segmentsSpan * segmentSizeSum);
                float highPos = segmentBounds[i].center.y + ((segmentsSpan + 1) * segmentSizeSum);
                float toShift;
                // Each segment takes whichever of its two candidate positions, one cycle apart, is
                // closer to the camera, so the strip stays wrapped around the camera.
                if ((highPos - position.y) > (position.y - lowPos))
                {
                    //Shortest path to low pos
                    toShift = lowPos;
                }
                else
                {
                    //Shortest path to high pos
                    toShift = highPos;
                }
                m_backgroundSegments[i].position = new Vector3(segmentPosition.x, toShift, segmentPosition.z);
            }
        }
        else
        {
            segmentsSpan = Mathf.FloorToInt((position.x - segmentSizeSum * 0.5f) / segmentSizeSum); //The amount of times required to decrease the initial position of the leftmost segment to the left to fully encompass the camera position
            for (int i = 0; i < m_backgroundSegments.Count; i++)
            {
                Vector3 segmentPosition = m_backgroundSegments[i].position;
                float lowPos = segmentBounds[i].center.x + (segmentsSpan * segmentSizeSum);
                float highPos = segmentBounds[i].center.x + ((segmentsSpan + 1) * segmentSizeSum);
                float toShift;
                if ((highPos - position.x) > (position.x - lowPos))
                {
                    //Shortest path to low pos
                    toShift = lowPos;
                }
                else
                {
                    //Shortest path to high pos
                    toShift = highPos;
                }
                m_backgroundSegments[i].position = new Vector3(toShift, segmentPosition.y, segmentPosition.z);
            }
        }
    }
}
