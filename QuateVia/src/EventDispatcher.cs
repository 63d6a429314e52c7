/*
 * Turns Unity's per-object mouse, visibility and uGUI button callbacks into typed C# events that
 * other code subscribes to through the static AddEventListener, RemoveEventListener and
 * RemoveEventListeners helpers. Those helpers pick the event field from the generic type argument,
 * and the adding helpers create the component on demand. Presses, releases and clicks first pass
 * IsClickable, while enter and exit need only an unpaused game and a mouse. SetClickable changes
 * that gate and also toggles the button's interactable state and any components registered through
 * RegisterClickableItemComponent. Clicks reach uguiButtonPressed listeners from NotifyMouseClicked
 * and, once a UGUIButtonPressedEvent listener has been added, from the button's onClick.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using QuateVia;
using System.Collections.Generic;
using QuateVia.game;

/// <summary>
/// A class for dispatching events from/to objects
/// </summary>
[DisallowMultipleComponent]
public class EventDispatcher : MonoBehaviour
{
    /// <summary>
    /// Each event is a multicast delegate, so adding the same listener twice makes it run twice per
    /// dispatch; the static helpers below do not check for duplicates.
    /// </summary>
    public event GameEventListener<MouseDownEvent> MouseDown;

    public event GameEventListener<MouseUpEvent> MouseUp;

    public event GameEventListener<MouseClickedEvent> MouseClicked;

    public event GameEventListener<MouseEnterEvent> MouseEnter;

    public event GameEventListener<MouseExitEvent> MouseExit;

    public event GameEventListener<ItemAppearEvent> BecameVisible;

    /// <summary>
    /// Raised only by OnUGUIButtonClicked; RemoveAll leaves it as it is, so only
    /// RemoveEventListener or RemoveEventListeners with UGUIButtonPressedEvent take listeners off
    /// it.
    /// </summary>
    public event GameEventListener<UGUIButtonPressedEvent> uguiButtonPressed;

    /// <summary>
    /// Threshold in pixels before DPI scaling is applied in DragThresholdDistance.
    /// </summary>
    private const int DEFAULT_DRAGGING_PIXEL_THRESHOLD = 10;

    /// <summary>
    /// Serialized so the starting state can be set in the Inspector; it is only one of the three
    /// conditions IsClickable checks.
    /// </summary>
    [SerializeField]
    private bool isClickable = true;

    [SerializeField]
    private int dragThresholdDistance = DEFAULT_DRAGGING_PIXEL_THRESHOLD;
    /// <summary>
    /// Scales the configured threshold by ScreenDPI.DPIMultiplier and rounds up, so a fractional
    /// product never lowers it; for example, 10 with a multiplier of 1.25 gives 12.5, which becomes
    /// 13.
    /// </summary>
    public int DragThresholdDistance
    {
        get
        {
            return Mathf.CeilToInt(dragThresholdDistance * ScreenDPI.DPIMultiplier);
        }
    }

    // These are events sent to handlers. We don't want to create new event objects
    // in every single Update, so a we keep a single instance per event here
    private MouseDownEvent mouseDownEvent = new MouseDownEvent();
    /// <summary>
    /// Because the same instance is refilled on every dispatch, a listener that keeps a reference
    /// to the event object will see its fields overwritten by the next event of that kind.
    /// </summary>
    private MouseUpEvent mouseUpEvent = new MouseUpEvent();
    private MouseClickedEvent mouseClickedEvent = new MouseClickedEvent();
    private MouseEnterEvent mouseEnterEvent = new MouseEnterEvent();
    private MouseExitEvent mouseExitEvent = new MouseExitEvent();
    private ItemAppearEvent itemAppearEvent = new ItemAppearEvent();

    // List of components to disable/enable on SetClickable
    private List<MonoBehaviour> clickableItemComponents;

    /// <summary>
    /// Assigned in Start, so it is null until then; SetClickable and IsClickable treat null as
    /// having no button.
    /// </summary>
    UnityEngine.UI.Button uGUIButton;

    void Start()
    {
        uGUIButton = GetComponent<UnityEngine.UI.Button>();
    }

    // An alternative way to detect mouse click (up); this might be more robust to detect overlapping clicks (e.g. double clicks),
    // but it should be used sparingly so it doesn't overcomplicate the flow
    public void OnMouseUpAsButton()
    {
        // Routed through NotifyMouseClicked, which adds a visibility check before anything is
        // raised.
        if (IsClickable())
        {
            NotifyMouseClicked();
        }
    }

    public void OnMouseUp()
    {
        // The null check on the event is needed because invoking a delegate with no subscribers
        // throws NullReferenceException.
        if (IsClickable() && MouseUp != null)
        {
            MouseUpEvent ev = mouseUpEvent;
            ev.sender = gameObject;
            ev.position = Input.mousePosition;
            ev.isPressed = false;
            // A release is reported with isPressed false but isStartingPress true, the same pair
            // MouseClicked uses, while enter and exit set both to false.
            ev.isStartingPress = true;

            MouseUp(ev);
        }
    }

    public void OnMouseDown()
    {
        if (IsClickable() && MouseDown != null)
        {
            MouseDownEvent ev = mouseDownEvent;
            ev.sender = gameObject;
            ev.position = Input.mousePosition;
            ev.isPressed = true;
            ev.isStartingPress = true;

            MouseDown(ev);
        }
    }

    public void OnMouseEnter()
    {
        // Hover events skip IsClickable, so they still fire for an object made unclickable with
        // SetClickable; they need only an unpaused game and Input.mousePresent being true.
        if (!Game.Paused && MouseEnter != null && Input.mousePresent)
        {
            MouseEnterEvent ev = mouseEnterEvent;
            ev.sender = gameObject;
            ev.position = Input.mousePosition;
            ev.isPressed = false;
            ev.isStartingPress = false;

            MouseEnter(ev);
        }
    }

    public void OnMouseExit()
    {
        if (!Game.Paused && MouseExit != null && Input.mousePresent)
        {
            MouseExitEvent ev = mouseExitEvent;
            ev.sender = gameObject;
            ev.position = Input.mousePosition;
            ev.isPressed = false;
            ev.isStartingPress = false;

            MouseExit(ev);
        }
    }

    /// <summary>
    /// Used by touch device to generate a mouse click event
    /// </summary>
    public void NotifyMouseClicked()
    {
        if (IsClickable())
        {
            // An object that fails this visibility check raises neither MouseClicked nor
            // uguiButtonPressed.
            if (GameObjectExtensions.IsVisibleToPlayer(gameObject, false))
            {
                if (MouseClicked != null)
                {
                    MouseClickedEvent ev = mouseClickedEvent;
                    ev.sender = gameObject;
                    ev.position = Input.mousePosition;
                    ev.isPressed = false;
                    ev.isStartingPress = true;

                    MouseClicked(ev);
                }

                // Called even when MouseClicked has no listeners, so uguiButtonPressed subscribers
                // also receive clicks that arrive through OnMouseUpAsButton or through code
                // calling this method.
                OnUGUIButtonClicked();
            }
        }

    }

    /// <summary>
    /// Unlike the pointer events, this ignores both the pause flag and IsClickable.
    /// </summary>
    void OnBecameVisible()
    {
        if (BecameVisible != null)
        {
            ItemAppearEvent ev = itemAppearEvent;
            ev.sender = gameObject;

            BecameVisible(ev);
        }
    }


    /// <summary>
    /// Remove all listeners.
    /// </summary>
    /// <param name="gameObject">Game object.</param>
    public static void Reset(GameObject gameObject)
    {
        // Does nothing when the object has no dispatcher, and never adds one.
        EventDispatcher evDisp = gameObject.GetComponent<EventDispatcher>();
        if (evDisp == null)
        {
            return;
        }
        evDisp.RemoveAll();
    }

    /// <summary>
    /// Removes all the listeners. 
    /// </summary>
    public void RemoveAll()
    {
        // Clears the six pointer and visibility events; uguiButtonPressed, the button's onClick
        // hookup and the registered clickable components stay as they are.
        BecameVisible = null;
        MouseEnter = null;
        MouseExit = null;
        MouseDown = null;
        MouseUp = null;
        MouseClicked = null;
    }

    /// <summary>
    /// Removes the event listener from the object
    /// </summary>
    /// <param name="gameObject">Game object.</param>
    /// <param name="listener">Listener.</param>
    public static void RemoveEventListener<T>(GameObject gameObject, GameEventListener<T> listener) where T : BaseEvent
    {
        EventDispatcher evDisp = gameObject.GetComponent<EventDispatcher>();
        if (evDisp == null)
        {
            return;
        }

        // The branch is chosen by exact type equality, so event types not listed, such as
        // MouseStayEvent, TimedEvent or NeverEvent, fall through to the exception.
        var type = typeof(T);
        // ItemEvent and ItemAppearEvent both map to BecameVisible, the only visibility event.
        if (type == typeof(QuateVia.game.ItemEvent))
        {
            evDisp.BecameVisible -= listener as GameEventListener<ItemAppearEvent>;
        }
        else if (type == typeof(QuateVia.game.ItemAppearEvent))
        {
            evDisp.BecameVisible -= listener as GameEventListener<ItemAppearEvent>;
        }
        else if (type == typeof(QuateVia.game.MouseEvent))
        {
            // The MouseEvent base type stands for all five pointer events at once, so the one
            // listener is removed from each of them.
            evDisp.MouseEnter -= listener as GameEventListener<MouseEnterEvent>;
            evDisp.MouseExit -= listener as GameEventListener<MouseExitEvent>;
            evDisp.MouseDown -= listener as GameEventListener<MouseDownEvent>;
            evDisp.MouseUp -= listener as GameEventListener<MouseUpEvent>;
            evDisp.MouseClicked -= listener as GameEventListener<MouseClickedEvent>;
        }
        else if (type == typeof(MouseEnterEvent))
        {
            evDisp.MouseEnter -= listener as GameEventListener<MouseEnterEvent>;
        }
        else if (type == typeof(QuateVia.game.MouseExitEvent))
        {
            evDisp.MouseExit -= listener as GameEventListener<MouseExitEvent>;
        }
        else if (type == typeof(QuateVia.game.MouseDownEvent))
        {
            evDisp.MouseDown -= listener as GameEventListener<MouseDownEvent>;
        }
        else if (type == typeof(QuateVia.game.MouseUpEvent))
        {
            evDisp.MouseUp -= listener as GameEventListener<MouseUpEvent>;
        }
        else if (type == typeof(QuateVia.game.MouseClickedEvent))
        {
            evDisp.MouseClicked -= listener as GameEventListener<MouseClickedEvent>;
        }
        else if (type == typeof(QuateVia.game.UGUIButtonPressedEvent))
        {
            evDisp.uguiButtonPressed -= listener as GameEventListener<UGUIButtonPressedEvent>;
        }
        else
            throw new System.Exception("Event type " + type + " not implemented yet!");
    }

    /// <summary>
    /// Removes the event listeners from the object
    /// </summary>
    /// <param name="gameObject">Game object.</param>
    public static void RemoveEventListeners<T>(GameObject gameObject) where T : BaseEvent
    {
        EventDispatcher evDisp = gameObject.GetComponent<EventDispatcher>();
        if (evDisp == null)
        {
            return;
        }

        // Same type mapping as RemoveEventListener, but the chosen events are set to null,
        // dropping every listener on them instead of a single one.
        var type = typeof(T);
        if (type == typeof(QuateVia.game.ItemEvent))
        {
            evDisp.BecameVisible = null;
        }
        else if (type == typeof(QuateVia.game.ItemAppearEvent))
        {
            evDisp.BecameVisible = null;
        }
        else if (type == typeof(QuateVia.game.MouseEvent))
        {
            evDisp.MouseEnter = null;
            evDisp.MouseExit = null;
            evDisp.MouseDown = null;
            evDisp.MouseUp = null;
            evDisp.MouseClicked = null;
        }
        else if (type == typeof(MouseEnterEvent))
        {
            evDisp.MouseEnter = null;
        }
        else if (type == typeof(QuateVia.game.MouseExitEvent))
        {
            evDisp.MouseExit = null;
        }
        else if (type == typeof(QuateVia.game.MouseDownEvent))
        {
            evDisp.MouseDown = null;
        }
        else if (type == typeof(QuateVia.game.MouseUpEvent))
        {
            evDisp.MouseUp = null;
        }
        else if (type == typeof(QuateVia.game.MouseClickedEvent))
        {
            evDisp.MouseClicked = null;
        }
        else if (type == typeof(QuateVia.game.UGUIButtonPressedEvent))
        {
            evDisp.uguiButtonPressed = null;
        }
        else
            throw new System.Exception("Event type " + type + " not implemented yet!");
    }

    /// <summary>
    /// Adds the event listener. Basically same as Unity's UI event triggers.
    /// </summary>
    /// <param name="gameObject">Game object.</param>
    /// <param name="listener">Listener.</param>
    public static void AddEventListener<T>(GameObject gameObject, GameEventListener<T> listener) where T : BaseEvent
    {
        // A null listener is rejected before the component lookup, so no dispatcher gets added for
        // it.
        if (listener == null)
        {
            Debug.LogWarning("Adding null event listener");
            return;
        }

        EventDispatcher evDisp = gameObject.GetComponent<EventDispatcher>();
        if (evDisp == null)
        {
            // A dispatcher created here has not run Start yet, so its cached uGUIButton stays null
            // until Unity calls Start.
            evDisp = gameObject.AddComponent<EventDispatcher>();
        }
        evDisp.enabled = true;

        var type = typeof(T);
        if (type == typeof(QuateVia.game.ItemEvent))
        {
            evDisp.BecameVisible += listener as GameEventListener<ItemAppearEvent>;
        }
        else if (type == typeof(QuateVia.game.ItemAppearEvent))
        {
            evDisp.BecameVisible += listener as GameEventListener<ItemAppearEvent>;
        }
        else if (type == typeof(QuateVia.game.MouseEvent))
        {
            evDisp.MouseEnter += listener as GameEventListener<MouseEnterEvent>;
            evDisp.MouseExit += listener as GameEventListener<MouseExitEvent>;
            evDisp.MouseDown += listener as GameEventListener<MouseDownEvent>;
            evDisp.MouseUp += listener as GameEventListener<MouseUpEvent>;
            evDisp.MouseClicked += listener as GameEventListener<MouseClickedEvent>;
        }
        else if (type == typeof(MouseEnterEvent))
        {
            evDisp.MouseEnter += listener as GameEventListener<MouseEnterEvent>;
        }
        else if (type == typeof(QuateVia.game.MouseExitEvent))
        {
            evDisp.MouseExit += listener as GameEventListener<MouseExitEvent>;
        }
        else if (type == typeof(QuateVia.game.MouseDownEvent))
        {
            evDisp.MouseDown += listener as GameEventListener<MouseDownEvent>;
        }
        else if (type == typeof(QuateVia.game.MouseUpEvent))
        {
            evDisp.MouseUp += listener as GameEventListener<MouseUpEvent>;
        }
        else if (type == typeof(QuateVia.game.MouseClickedEvent))
        {
            evDisp.MouseClicked += listener as GameEventListener<MouseClickedEvent>;
        }
        else if (type == typeof(QuateVia.game.UGUIButtonPressedEvent))
        {
            // Looking the button up directly works even for a dispatcher added just above, whose
            // cached uGUIButton is not yet set.
            UnityEngine.UI.Button uGUIButton = gameObject.GetComponent<UnityEngine.UI.Button>();
            if (uGUIButton == null)
            {
                throw new System.Exception("No UGUI button to add event to");
            }
            // Removing before adding keeps at most one OnUGUIButtonClicked entry on onClick
            // however many listeners are added; the listeners themselves accumulate on
            // uguiButtonPressed.
            uGUIButton.onClick.RemoveListener(evDisp.OnUGUIButtonClicked);
            uGUIButton.onClick.AddListener(evDisp.OnUGUIButtonClicked);
            evDisp.uguiButtonPressed += listener as GameEventListener<UGUIButtonPressedEvent>;
        }
        else
            throw new System.Exception("Event type " + type + " not implemented yet!");
    }

    public void OnUGUIButtonClicked()
    {
        if (uguiButtonPressed != null)
        {
            // A fresh event object is created for each click, unlike the cached instances used for
            // the pointer events.
            UGUIButtonPressedEvent evt = new UGUIButtonPressedEvent();
            evt.sender = gameObject;
            uguiButtonPressed(evt);
        }
    }

    /// <summary>
    /// Returns false when no dispatcher exists; otherwise it uses the same type mapping, where
    /// MouseEvent is true if any of the five pointer events has a listener, and
    /// UGUIButtonPressedEvent has no branch, so it throws.
    /// </summary>
    public static bool ExistsEventListener<T>(GameObject gameObject) where T : BaseEvent
    {
        EventDispatcher evDisp = gameObject.GetComponent<EventDispatcher>();
        if (evDisp == null)
        {
            return false;
        }

        var type = typeof(T);
        if (type == typeof(QuateVia.game.ItemEvent))
        {
            return evDisp.BecameVisible != null;
        }
        else if (type == typeof(QuateVia.game.ItemAppearEvent))
        {
            return evDisp.BecameVisible != null;
        }
        else if (type == typeof(QuateVia.game.MouseEvent))
        {
            return evDisp.MouseEnter != null
                || evDisp.MouseExit != null
                || evDisp.MouseDown != null
                || evDisp.MouseUp != null
                || evDisp.MouseClicked != null
                ;
        }
        else if (type == typeof(MouseEnterEvent))
        {
            return evDisp.MouseEnter != null;
        }
        else if (type == typeof(QuateVia.game.MouseExitEvent))
        {
            return evDisp.MouseExit != null;
        }
        else if (type == typeof(QuateVia.game.MouseDownEvent))
        {
            return evDisp.MouseDown != null;
        }
        else if (type == typeof(QuateVia.game.MouseUpEvent))
        {
            return evDisp.MouseUp != null;
        }
        else if (type == typeof(QuateVia.game.MouseClickedEvent))
        {
            return evDisp.MouseClicked != null;
        }
        else
            throw new System.Exception("Event type " + type + " not implemented yet!");
    }

    /// <summary>
    /// If this is called before Start, the cached button is still null, so only the flag and the
    /// registered components change.
    /// </summary>
    public void SetClickable(bool value)
    {
        isClickable = value;

        if (uGUIButton != null)
        {
            uGUIButton.interactable = value;
        }

        if (clickableItemComponents != null)
        {
            for (int i = 0; i < clickableItemComponents.Count; i++)
            {
                // Each registered component is switched on or off to match value.
                clickableItemComponents[i].enabled = value;
            }
        }
    }

    public bool IsClickable()
    {
        // All three must hold: the game is not paused, the flag is set, and there is either no
        // button or one that uGUI reports as interactable, so disabling the button through uGUI
        // also blocks clicks here.
        return !Game.Paused && isClickable && (uGUIButton == null || uGUIButton.IsInteractable());
    }

    // Register component that should be disabled/enabled on SetClickable
    public static void RegisterClickableItemComponent(GameObject gameObject, MonoBehaviour component)
    {
        // Creates and enables a dispatcher the same way AddEventListener does, then creates the
        // list on the first registration.
        EventDispatcher evDisp = gameObject.GetComponent<EventDispatcher>();
        if (evDisp == null)
        {
            evDisp = gameObject.AddComponent<EventDispatcher>();
        }
        evDisp.enabled = true;

        if (evDisp.clickableItemComponents == null)
        {
            evDisp.clickableItemComponents = new List<MonoBehaviour>();
        }

        // Duplicates are ignored; a newly registered component keeps its current enabled state
        // until the next SetClickable call.
        if (!evDisp.clickableItemComponents.Contains(component))
        {
            evDisp.clickableItemComponents.Add(component);
        }
    }
}
