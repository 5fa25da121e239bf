/*
 * Delivers named events to handlers registered by Unity objects, which are held through weak
 * references. Listen stores a handler under an event name. Emit looks that name up, prunes dead
 * entries and calls each remaining handler whose delegate type matches the Emit overload. All
 * registrations share one static dictionary keyed by event name, so any emitter reaches every
 * listener of that name.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public static class EventAggregator
{
    
    private class WeakListener
    {
        public readonly WeakReference Listener;
        public readonly object Handler;

        public WeakListener(UnityEngine.Object listener, object handler)
        {
            Listener = new WeakReference(listener);
            Handler = handler;
        }

        /// <summary>
        /// A listener counts as alive only while the weak reference still holds it and Unity's
        /// overloaded null check reports that it has not been destroyed. A destroyed component can
        /// still be reachable while comparing equal to null.
        /// </summary>
        public bool IsAlive { get { return Listener.IsAlive && Listener.Target as UnityEngine.Object != null; } }
    }

    private static Dictionary<string, List<WeakListener>> _listeners = new Dictionary<string, List<WeakListener>>(128);

    public static void ClearAllListeners()
    {
        _listeners.Clear();
    }

    public static void FlushStaleListeners()
    {
        // The keys are copied to an array first, because removing an emptied event from the
        // dictionary while enumerating Keys would throw.
        foreach (var eventName in _listeners.Keys.ToArray())
        {
            var listenerList = _listeners[eventName];
            listenerList.RemoveAll(l => !l.IsAlive);

            if (listenerList.Count == 0)
            {
                _listeners.Remove(eventName);
            }
        }
    }

    public static void Emit(string eventName)
    {
        var listeners = GetLiveListeners(eventName);

        if (listeners != null)
        {
            foreach (var listener in listeners)
            {
                // The cast selects only handlers registered with the same delegate type. A handler
                // added for this name through a different Listen overload is logged and skipped
                // rather than called.
                var handler = listener.Handler as Action;
                if (handler != null)
                {
                    handler();
                }
                else
                {
                    Debug.LogWarning("Handler for event '" + eventName + "' was of unexpected type. Listener is '" + listener.Listener.Target + "'");
                }
            }
        }
    }

    public static void Emit<T>(string eventName, T param)
    {
        var listeners = GetLiveListeners(eventName);

        if (listeners != null)
        {
            foreach (var listener in listeners)
            {
                var handler = listener.Handler as Action<T>;
                if (handler != null)
                {
                    handler(param);
                }
                else
                {
                    Debug.LogWarning("Handler for event '" + eventName + "' was of unexpected type. Listener is '" + listener.Listener.Target + "'");
                }
            }
        }
    }

    public static void Emit<T, U>(string eventName, T param1, U param2)
    {
        var listeners = GetLiveListeners(eventName);

        if (listeners != null)
        {
            foreach (var listener in listeners)
            {
                var handler = listener.Handler as Action<T, U>;
                if (handler != null)
                {
                    handler(param1, param2);
                }
                else
                {
                    Debug.LogWarning("Handler for event '" + eventName + "' was of unexpected type. Listener is '" + listener.Listener.Target + "'");
                }
            }
        }
    }

    private static List<WeakListener> GetLiveListeners(string eventName)
    {
        if (!_listeners.ContainsKey(eventName))
        {
            // Unknown names yield null, which the Emit overloads treat as having no listeners.
            return null;
        }

        // Delete stale listeners
        var listeners = _listeners[eventName];
        for (var i = listeners.Count - 1; i >= 0; i--)
        {
            if (!listeners[i].IsAlive)
            {
                listeners.RemoveAt(i);
            }
        }

        // Returns a copy, so handlers may Listen or StopListening during an Emit without changing
        // the list being iterated.
        return listeners.ToList();
    }

    public static void Listen(this UnityEngine.Object listener, string eventName, Action handler)
    {
        AddListener(eventName, listener, handler);
    }

    public static void Listen<T>(this UnityEngine.Object listener, string eventName, Action<T> handler)
    {
        AddListener(eventName, listener, handler);
    }

    public static void Listen<T, U>(this UnityEngine.Object listener, string eventName, Action<T, U> handler)
    {
        AddListener(eventName, listener, handler);
    }

    private static void AddListener(string eventName, UnityEngine.Object listener, object handler)
    {
        if (!_listeners.ContainsKey(eventName))
        {
            _listeners[eventName] = new List<WeakListener>(16);
        }

        // Adding the same listener and handler twice creates two entries, and each is called on
        // every Emit.
        _listeners[eventName].Add(new WeakListener(listener, handler));
    }

    public static void StopListening(this UnityEngine.Object listener, string eventName)
    {
        if (_listeners.ContainsKey(eventName))
        {
            // Matching uses the listener's reference, so every handler it registered under this
            // name is removed at once. Dead entries are left for the next prune.
            _listeners[eventName].RemoveAll(l => l.IsAlive && l.Listener.Target == (object)listener);
        }
    }
}

public class EventAggregatorAutoFlush : MonoBehaviour
{
    void Awake()
    {
        DontDestroyOnLoad(this.gameObject);
    }
}
