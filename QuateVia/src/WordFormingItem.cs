using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using QuateVia.ingame;
using QuateVia.game;

[RequireComponent(typeof(UnityEngine.Rendering.SortingGroup))]
public class WordFormingItem : SpriteTrialObject
{
  BaseWritingGame baseWritingGame;
  private Vector3 startDragPoint;
  [Header("WordFormingItem")]
  public Rigidbody2D rb2D;
  public SpringJoint2D joint2D;
  public BoxCollider2D coll2D;
  float defaultJointFreq;
  bool isDragging;
  Vector2 prevPosition;
  UnityEngine.Rendering.SortingGroup sortingGroup;
  /// <summary>
  /// Dragged blocks draw above resting ones (default order) and above pushed-back ones (-10).
  /// </summary>
  const int TOPMOST_SORTING_ORDER = 10;
  const int BACKGROUND_SORTING_ORDER = -10;

  private int _defaultSortingOrder;
  public int DefaultSortingOrder
  {
    get
    {
      return _defaultSortingOrder;
    }
    set
    {
      _defaultSortingOrder = value;
      sortingGroup.sortingOrder = value;
    }
  }

  Camera mainCam;
  /// <summary>
  /// A move under 0.04 world units, compared as squares, counts as a click rather than a drag.
  /// </summary>
  protected float dragLimit = 0.04f;
  WaitForSeconds revertWait = new WaitForSeconds(0.5f);

  protected override void Awake()
  {
    base.Awake();
    this.AddEventListener<MouseDownEvent>(HandleMouseDown);
    this.AddEventListener<MouseUpEvent>(HandleMouseUp);

    // Slots use data object to tell if this game object is in a slot
    IgnoreDisabledGreyout = true;

    sortingGroup = GetComponent<UnityEngine.Rendering.SortingGroup>();
    defaultJointFreq = joint2D.frequency;
    mainCam = Camera.main;
  }

  public void SendToFront()
  {
    sortingGroup.sortingOrder = TOPMOST_SORTING_ORDER;
  }

  public void RestoreSortingOrder()
  {
    sortingGroup.sortingOrder = DefaultSortingOrder;
  }

  public void SendToBack()
  {
    sortingGroup.sortingOrder = BACKGROUND_SORTING_ORDER;
  }

  void HandleMouseDown(MouseEvent e)
  {
    // Game might have already ended
    if (!baseWritingGame.AllowInteraction)
      return;

    var trans = gameObject.transform;

    startDragPoint = trans.position;
    rb2D.gravityScale = 0.0f;
    rb2D.drag = 10f;

    joint2D.connectedAnchor = startDragPoint;
    joint2D.enabled = true;
    // A frequency of 0 makes the spring fully stiff, so the block follows the pointer closely
    // while dragged.
    joint2D.frequency = 0;
    isDragging = true;
    prevPosition = rb2D.position;

    baseWritingGame.IgnoreBlockCollisions(this, true, true);

    // Send item to the foreground
    SendToFront();
    var mouseFromTransform = (Vector2)trans.InverseTransformPoint(mainCam.MouseToWorldPoint());

    // Anchoring at the grab point, in local space, stops the block from jumping so its centre sits
    // under the pointer.
    joint2D.anchor = mouseFromTransform;
  }

  void FixedUpdate()
  {
    // Do not check any actions if game has ended
    if (!baseWritingGame.AllowInteraction)
      return;

    if (isDragging)
    {
      var connected = (Vector2)mainCam.MouseToWorldPoint();
      joint2D.connectedAnchor = connected;
      prevPosition = rb2D.position;

      // The player has dispatched the item away from slot - remove the grid restrictions
      if (gameObject.layer != baseWritingGame.trialItemsLayer && (transform.position - startDragPoint).sqrMagnitude >= dragLimit * dragLimit)
      {
        // In slot and not touching the answer area
        if (gameObject.GetInternalData("inslot") is bool inslot && inslot == true)
        {
          gameObject.layer = baseWritingGame.trialItemsLayer;
          baseWritingGame.IgnoreBlockCollisions(this, true, true);
          // Apply stays off while a slotted block is pulled out, because the answer is now
          // incomplete.
          baseWritingGame.applyButton.interactable = false;
        }
      }
    }
  }

