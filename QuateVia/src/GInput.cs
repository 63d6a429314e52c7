using System;
using System.Diagnostics;
using UnityEngine;
using QuateVia.utils;
using System.Collections.Generic;

// Delegate that handles a single escape key press. Return true if processing of handlers should stop
public delegate bool EscapeHandler();

/// <summary>
///  This class is a wrapper for Unity's default Input class, but uses a clear separation between
///  configuration of keys and methods, so you can always bind different keys to existing methods
///  without changing the code. 
///  
///  A good approach would be to always process the handlers directly at the end of Update. This would
///  solve all issues related to ordering of events and release of code resources.
/// </summary>
public class GInput
{


    /// <summary>
    /// The last entry is the top of the stack and gets the first chance to handle escape.
    /// </summary>
    static List<EscapeHandler> escapeHandlers = new List<EscapeHandler>();
    /// <summary>
    /// Scratch copy reused on each escape press, so handlers may add or remove handlers while the
    /// list is walked.
    /// </summary>
    static List<EscapeHandler> copyEscapeHandlers = new List<EscapeHandler>();
    /// <summary>
    /// Holds one saved set only; a second store replaces the first.
    /// </summary>
    static List<EscapeHandler> escapeHandlersBackup = new List<EscapeHandler>();

    // Instance of Input Delegate
    public static event EscapeHandler OnEscapePressedEvent
    {
        add
        {
            // make sure handler isn't already added
            if (escapeHandlers.Contains(value))
            {
                // Duplicates are ignored, so one remove always takes a handler out completely.
                return;
            }
            else
            {
                escapeHandlers.Add(value);
            }
        }
        remove
        {
            escapeHandlers.Remove(value);
        }
    }

    // Whether to disable/enable all input gets
    static bool _inputEnabled = true;
    public static bool inputEnabled
    {
        get
        {
            return _inputEnabled;
        }
        set
        {
            _inputEnabled = value;
        }
    }

    // Move given handler to top of stack
    public static void SendEscapeHandlerToTop(EscapeHandler handler)
    {
        if (!escapeHandlers.Contains(handler))
        {
            // Logs and returns without changing the order if the handler is not registered.
            UnityEngine.Debug.LogWarning("Cannot send escape handler " + handler.Target + " to top, it isn't registered!");
            return;
        }
        // Moves the handler only when it is not already on top, which avoids a pointless remove
        // and re-add.
        if (escapeHandlers[escapeHandlers.Count - 1] != handler)
        {
            escapeHandlers.Remove(handler);
            escapeHandlers.Add(handler);
        }
    }

    // Returns false if escape was pressed and no handler stopped the processing
    public static bool UpdateEscapeHandlers()
    {
        // With no handlers or no escape press this returns true, the same value as "a handler
        // stopped processing".
        if (escapeHandlers.Count > 0 && Input.GetKeyDown(KeyCode.Escape))
        {
            bool stopExecution = false;

            // Iterate through clone of the list
            copyEscapeHandlers.AddRange(escapeHandlers);
            // Walks from top to bottom; the first handler that returns true stops the rest.
            for (int i = copyEscapeHandlers.Count - 1; i >= 0; i--)
            {
                EscapeHandler func = copyEscapeHandlers[i];
                if (func != null && func())
                {
                    stopExecution = true;
                    break;
                }
            }

            copyEscapeHandlers.Clear();
            return stopExecution;
        }
        return true;
    }

    /// <summary>
    /// Clears the escape handlers.
    /// </summary>
    /// <param name="storeCurrentHandlers">If set to <c>true</c> stores current handlers to backup.</param>
    public static void ClearEscapeHandlers(bool storeCurrentHandlers)
    {
        if (storeCurrentHandlers)
        {
            escapeHandlersBackup.Clear();
            escapeHandlersBackup.AddRange(escapeHandlers);
        }
        escapeHandlers.Clear();
    }

    /// <summary>
    /// Restores previous set of escape handlers
    /// </summary>
    public static void RestorePreviousEscapeHandlers()
    {
        escapeHandlers.Clear();
        escapeHandlers.AddRange(escapeHandlersBackup);
        // Restoring consumes the backup, so a second restore leaves no handlers.
        ClearPreviousEscapeHandlersBackup();
    }

    public static void ClearPreviousEscapeHandlersBackup()
    {
        escapeHandlersBackup.Clear();
    }

    [Conditional("UNITY_EDITOR")]
    public static void PrintEscapeHandlers()
    {
    }

    /// <summary>
    /// Returns whether key is down
    /// </summary>
    public static bool GetKey(KeyCode keyCode)
    {
        return inputEnabled && Input.GetKey(keyCode);
    }

    /// <summary>
    /// Return whether key was down in this frame
    /// </summary>
    public static bool GetKeyDown(KeyCode keyCode)
    {
        return inputEnabled && Input.GetKeyDown(keyCode);
    }

    /// <summary>
    /// Return whether key was up in this frame
    /// </summary>
    public static bool GetKeyUp(KeyCode keyCode)
    {
        return inputEnabled && Input.GetKeyUp(keyCode);
    }

    /// <summary>
    /// Mouse pixel position
    /// </summary>
    static Vector3 mousePositionInternal = new Vector3();
    public static Vector3 mousePosition
    {
        get
        {
            // While input is disabled the last position read is returned, not zero.
            if (inputEnabled)
            {
                mousePositionInternal = Input.mousePosition;
            }
            return mousePositionInternal;
        }
    }

    public static string inputString
    {
        get
        {
            if (inputEnabled)
            {
                return Input.inputString;
            }
            return string.Empty;
        }
    }


    /// <summary>
    /// Is given mouse button down
    /// </summary>
    public static bool GetMouseButton(int key)
    {
        return inputEnabled && Input.GetMouseButton(key);
    }

    public static float GetAxis(string axisName)
    {
        if (!inputEnabled)
        {
            return 0f;
        }
        return Input.GetAxis(axisName);
    }

    public static bool anyKey
    {
        get
        {
            return inputEnabled && Input.anyKey;
        }
    }
}
