// Stand-in for the engine's coroutines and yield instructions: a coroutine steps its IEnumerator
// once a frame after Update, and waits on WaitForSeconds, WaitForEndOfFrame, another Coroutine,
// a nested IEnumerator, a CustomYieldInstruction or an AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        Func<bool> waiting;
        internal bool endOfFrame;
        internal string methodName;
        internal int steppedFrame = -1, steppedEndFrame = -1;
        public bool finished { get; private set; }

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Runs(IEnumerator routine) { return stack.Contains(routine); }

        internal void Stop() {
            finished = true;
            stack.Clear();
            owner.coroutines.Remove(this);
        }

        internal bool IsWaiting() { return waiting != null && waiting(); }

        // Runs the coroutine on to its next yield.
        internal void Step() {
            steppedFrame = Time.frameCount;
            if (Engine.inEndOfFrame) { steppedEndFrame = Time.frameCount; }
            waiting = null;
            endOfFrame = false;
            while (!finished && stack.Count > 0) {
                var top = stack.Peek();
                bool more;
                try {
                    more = top.MoveNext();
                }
                catch (Exception e) {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (finished) {
                    // It was stopped while it ran.
                    return;
                }
                if (!more) {
                    stack.Pop();
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) {
                    stack.Push(nested);
                    continue;
                }
                if (y is WaitForSeconds w) {
                    float until = Time.time + w.seconds;
                    waiting = () => Time.time < until;
                }
                else if (y is WaitForEndOfFrame) {
                    endOfFrame = true;
                }
                else if (y is Coroutine other) {
                    waiting = () => !other.finished;
                }
                else if (y is CustomYieldInstruction custom) {
                    waiting = () => custom.keepWaiting;
                }
                else if (y is AsyncOperation op) {
                    waiting = () => !op.isDone;
                }
                return;
            }
            if (!finished) { Stop(); }
        }
    }

    public class AsyncOperation : YieldInstruction {
        public virtual bool isDone { get; internal set; }
        /// <summary>
        /// Unity reports fractional progress while an operation runs; here progress only jumps from
        /// 0 to 1 when isDone is set.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
    }
}
