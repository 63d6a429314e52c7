/*
 * Turns clicks on the sentence into pin placements. Each click point goes to
 * SegmentationTask.HandlePinPosition, and if that yields a free slot, the leftmost pin still in
 * the container is moved there. Drags set a flag so the click that ends a drag places nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuateVia.ingame.segmentation
{
    public class WordClickListener : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IEndDragHandler, IDragHandler
    {
        public SegmentationTask segmentationModule;

        private bool dragging;
        private Camera guiCam;

        void Start()
        {
            guiCam = Game.GetGUICamera();
        }


        public void OnPointerClick(PointerEventData eventData)
        {
            if (dragging || !segmentationModule.AllowAdjustPins)
                return;

            if (guiCam == null || eventData == null)
                return;
            // With no pins left in the container there is nothing to place.
            if (segmentationModule.pinContainer.childCount <= 0)
                return;

            var worldPos = guiCam.ScreenToWorldPoint(eventData.position);
            worldPos.z = 0f;

            // Passing -1 as the current index makes any slot that already holds a pin refused.
            if (segmentationModule.HandlePinPosition(worldPos, -1, out int textIndex, out var pinPos))
            {
                // pick the left most pin to snap pos
                int snapIndex = 0;
                // Container pins at x 1, -2 and 0 give snapIndex 1.
                float pinX = float.MaxValue;
                for (int i = 0; i < segmentationModule.pinContainer.childCount; i++)
                {
                    float pinContainerX = segmentationModule.pinContainer.GetChild(i).position.x;
                    if (pinContainerX < pinX)
                    {
                        pinX = pinContainerX;
                        snapIndex = i;
                    }
                }

                var pinInstance = segmentationModule.pinContainer.GetChild(snapIndex).GetComponent<Pin>();
                pinInstance.positioned = true;
                // Reparented with its world position kept, so the pin starts from its spot in the
                // container.
                pinInstance.transform.SetParent(segmentationModule.usedPinsContainer, true);
                pinInstance.pinIndex = textIndex;
                pinInstance.AnimateIntoPlace(pinPos);
                segmentationModule.AddUsedPin(pinInstance);
                segmentationModule.UpdateWisp();
            }
        }


        public void OnBeginDrag(PointerEventData eventData)
        {
            dragging = true;
        }


        public void OnEndDrag(PointerEventData eventData)
        {
            dragging = false;
        }


        /// <summary>
        /// Left empty but needed: the EventSystem only sends begin and end drag events to an object
        /// that handles drag events, so without this the dragging flag would never be set.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
        }
    }
}
