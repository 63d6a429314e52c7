/*
 * Switches an item's MeshRenderer material between base and highlight as the mouse enters and
 * leaves, using listeners registered in Start.
 */
using UnityEngine;
using QuateVia.ingame;

public class MeshItemHighlighter : ItemHighlighter {

	public Material baseMaterial;
	public Material highlightMaterial;

	/// <summary>
	/// Mirrors the component's enabled state, so hover events are ignored while it is disabled.
	/// </summary>
	private bool m_enabled;

	// Use this for initialization
	void Start () {
		EventDispatcher.RegisterClickableItemComponent (gameObject, this);
		gameObject.AddEventListener<QuateVia.game.MouseEnterEvent> (HandleMouseEnter);
		gameObject.AddEventListener<QuateVia.game.MouseExitEvent> (HandleMouseExit);
	}

	private void OnEnable() {
		m_enabled = true;
	}

	private void OnDisable() {
		m_enabled = false;
	}

	private void HandleMouseEnter (QuateVia.game.MouseEvent e) {
		GameObject obj = e.sender;
		if (m_enabled) {
			// The materials are read from the sender's own highlighter.
			obj.GetComponent<MeshRenderer> ().material = obj.GetComponent<MeshItemHighlighter> ().highlightMaterial;
		}
	}

	private void HandleMouseExit (QuateVia.game.MouseEvent e) {
		GameObject obj = e.sender;
		if (m_enabled) {
			obj.GetComponent<MeshRenderer> ().material = obj.GetComponent<MeshItemHighlighter> ().baseMaterial;
		}
	}
}
