using UnityEngine;
using QuateVia.utils;


namespace QuateVia.game
{
    /// <summary>
    /// Base class for all kinds of events. You shouldn't derive directly from this,
    /// but create a more specific event
    /// </summary>
    public class BaseEvent
    {
        /// <summary>
        /// The game object that sends the event
        /// </summary>
        public GameObject sender;
    }

    // Sent when the game object containing an uGUI button is clicked
    public class UGUIButtonPressedEvent : BaseEvent
    {
    }
    
    /// <summary>
    /// Base class for mouse events. You shouldn't derive directly from this,
    /// but create a more specific event.
    /// </summary>
    public class MouseEvent : BaseEvent
    {
        /// <summary>
        /// The coordinates of the mouse
        /// </summary>
        public Vector2 position;
        /// <summary>
        /// Whether the mouse button is pressed down
        /// </summary>
        public bool isPressed;
        /// <summary>
        /// Whether the button is pressed down in this specific frame.
        /// Useful for detecting single mouse presses and releases.
        /// </summary>
        public bool isStartingPress;
    }

    /// <summary>
    /// Sent when the game object is clicked
    /// </summary>
    public class MouseDownEvent : MouseEvent
    {
    }

    /// <summary>
    /// Sent when the left mouse button is released over the game object that has been clicked
    /// </summary>
    public class MouseUpEvent : MouseEvent
    {
    }

    /// <summary>
    /// Sent when the mouse button is released over the game object that has been pressed down.
    /// This gives a better change of detecting an actual mouse button click vs. a click and drag,
    /// where mouse might still be over the item when mouse button is released after a drag operation.
    /// </summary>
    public class MouseClickedEvent : MouseEvent
    {
    }

    /// <summary>
    /// Sent when the mouse enters the game object
    /// </summary>
    public class MouseEnterEvent : MouseEvent
    {
    }

    /// <summary>
    /// Send when the mouse exits the game object
    /// </summary>
    public class MouseExitEvent : MouseEvent
    {
    }

    /// <summary>
    /// Nothing in EventDispatcher raises or registers this type, and passing it to the static
    /// methods throws.
    /// </summary>
    public class MouseStayEvent : MouseEvent
    {
    }

    /// <summary>
    /// Nothing in EventDispatcher raises or registers this type, and passing it to the static
    /// methods throws.
    /// </summary>
    public class SetClickableEvent : BaseEvent
    {
    }

    // Base class for pretty much anything that's visible on screen.
    // See ItemAppearEvent.
    public class ItemEvent : BaseEvent
    {
    }

    /// <summary>
    /// Sent when an an object becomes visible by the camera
    /// </summary>
    public class ItemAppearEvent : ItemEvent
    {
    }

    /// <summary>
    /// Nothing in EventDispatcher raises or registers this type, and passing it to the static
    /// methods throws.
    /// </summary>
    public class TimedEvent : BaseEvent
    {
    }

    /// <summary>
    /// This event never happens, but it's used prevent listening events from ever firing
    /// </summary>
    public class NeverEvent : BaseEvent
    {
    }
}
