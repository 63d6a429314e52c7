using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs methods after a delay in game time, or on the next frame. It belongs to the current scene,
/// so a scene load drops whatever is still pending there; a paused game (time scale 0) holds the
/// delayed events.
/// </summary>
public class EventScheduler : MonoBehaviour
{
    private class ScheduledEvent
    {
        public ScheduledEventMethod method;
        public float time;
        public int frame;
    }

    private static EventScheduler _instance;

    private readonly List<ScheduledEvent> events = new List<ScheduledEvent>();
    private readonly List<ScheduledEvent> dueEvents = new List<ScheduledEvent>();

    public static bool HasInstance
    {
        get { return _instance != null; }
    }

    /// <summary>
    /// The scheduler of the current scene, created on first use.
    /// </summary>
    public static EventScheduler Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GameObject("EventScheduler").AddComponent<EventScheduler>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Runs the method once delay seconds of game time have passed.
    /// </summary>
    public void ScheduleEvent(ScheduledEventMethod method, float delay)
    {
        events.Add(new ScheduledEvent { method = method, time = Time.time + delay, frame = -1 });
    }

    /// <summary>
    /// Runs the method in the next frame.
    /// </summary>
    public void ScheduleNextFrame(ScheduledEventMethod method)
    {
        events.Add(new ScheduledEvent { method = method, frame = Time.frameCount + 1 });
    }

    private void Update()
    {
        // Due events are taken out first, so events that a running event schedules wait for
        // their own time. They run in the order they were scheduled.
        for (int i = 0; i < events.Count; i++)
        {
            ScheduledEvent ev = events[i];
            bool due = ev.frame >= 0 ? Time.frameCount >= ev.frame : Time.time >= ev.time;
            if (due)
            {
                dueEvents.Add(ev);
                events.RemoveAt(i);
                i--;
            }
        }

        foreach (ScheduledEvent ev in dueEvents)
        {
            try
            {
                if (ev.method != null)
                {
                    ev.method();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        dueEvents.Clear();
    }

    private void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }
}
