using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Work handed to the main (Unity) thread, the only one that may touch GameObjects and UI. Do
/// queues work from any thread, the main thread included; Update and LateUpdate (called from
/// Backbone's) run it in the order it was queued. Work queued while a batch runs waits for the
/// next batch, which is in LateUpdate of the same frame or Update of the next.
/// </summary>
public static class RenderThread {
    /// <summary>
    /// The render clock the shaders animate by: seconds of game time shown, so it stands still
    /// while the game is paused or in the menu and runs faster with the game speed.
    /// </summary>
    public static float renderTime { get; private set; }

    private static readonly ConcurrentQueue<object> queue = new ConcurrentQueue<object>();
    private static readonly Dictionary<string, KeyedWork> pendingById = new Dictionary<string, KeyedWork>();

    private static readonly Stopwatch fpsClock = new Stopwatch();
    private static int fpsFrames;

    private abstract class Work {
        public abstract void Run();
    }

    /// <summary>
    /// A call with its arguments, for callers that keep one delegate and pass their data as
    /// arguments so that nothing is allocated per call: the items are pooled.
    /// </summary>
    private class CallWork<T1, T2, T3> : Work {
        private static readonly ConcurrentQueue<CallWork<T1, T2, T3>> pool = new ConcurrentQueue<CallWork<T1, T2, T3>>();
        private Action<T1, T2, T3> action;
        private T1 arg1;
        private T2 arg2;
        private T3 arg3;

        public static CallWork<T1, T2, T3> Get(Action<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3) {
            CallWork<T1, T2, T3> work;
            if (!pool.TryDequeue(out work)) {
                work = new CallWork<T1, T2, T3>();
            }
            work.action = action;
            work.arg1 = arg1;
            work.arg2 = arg2;
            work.arg3 = arg3;
            return work;
        }

        public override void Run() {
            Action<T1, T2, T3> toRun = action;
            T1 a1 = arg1;
            T2 a2 = arg2;
            T3 a3 = arg3;
            action = null;
            arg1 = default(T1);
            arg2 = default(T2);
            arg3 = default(T3);
            pool.Enqueue(this);
            toRun(a1, a2, a3);
        }
    }

    public static void Start() {
        renderTime = 0f;
        fpsFrames = 0;
        fpsClock.Restart();
    }

    public static void Do(Action action) {
        if (action == null) {
            return;
        }
        queue.Enqueue(action);
    }

    /// <summary>
    /// As Do, but while earlier work with the same id still waits in the queue, that work is
    /// dropped: only the newest request runs.
    /// </summary>
    public static void Do(string id, Action action) {
        if (id == null) {
            Do(action);
            return;
        }
        if (action == null) {
            return;
        }
        queue.Enqueue((Action)KeyedWork.Replace(pendingById, id, action).Run);
    }

    public static void Do<T1, T2, T3>(Action<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3) {
        if (action == null) {
            return;
        }
        queue.Enqueue(CallWork<T1, T2, T3>.Get(action, arg1, arg2, arg3));
    }

    /// <summary>
    /// Once a frame, on the main thread: moves the clocks on (the model's ticks follow this
    /// frame's time step) and runs the queued work.
    /// </summary>
    public static void Update() {
        float deltaTime = Time.deltaTime;
        ModelThread.AdvanceRenderClock(deltaTime);
        if (!ModelThread.IsPausedOrInMenu()) {
            renderTime += deltaTime * ModelThread.GetActualGameSpeed();
        }
        RunQueued();
        CountFrame();
    }

    /// <summary>
    /// Runs the work queued since Update, so that what the model handed over during the frame
    /// shows in this frame.
    /// </summary>
    public static void LateUpdate() {
        RunQueued();
    }

    private static void RunQueued() {
        int count = queue.Count;
        object item;
        for (int i = 0; i < count && queue.TryDequeue(out item); i++) {
            try {
                Action action = item as Action;
                if (action != null) {
                    action();
                }
                else {
                    ((Work)item).Run();
                }
            }
            catch (Exception e) {
                Debug.LogException(e);
            }
        }
    }

    private static void CountFrame() {
        if (!fpsClock.IsRunning) {
            fpsClock.Start();
        }
        fpsFrames++;
        double seconds = fpsClock.Elapsed.TotalSeconds;
        if (seconds >= 1) {
            Backbone backbone = SingletonPrefab<Backbone>.instance;
            if (backbone != null && backbone.diagnosticUI != null) {
                backbone.diagnosticUI.SetRenderFPS((float)(fpsFrames / seconds));
            }
            fpsFrames = 0;
            fpsClock.Restart();
        }
    }
}
