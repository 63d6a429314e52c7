/*
 * Turns an avatar about the world up axis as the pointer drags across this UI element, and turns
 * an optional AutoRotation off while a drag lasts. When the drag ends, the auto-rotation is
 * enabled again only if autorotationEnabled is set. A plain click flips that flag.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class AvatarDragRotation : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerClickHandler
{
	public Transform avatarTransform;
	public AutoRotation autoRotator;
	public bool autorotationEnabled = true;

	private bool dragging = false;

	public void OnDrag(PointerEventData eventData)
	{
		// Half a degree per pixel of horizontal movement with the sign flipped, e.g. 20 px to the
		// right gives a -10 degree turn.
		avatarTransform.Rotate(Vector3.up, -eventData.delta.x * 0.5f);
	}

	void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
	{
		dragging = true;
		if (autoRotator != null)
		{
			autoRotator.enabled = false;
		}
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		dragging = false;
		if (autoRotator != null)
		{
			autoRotator.enabled = autorotationEnabled;
		}
	}

	// Allow disabling/enabling rotate automatically with one click
	public void OnPointerClick(PointerEventData eventData)
	{
		// A click reported while the dragging flag is still set leaves the setting unchanged.
		if (!dragging)
		{
			autorotationEnabled = !autorotationEnabled;
			if (autoRotator != null)
			{
				autoRotator.enabled = autorotationEnabled;
			}
		}
	}
}
