/*
 * Keeps a static table that maps an event name to a combined delegate. Listeners are added to and
 * removed from that entry. DispatchEvent calls whatever is registered under a name and does
 * nothing for an unknown name.
 */
using System;
using System.Collections.Generic;

public static class Messenger
{
    static Dictionary<string, Action> m_events = new Dictionary<string, Action>();

    public static void AddListener(string eventName, Action handler)
    {
        Action current;
        m_events.TryGetValue(eventName, out current);
        // For a new name, current is null, and null plus a handler gives just that handler.
        m_events[eventName] = current + handler;
    }

    public static void RemoveListener(string eventName, Action handler)
    {
        Action current;
        if (m_events.TryGetValue(eventName, out current))
        {
            current -= handler;
            if (current == null)
            {
                m_events.Remove(eventName);
            }
            else
            {
                m_events[eventName] = current;
            }
        }
    }

    public static void DispatchEvent(string eventName)
    {
        Action current;
        if (m_events.TryGetValue(eventName, out current))
        {
            current();
        }
    }
}
