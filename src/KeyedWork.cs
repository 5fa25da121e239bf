using System;
using System.Collections.Generic;

/// <summary>
/// Work queued under an id, for ModelThread.Do and RenderThread.Do: while it waits, newer work
/// under the same id replaces it, and only the newest runs (in the place of the newest call). Each
/// thread keeps the works that wait under an id in its own dictionary.
/// </summary>
public class KeyedWork {
    private readonly Dictionary<string, KeyedWork> waiting;
    private readonly string id;
    private Action action;

    private KeyedWork(Dictionary<string, KeyedWork> waiting, string id, Action action) {
        this.waiting = waiting;
        this.id = id;
        this.action = action;
    }

    /// <summary>The work to queue; the one still waiting under the id won't run.</summary>
    public static KeyedWork Replace(Dictionary<string, KeyedWork> waiting, string id, Action action) {
        KeyedWork work = new KeyedWork(waiting, id, action);
        lock (waiting) {
            KeyedWork old;
            if (waiting.TryGetValue(id, out old)) {
                old.action = null;
            }
            waiting[id] = work;
        }
        return work;
    }

    public void Run() {
        Action toRun;
        lock (waiting) {
            KeyedWork current;
            if (waiting.TryGetValue(id, out current) && current == this) {
                waiting.Remove(id);
            }
            toRun = action;
            action = null;
        }
        if (toRun != null) {
            toRun();
        }
    }
}
