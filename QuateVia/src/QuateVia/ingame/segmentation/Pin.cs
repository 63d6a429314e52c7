using System;
using Prime31.GoKitLite;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuateVia.ingame.segmentation
{
    /// <summary>
    /// A pin that marks a space of the segmentation sentence. It waits in the tray
    /// (pinContainer) until WordClickListener places it in a gap; a placed pin can be dragged
    /// to another gap or clicked back to the tray. Pins sort by their place in the sentence.
    /// </summary>
    public class Pin : MonoBehaviour, IComparable<Pin>, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        private const float MOVE_TIME = 0.25f;

        public SegmentationTask segmentationModule;

        /// <summary>The index of the sentence's character after which the pin's gap lies.</summary>
        [NonSerialized] public int pinIndex = -1;
        /// <summary>True while the pin stands in a gap of the sentence.</summary>
        [NonSerialized] public bool positioned;
        /// <summary>Its place in the tray, where it goes back to.</summary>
        [NonSerialized] public Vector3 containerPosition;

        private int moveTweenID;
        private bool dragging;

        public int CompareTo(Pin other)
        {
            return other == null ? 1 : pinIndex.CompareTo(other.pinIndex);
        }

        /// <summary>Moves the pin into its gap.</summary>
        public void AnimateIntoPlace(Vector3 position)
        {
            positioned = true;
            MoveTo(position);
        }

        /// <summary>Puts the pin back in the tray, free for another gap.</summary>
        public void BackToContainer()
        {
            positioned = false;
            pinIndex = -1;
            enabled = true;
            if (segmentationModule != null)
            {
                transform.SetParent(segmentationModule.pinContainer, true);
            }
            MoveTo(containerPosition);
        }

        private void MoveTo(Vector3 position)
        {
            StopMove();
            moveTweenID = GoKitLite.instance.positionTo(transform, MOVE_TIME, position)
                .setEaseFunction(GoKitLiteEasing.Cubic.EaseOut).getId();
        }

        private void StopMove()
        {
            if (moveTweenID != 0 && GoKitLite.HasInstance)
            {
                GoKitLite.instance.stopTween(moveTweenID, false);
            }
            moveTweenID = 0;
        }

        private void OnDestroy()
        {
            StopMove();
        }

        /// <summary>A click on a placed pin takes it out of its gap.</summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (!enabled || dragging || !positioned || segmentationModule == null || !segmentationModule.AllowAdjustPins)
            {
                return;
            }
            segmentationModule.RemoveUsedPin(this);
            BackToContainer();
            segmentationModule.UpdateWisp();
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            dragging = enabled && positioned && segmentationModule != null && segmentationModule.AllowAdjustPins;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (dragging)
            {
                StopMove();
                transform.position = PointerWorldPosition(eventData);
            }
        }

        /// <summary>A dragged pin snaps to the gap under it, or goes back to the tray off the text.</summary>
        public void OnEndDrag(PointerEventData eventData)
        {
            if (!dragging)
            {
                return;
            }
            dragging = false;
            int newIndex;
            Vector3 pinPosition;
            if (segmentationModule.HandlePinPosition(PointerWorldPosition(eventData), pinIndex, out newIndex, out pinPosition))
            {
                pinIndex = newIndex;
                AnimateIntoPlace(pinPosition);
            }
            else
            {
                segmentationModule.RemoveUsedPin(this);
                BackToContainer();
            }
            segmentationModule.UpdateWisp();
        }

        private static Vector3 PointerWorldPosition(PointerEventData eventData)
        {
            Camera cam = Game.GetGUICamera();
            Vector3 screen = eventData != null ? (Vector3)eventData.position : Input.mousePosition;
            Vector3 world = cam != null ? cam.ScreenToWorldPoint(screen) : screen;
            world.z = 0f;
            return world;
        }
    }
}
