using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// There is only a single log callback event firing. You will probably interfere with how log callback work if you use the log directly.
/// 
/// Use this class to register a callback for the logger.
/// This is better than adding a callback to Application.logMessageReceivedThreaded, since you can add/remove callbacks without interfering with
/// Unity's internal logging mechanism.
/// 
/// Usage:
/// LogCallbackHandler.RegisterLogCallback(this.LogCallback);
/// LogCallbackHandler.UnregisterLogCallback(this.LogCallback);
/// </summary>
public static class LogCallbackHandler
{
    /// <summary>
    /// Filled once by the static constructor, which also hooks Unity's log event for the process
    /// lifetime.
    /// </summary>
    private static readonly List<Application.LogCallback> callbacks;
    static Application.LogCallback dp;

    static LogCallbackHandler()
    {
        callbacks = new List<Application.LogCallback>();

        // This threaded event can fire off the main thread, so callbacks may run on any thread.
        Application.logMessageReceivedThreaded += HandleLog;
    }

    public static void RegisterLogCallback(Application.LogCallback logCallback)
    {
        // Duplicates are ignored, so each callback runs once per message.
        if (!callbacks.Contains(logCallback))
        {
            callbacks.Add(logCallback);
        }
    }

    public static bool UnregisterLogCallback(Application.LogCallback logCallback)
    {
        return callbacks.Remove(logCallback);
    }

    private static void HandleLog(string condition, string stackTrace, LogType type)
    {
        // The list has no lock, so a change from another thread during this loop can skip or
        // repeat a callback, or throw.
        for (var i = 0; i < callbacks.Count; i++)
        {
            callbacks[i](condition, stackTrace, type);
        }
    }
}
