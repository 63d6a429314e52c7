using UnityEngine;

/// <summary>
/// Deactivates given object when paired object has been clicked.
/// Paired object must have mouse down (collider 2d).
/// </summary>
[RequireComponent(typeof(Collider2D))]
public class DeactivateObjectWhenClicked : MonoBehaviour
{
	public GameObject objectToDeactivate;

	private void Start()
	{
		// Added in Start and removed in OnDestroy, so clicks reach this handler only while the
		// object exists.
		gameObject.AddEventListener<QuateVia.game.MouseClickedEvent>(HandleMouseClicked);
	}

	private void OnDestroy()
	{
		gameObject.RemoveEventListener<QuateVia.game.MouseClickedEvent>(HandleMouseClicked);
	}

	private void HandleMouseClicked(QuateVia.game.MouseEvent e)
	{
		// An unassigned target is ignored.
		if (objectToDeactivate)
		{
			objectToDeactivate.SetActive(false);
		}
	}
}
