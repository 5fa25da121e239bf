// The engine stand-in's frame loop, which a host calls in place of the Unity player: each frame
// advances Time by a fixed step, starts new behaviours, sends Update, steps coroutines, sends
// LateUpdate, runs end-of-frame coroutines and destroys what was destroyed during the frame.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace UnityEngine {
    public static class Engine {
        public const float FixedStep = 1f / 60f;
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<KeyValuePair<Object, float>> toDestroy = new List<KeyValuePair<Object, float>>();
        internal static readonly List<Action> frameCallbacks = new List<Action>();
        static readonly Stopwatch clock = Stopwatch.StartNew();

        /// <summary>When set, Run sleeps so that frames follow the wall clock at the fixed step.</summary>
        public static bool realTimePacing;
        internal static bool quitRequested, inEndOfFrame;
        internal static int mainThreadId = Environment.CurrentManagedThreadId;

        internal static float realtime { get { return (float)clock.Elapsed.TotalSeconds; } }

        internal static void ScheduleDestroy(Object obj, float at) {
            lock (toDestroy) { toDestroy.Add(new KeyValuePair<Object, float>(obj, at)); }
        }

        /// <summary>Runs one frame.</summary>
        public static void Frame() {
            mainThreadId = Environment.CurrentManagedThreadId;
            Time.frameCount++;
            Time.deltaTime = FixedStep;
            Time.time += FixedStep;

            foreach (var b in Live()) {
                if (!b.started && b.isActiveAndEnabled) {
                    b.started = true;
                    if (b.Message("Start") is System.Collections.IEnumerator routine && b is MonoBehaviour mb) { mb.StartCoroutine(routine); }
                }
            }
            foreach (var b in Live()) {
                if (b.started && b.isActiveAndEnabled) { b.Message("Update"); }
            }
            foreach (var cb in frameCallbacks.ToArray()) { cb(); }
            StepCoroutines(false);
            foreach (var b in Live()) {
                if (b.started && b.isActiveAndEnabled) { b.Message("LateUpdate"); }
            }
            StepCoroutines(true);
            DestroyDue();
        }

        /// <summary>Runs frames until Application.Quit is called (or maxFrames have run, where given),
        /// then sends OnApplicationQuit. Returns whether the application quit.</summary>
        public static bool Run(int maxFrames = -1) {
            quitRequested = false;
            for (int n = 0; !quitRequested && (maxFrames < 0 || n < maxFrames); n++) {
                var start = realtime;
                Frame();
                if (realTimePacing) {
                    var left = FixedStep - (realtime - start);
                    if (left > 0) { System.Threading.Thread.Sleep(TimeSpan.FromSeconds(left)); }
                }
            }
            if (quitRequested) {
                foreach (var b in Live()) {
                    if (b.isActiveAndEnabled) { b.Message("OnApplicationQuit"); }
                }
            }
            return quitRequested;
        }

        /// <summary>Runs frames until the condition holds or maxFrames have run; returns the condition.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames) {
            for (int n = 0; n < maxFrames && !condition() && !quitRequested; n++) { Frame(); }
            return condition();
        }

        /// <summary>Ends the running application (its behaviours get OnApplicationQuit) and destroys
        /// every object of the scene, for a new start in the same process.</summary>
        public static void Reset() {
            foreach (var b in Live()) {
                if (b.isActiveAndEnabled) { b.Message("OnApplicationQuit"); }
            }
            foreach (var root in roots.ToArray()) { root.DestroyNow(); }
            roots.Clear();
            behaviours.Clear();
            frameCallbacks.Clear();
            lock (toDestroy) { toDestroy.Clear(); }
            quitRequested = false;
            Time.time = 0f;
        }

        static IEnumerable<Behaviour> Live() {
            return behaviours.ToArray().Where(b => !b.destroyed);
        }

        static void StepCoroutines(bool endOfFrame) {
            inEndOfFrame = endOfFrame;
            foreach (var mb in Live().OfType<MonoBehaviour>().Where(mb => mb.coroutines.Count > 0).ToArray()) {
                foreach (var c in mb.coroutines.ToArray()) {
                    if (c.finished || mb.destroyed || c.endOfFrame != endOfFrame || c.IsWaiting()) { continue; }
                    if ((endOfFrame ? c.steppedEndFrame : c.steppedFrame) == Time.frameCount) { continue; }
                    c.Step();
                }
            }
            inEndOfFrame = false;
        }

        static void DestroyDue() {
            List<Object> due;
            lock (toDestroy) {
                due = toDestroy.Where(p => p.Value <= Time.time).Select(p => p.Key).ToList();
                toDestroy.RemoveAll(p => p.Value <= Time.time);
            }
            foreach (var o in due) { o.DestroyNow(); }
        }
    }
}
