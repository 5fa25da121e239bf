using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Debug = UnityEngine.Debug;

/// <summary>
/// The running game (the model) lives on its own thread. Work for it is handed over with Do and
/// runs there in the order it was queued. Each pass of the thread's loop runs the queued work,
/// then the work queued with DoLate, and then, when a tick is due, one tick of the model.
///
/// Ticks follow the render clock (advanced by RenderThread.Update each frame): one tick per
/// timeStepSeconds while a model is assigned, the render thread has reported ready, the game is
/// not in the menu and not paused. While paused the model gets UpdateWhilePaused at the same rate
/// instead. The game speed does not change the tick rate: the model scales what one tick does by
/// GetGameSpeed (timers count down by it, movement is multiplied by it).
///
/// When a tick takes longer than the time step the model falls behind the render clock. With
/// limitModelThread off it catches up by ticking back to back (at most MaxCatchUpTicks behind);
/// with it on it never runs faster than the time step, and the lost time is dropped.
/// </summary>
public static class ModelThread {
    /// <summary>Seconds of render time that one tick stands for at speed 1.</summary>
    public const float timeStepSeconds = 1f / 60f;
    private const int MaxCatchUpTicks = 30;
    private const int StopTimeoutMilliseconds = 5000;

    public static volatile Model model;
    public static volatile bool inMenu;
    public static volatile bool limitModelThread;

    private static volatile int speed = 1;
    // Ticks done per tick due over the last measured stretch of render time; 1 when the model
    // keeps up.
    private static volatile float keepUpRatio = 1f;
    private static volatile bool renderThreadReady;

    private static readonly ConcurrentQueue<Action> doQueue = new ConcurrentQueue<Action>();
    private static readonly ConcurrentQueue<Action> lateQueue = new ConcurrentQueue<Action>();
    private static readonly ConcurrentQueue<Action> startOfNextTickQueue = new ConcurrentQueue<Action>();
    private static readonly Dictionary<string, KeyedWork> pendingById = new Dictionary<string, KeyedWork>();
    private static readonly AutoResetEvent wake = new AutoResetEvent(false);
    private static readonly object clockLock = new object();
    private static double renderClock;

    // The thread that runs the model, from StartModel until its loop has ended.
    private static volatile Runner runner;

    [ThreadStatic]
    private static bool onModelThread;

    private class Runner {
        public Thread thread;
        public volatile bool stop;
        public volatile bool exited;
    }

    #region Handing work over
    /// <summary>
    /// Runs the work on the model thread, in order with other work handed over, before the next
    /// tick. On the model thread itself it runs at once, and so it does while a game is being set
    /// up before StartModel. With no game at all (after a game has stopped) the work waits, and the
    /// next game's start drops it: it was for a model that is gone.
    /// </summary>
    public static void Do(Action action) {
        if (action == null) {
            return;
        }
        if (RunsHere()) {
            RunSafely(action);
            return;
        }
        Enqueue(doQueue, action);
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
        if (RunsHere()) {
            RunSafely(action);
            return;
        }
        Enqueue(doQueue, KeyedWork.Replace(pendingById, id, action).Run);
    }

    /// <summary>
    /// Runs the work on the model thread after the work or tick that is running now has finished
    /// (and after the work already queued), but before the next tick. With no model thread
    /// running it runs at once.
    /// </summary>
    public static void DoLate(Action action) {
        if (action == null) {
            return;
        }
        if (!onModelThread && runner == null) {
            RunSafely(action);
            return;
        }
        Enqueue(lateQueue, action);
    }

    /// <summary>
    /// Runs the work on the model thread just before the model's next tick (not before an update
    /// while paused). With no model thread running it runs at once.
    /// </summary>
    public static void DoStartOfNextTick(Action action) {
        if (action == null) {
            return;
        }
        if (!onModelThread && runner == null) {
            RunSafely(action);
            return;
        }
        startOfNextTickQueue.Enqueue(action);
    }

    private static bool RunsHere() {
        return onModelThread || (runner == null && model != null);
    }

    private static void Enqueue(ConcurrentQueue<Action> queue, Action action) {
        queue.Enqueue(action);
        wake.Set();
    }