  void HandleMouseUp(MouseEvent e)
  {
    // The answer might have been checked
    if (!baseWritingGame.AllowInteraction)
      return;

    var trans = gameObject.transform;

    rb2D.gravityScale = 1.0f;
    rb2D.drag = 0.0f;
    isDragging = false;
    joint2D.enabled = false;
    joint2D.frequency = defaultJointFreq;
    joint2D.anchor = Vector2.zero;
    // Release speed is the last physics-step movement times 25, which gives the block a throw.
    rb2D.velocity = (rb2D.position - prevPosition) * 25;
    baseWritingGame.IgnoreBlockCollisions(this, false, false);

    RestoreSortingOrder();

    var inslot = gameObject.GetInternalData("inslot");
    var mydist = (trans.position - startDragPoint).sqrMagnitude;

    // The player clicked the item
    if (mydist < dragLimit * dragLimit)
    {
      // Not in a slot
      if (inslot == null || inslot.Equals(false))
      {
        // If this item was clicked, move it to a free slot if one is available
        int freeSlot = baseWritingGame.GetFreeAnswerSlot();
        if (freeSlot != -1)
        {
          baseWritingGame.MoveToAnswerSlot(this, freeSlot, working: true);
        }
      }
      else
      {
        StartCoroutine(RevertToHomeSlot(0));
      }
      return;
    }

    // Case 1: handle slotted item
    if (inslot != null && inslot.Equals(true))
    {
      // The player has taken this already dropped block out from slot - free the old slot
      baseWritingGame.FreeSlot(this);
      baseWritingGame.lastChosenObject = null;
    }

    // Case 2: Switch/drop item to area
    var rend = gameObject.GetComponent<Renderer>();
    var mybounds = rend.bounds;
    for (int i = 0; i < baseWritingGame.answer.Count; i++)
    {
      var slot = baseWritingGame.answerSlots[i];
      var slotbounds = slot.GetComponent<Renderer>().bounds;

      // A block drops into a slot only when its bounds centre lies strictly inside the slot's
      // renderer bounds; edges do not count.
      if (mybounds.center.x > slotbounds.min.x &&
          mybounds.center.x < slotbounds.max.x &&
          mybounds.center.y > slotbounds.min.y &&
          mybounds.center.y < slotbounds.max.y)
      {
        var blockInQuestion = baseWritingGame.answer[i];
        // An empty slot counts as clickable; a non-clickable occupant, such as a preview block, is
        // never swapped out.
        var isBlockInItemClickable = blockInQuestion ? blockInQuestion.gameObject.IsClickable() : true;

        // Drop to an empty slot
        if (blockInQuestion == null)
        {
          baseWritingGame.MoveToAnswerSlot(this, i, working: true);
        }
        else
        {
          // Swap to the free slot if not previewing
          if (isBlockInItemClickable)
          {
            // Case 3: Swap items between the holder areas
            var item2 = blockInQuestion.GetComponent<WordFormingItem>();
            item2.StartCoroutine(item2.RevertToHomeSlot(0));
            baseWritingGame.MoveToAnswerSlot(this, i, working: true);
          }
        }
        // Only the first slot that matches is used, even if slot bounds overlap.
        break;
      }
    }
  }

  internal BaseWritingGame Game { get => baseWritingGame; set => baseWritingGame = value; }

  public IEnumerator RevertToHomeSlot(float waitTime)
  {
    if (waitTime > 0)
    {
      yield return new WaitForSeconds(waitTime);
    }

    // Free the slot
    baseWritingGame.FreeSlot(this);
    RestoreSortingOrder();

    // Reset the item
    coll2D.enabled = false;
    rb2D.gravityScale = 0;

    // This is needed for the new position to take place
    yield return null;

    // Throws if "oldx" or "oldy" is missing or not stored as a double, so the home position must
    // be recorded before any revert.
    double gotoX = (double)gameObject.GetInternalData("oldx");
    double gotoY = (double)gameObject.GetInternalData("oldy");

    joint2D.connectedAnchor = new Vector2((float)gotoX, (float)gotoY);
    joint2D.enabled = true;

    yield return revertWait;
    coll2D.enabled = true;
    rb2D.gravityScale = 1.0f;
    rb2D.velocity = Vector2.zero;
    joint2D.frequency = defaultJointFreq;
    joint2D.enabled = false;
    baseWritingGame.lastChosenObject = null;
  }

  public override void ResetTrialObject()
  {
    base.ResetTrialObject();
    IgnoreDisabledGreyout = true;
  }
}
