using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;

/// <summary>
/// Times labelled stretches of work on any thread. A stretch runs from StartProfile to
/// StopProfile with the same label on the same thread. While profile is off, each stretch is
/// logged as it ends; while it is on (F7 in the diagnostics overlay) the times are only added up,
/// and FinishProfile logs the totals, per call and per counted frame.
/// </summary>
public static class ThreadProfiler {
    /// <summary>
    /// Whether a profiling session is running.
    /// </summary>
    public static volatile bool profile;
    /// <summary>
    /// Frames counted during the session, for the per-frame figures.
    /// </summary>
    public static int frames;
    /// <summary>
    /// Set on the render thread to ask for profiling to be toggled from there (F8); whoever acts on
    /// it clears it.
    /// </summary>
    public static volatile bool toggleProfileFromRender;

    private class Totals {
        public double milliseconds;
        public int calls;
    }

    private static readonly object profileLock = new object();
    private static readonly Stopwatch clock = new Stopwatch();
    private static readonly Dictionary<string, double> startedAt = new Dictionary<string, double>();
    private static readonly Dictionary<string, Totals> totals = new Dictionary<string, Totals>();

    /// <summary>
    /// Starts the clock, forgetting any stretches and totals from before.
    /// </summary>
    public static void Init() {
        lock (profileLock) {
            startedAt.Clear();
            totals.Clear();
            frames = 0;
            clock.Restart();
        }
    }

    public static void StartProfile(string label) {
        lock (profileLock) {
            EnsureRunning();
            startedAt[Key(label)] = clock.Elapsed.TotalMilliseconds;
        }
    }

    /// <summary>
    /// Ends the stretch started with the same label on this thread; a label that wasn't started is
    /// ignored.
    /// </summary>
    public static void StopProfile(string label) {
        double milliseconds;
        lock (profileLock) {
            EnsureRunning();
            string key = Key(label);
            double start;
            if (!startedAt.TryGetValue(key, out start)) {
                return;
            }
            startedAt.Remove(key);
            milliseconds = clock.Elapsed.TotalMilliseconds - start;
            Totals t;
            if (!totals.TryGetValue(label, out t)) {
                t = new Totals();
                totals[label] = t;
            }
            t.milliseconds += milliseconds;
            t.calls++;
        }
        if (!profile) {
            UnityEngine.Debug.Log("{0}: {1}ms".Insert(label, milliseconds.ToString("0.0")));
        }
    }

    /// <summary>
    /// Logs the totals gathered so far, longest first.
    /// </summary>
    public static void FinishProfile() {
        var report = new StringBuilder("Profile over " + frames + " frames:");
        lock (profileLock) {
            var labels = new List<string>(totals.Keys);
            labels.Sort((a, b) => totals[b].milliseconds.CompareTo(totals[a].milliseconds));
            foreach (string label in labels) {
                Totals t = totals[label];
                report.Append("\n{0}: {1}ms in {2} calls, {3}ms per call, {4}ms per frame".Insert(
                    label,
                    t.milliseconds.ToString("0.0"),
                    t.calls,
                    (t.milliseconds / t.calls).ToString("0.000"),
                    (frames > 0 ? t.milliseconds / frames : 0).ToString("0.000")));
            }
        }
        UnityEngine.Debug.Log(report.ToString());
    }

    /// <summary>
    /// Forgets the totals and the frame count, ready for a new session.
    /// </summary>
    public static void ClearAllProfileDiagnostics() {
        lock (profileLock) {
            totals.Clear();
            frames = 0;
        }
    }

    private static void EnsureRunning() {
        if (!clock.IsRunning) {
            clock.Start();
        }
    }

    private static string Key(string label) {
        return Thread.CurrentThread.ManagedThreadId + ":" + label;
    }
}
