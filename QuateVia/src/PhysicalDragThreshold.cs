/*
 * Converts a drag threshold given in centimetres into the pixel threshold of an EventSystem,
 * treating ScreenDPI.DPI as dots per inch. The conversion is applied at Start and again whenever
 * DragThresholdCM is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Candlelight;

/// <summary>
/// Sets the EventSystem drag threshold to a physical size (cm) instead of pixels
/// </summary>
public class PhysicalDragThreshold : MonoBehaviour
{
    private const float inchToCm = 2.54f;

    [SerializeField]
    EventSystem eventSystem;

    [SerializeField, PropertyBackingField("DragThresholdCM", typeof(RangeAttribute), 0f, 2f)]
    float _dragThresholdCM = 0.5f;
    public float DragThresholdCM { get { return _dragThresholdCM; } set { _dragThresholdCM = value; SetDragThreshold(); } }

    void SetDragThreshold()
    {
        if(eventSystem != null) {
            // For example, 0.5 cm at 160 DPI gives 0.5 * 160 / 2.54 = 31.5, which the cast
            // truncates to 31 pixels.
            eventSystem.pixelDragThreshold = (int)(_dragThresholdCM * ScreenDPI.DPI / inchToCm);
        }
    }

    void Start()
    {
        if(eventSystem == null) eventSystem = GetComponent<EventSystem>();
         
        SetDragThreshold();
    }
}
