using System;
using System.Collections.Generic;
using QuateVia;
using UnityEngine;

/// <summary>
/// Tells its listeners when the screen size changes (window resize, rotation). Lives on the
/// persistent object and checks the size every frame.
/// </summary>
public class ResolutionChange : MonoBehaviour
{
    private static ResolutionChange _instance;
    private static readonly List<Action> listeners = new List<Action>();

    private int lastWidth;
    private int lastHeight;

    public static ResolutionChange Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = Game.PersistentObject.AddOrGetComponent<ResolutionChange>();
            }
            return _instance;
        }
    }

    private void Awake()
    {
        lastWidth = Screen.width;
        lastHeight = Screen.height;
    }

    /// <summary>
    /// Adds a listener once; with callNow it is also called right away for the current size.
    /// </summary>
    public void AttachListener(Action listener, bool callNow = false)
    {
        if (listener == null)
        {
            return;
        }
        if (!listeners.Contains(listener))
        {
            listeners.Add(listener);
        }
        if (callNow)
        {
            listener();
        }
    }

    public static void DetachListener(Action listener)
    {
        listeners.Remove(listener);
    }

    private void Update()
    {
        if (Screen.width == lastWidth && Screen.height == lastHeight)
        {
            return;
        }
        lastWidth = Screen.width;
        lastHeight = Screen.height;

        // A copy, since a listener may detach itself or others while being told.
        foreach (Action listener in listeners.ToArray())
        {
            try
            {
                listener();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    private void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }
}