    private static void RunSafely(Action action) {
        try {
            action();
        }
        catch (Exception e) {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Runs the work that was in the queue when called. Work queued meanwhile waits for the next
    /// call, so work that queues itself again cannot hold the thread.
    /// </summary>
    private static void RunQueued(ConcurrentQueue<Action> queue) {
        int count = queue.Count;
        Action action;
        for (int i = 0; i < count && queue.TryDequeue(out action); i++) {
            RunSafely(action);
        }
    }

    private static void ClearQueues() {
        Action dropped;
        while (doQueue.TryDequeue(out dropped)) { }
        while (lateQueue.TryDequeue(out dropped)) { }
        while (startOfNextTickQueue.TryDequeue(out dropped)) { }
        lock (pendingById) {
            pendingById.Clear();
        }
    }
    #endregion

    #region Speed and pause
    /// <summary>
    /// The chosen game speed (1 is normal, more is fast forward): how much game time one tick
    /// stands for.
    /// </summary>
    public static int GetGameSpeed() {
        return speed;
    }

    /// <summary>
    /// The game speed as it turns out while the model runs: lower than GetGameSpeed when the
    /// model cannot keep up with its time step.
    /// </summary>
    public static float GetActualGameSpeed() {
        return speed * keepUpRatio;
    }

    public static void SetSpeed(int newSpeed) {
        speed = Math.Max(1, newSpeed);
    }

    /// <summary>
    /// The pause state is the model's own (it is saved with the game); with no model nothing is
    /// paused.
    /// </summary>
    public static bool IsPaused() {
        Model m = model;
        return m != null && m.isPaused;
    }

    public static void SetPaused(bool paused) {
        Model m = model;
        if (m != null) {
            m.isPaused = paused;
        }
    }

    /// <summary>
    /// Call on the model thread. Pauses or unpauses the model and refreshes the clock in the game
    /// bar, which no tick refreshes while paused.
    /// </summary>
    public static void TogglePausedModelThread() {
        Model m = model;
        if (m == null) {
            return;
        }
        m.isPaused = !m.isPaused;
        Backbone backbone = SingletonPrefab<Backbone>.instance;
        if (backbone != null && backbone.gameUI != null) {
            backbone.gameUI.gameBar.dateAndTimeControls.UpdateValuesModelThread();
        }
    }

    public static bool IsPausedOrInMenu() {
        return inMenu || IsPaused();
    }
    #endregion

    #region Starting and stopping
    /// <summary>
    /// Makes the model the one the thread runs. The speed goes back to normal, as the game bar
    /// of a new game starts at normal speed.
    /// </summary>
    public static void AssignNewModel(Model newModel) {
        model = newModel;
        speed = 1;
        keepUpRatio = 1f;
    }

    /// <summary>
    /// Starts a thread for the assigned model (stopping any thread that still runs). The thread
    /// runs handed-over work at once, but ticks only after SetRenderThreadReady.
    /// </summary>
    public static void StartModel() {
        StopExistingThreadIfAny();
        ClearQueues();
        renderThreadReady = false;
        keepUpRatio = 1f;
        Runner newRunner = new Runner();
        newRunner.thread = new Thread(Run);
        newRunner.thread.IsBackground = true;
        newRunner.thread.Name = "Model thread";
        runner = newRunner;
        newRunner.thread.Start(newRunner);
    }

    /// <summary>
    /// Called (on the model thread) once the render side has shown the game: from then on the
    /// model ticks.
    /// </summary>
    public static void SetRenderThreadReady() {
        renderThreadReady = true;
    }

    /// <summary>
    /// Asks the model thread to stop after the work or tick it is doing now. The returned routine
    /// is for a coroutine to yield on: it ends once the thread has stopped, and then the work the
    /// model handed to the render thread runs, the model is unassigned and the work still queued
    /// for it is dropped.
    /// </summary>
    public static IEnumerator StopCurrentModel() {
        Runner stopping = runner;
        if (stopping != null) {
            stopping.stop = true;
            wake.Set();
        }
        return WaitUntilStopped(stopping);
    }

    private static IEnumerator WaitUntilStopped(Runner stopping) {
        while (stopping != null && !stopping.exited) {
            yield return null;
        }
        // What the model handed over before it stopped runs while the model is still there.
        RenderThread.LateUpdate();
        model = null;
        renderThreadReady = false;
        ClearQueues();
    }

    /// <summary>
    /// Stops the model thread, if one runs, and waits for it here (a few seconds at most). The
    /// model stays assigned.
    /// </summary>
    public static void StopExistingThreadIfAny() {
        Runner stopping = runner;
        if (stopping == null) {
            return;
        }
        stopping.stop = true;
        wake.Set();
        if (Thread.CurrentThread == stopping.thread) {
            return;
        }
        if (!stopping.thread.Join(StopTimeoutMilliseconds)) {
            Debug.LogError("Error: The model thread did not stop within " + StopTimeoutMilliseconds + " ms.");
            if (runner == stopping) {
                runner = null;
            }
        }
    }
    #endregion

    #region Render clock
    /// <summary>Called by RenderThread.Update once a frame with the frame's time step.</summary>
    internal static void AdvanceRenderClock(float deltaTime) {
        lock (clockLock) {
            renderClock += deltaTime;
        }
        wake.Set();
    }

    private static double GetRenderClock() {
        lock (clockLock) {
            return renderClock;
        }
    }
    #endregion

    #region The thread
    private static void Run(object state) {
        Runner self = (Runner)state;
        onModelThread = true;
        double nextTick = GetRenderClock();
        double measureStart = nextTick;
        int measureTicks = 0;
        Stopwatch wallClock = Stopwatch.StartNew();
        double statsStart = 0;
        int statsTicks = 0;
        double statsTickSeconds = 0;
        try {
            while (!self.stop) {
                RunQueued(doQueue);
                RunQueued(lateQueue);
                if (self.stop) {
                    break;
                }

                Model m = model;
                double now = GetRenderClock();
                if (m == null || !renderThreadReady || inMenu) {
                    // Nothing is owed for the time spent here.
                    nextTick = now;
                    measureStart = now;
                    measureTicks = 0;
                    wake.WaitOne(10);
                    continue;
                }
                if (now < nextTick) {
                    wake.WaitOne(10);
                    continue;
                }

                double maxBehind = (limitModelThread ? 1 : MaxCatchUpTicks) * (double)timeStepSeconds;
                if (now - nextTick > maxBehind) {
                    nextTick = now - maxBehind;
                }
                nextTick += timeStepSeconds;

                if (m.isPaused) {
                    try {
                        m.UpdateWhilePaused();
                    }
                    catch (Exception e) {
                        Debug.LogException(new Exception("Error in Model.UpdateWhilePaused()", e));
                    }
                    RunQueued(lateQueue);
                    measureStart = now;
                    measureTicks = 0;
                    continue;
                }

                double tickStart = wallClock.Elapsed.TotalSeconds;
                RunQueued(startOfNextTickQueue);
                try {
                    m.Update();
                }
                catch (Exception e) {
                    Debug.LogException(new Exception("Error in Model.Update()", e));
                }
                RunQueued(lateQueue);
                double tickEnd = wallClock.Elapsed.TotalSeconds;

                measureTicks++;
                if (now - measureStart >= 0.5) {
                    float ratio = (float)(measureTicks * (double)timeStepSeconds / (now - measureStart));
                    keepUpRatio = Math.Min(ratio, 1f);
                    measureStart = now;
                    measureTicks = 0;
                }

                statsTicks++;
                statsTickSeconds += tickEnd - tickStart;
                if (tickEnd - statsStart >= 1) {
                    ReportStats((float)(statsTicks / (tickEnd - statsStart)), (float)(statsTickSeconds * 1000 / statsTicks));
                    statsStart = tickEnd;
                    statsTicks = 0;
                    statsTickSeconds = 0;
                }
            }
        }
        finally {
            self.exited = true;
            if (runner == self) {
                runner = null;
            }
        }
    }

    private static void ReportStats(float ticksPerSecond, float averageTickMilliseconds) {
        float gameSpeed = GetActualGameSpeed();
        RenderThread.Do(() => {
            Backbone backbone = SingletonPrefab<Backbone>.instance;
            if (backbone != null && backbone.diagnosticUI != null) {
                backbone.diagnosticUI.SetModelFPS(ticksPerSecond, gameSpeed, averageTickMilliseconds);
            }
        });
    }
    #endregion
}
