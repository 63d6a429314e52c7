/*
 * A clickable answer slot that keeps a reference to the WordFormingItem placed in it, stays
 * enabled, and so clickable, only while it holds one, and asks the writing game module to free it
 * when clicked.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using QuateVia.game;
using QuateVia.ingame;

[RequireComponent(typeof(Renderer))]
public class Slot : MonoBehaviour
{
  Collider2D _collider;

  WordFormingItem attachedBlock;
  public WordFormingItem AttachedBlock {
    get { return attachedBlock; }
    set {
      attachedBlock = value;
      // Enabling follows occupancy, so OnEnable and OnDisable switch the collider to match.
      this.enabled = attachedBlock != null;
    }
  }

  public bool ShowBackground {
    get { return GetComponent<Renderer>().enabled; }
    set { GetComponent<Renderer>().enabled = value; }
  }

  private void OnEnable() {
    if (_collider != null) {
      _collider.enabled = true;
    }
  }

  private void OnDisable() {
    if (_collider != null) {
      _collider.enabled = false;
    }
  }

  // Start is called before the first frame update
  private BaseWritingGame gameModule;
  void Start()
  {
    gameModule = GameModule.FindModule<BaseWritingGame>();
    gameObject.AddEventListener<MouseClickedEvent>(SlotClicked);

    // passive state
    _collider = GetComponent<Collider2D>();
    // OnEnable runs before Start, while _collider is still null, so the collider is synced to the
    // enabled state here.
    _collider.enabled = this.enabled;
  }

  private void SlotClicked(MouseEvent e) {
    if (gameModule.AllowInteraction)
      gameModule.FreeSlot(AttachedBlock);
  }
}
