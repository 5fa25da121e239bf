using System;
using System.Threading;
using Debug = UnityEngine.Debug;

/// <summary>
/// A function to run on a worker thread (see WorkerThreadManager). complete turns true once it
/// has run; result then holds what it returned. A function that throws is logged and leaves
/// result at its default.
/// </summary>
public class Job<T> {
    private readonly Func<T> function;
    private T _result;
    private volatile bool _complete;
    private volatile bool _failed;
    private int started;

    private Job(Func<T> function) {
        this.function = function;
    }

    public static Job<T> Create(Func<T> function) {
        return new Job<T>(function);
    }

    public bool complete {
        get { return _complete; }
    }

    public T result {
        get { return _result; }
    }

    internal bool failed {
        get { return _failed; }
    }

    internal bool isStarted {
        get { return Volatile.Read(ref started) != 0; }
    }

    /// <summary>Hands the job to the worker threads; a job runs once, however often this is called.</summary>
    public void DoOnThreadPool() {
        if (Interlocked.Exchange(ref started, 1) != 0) {
            return;
        }
        WorkerThreadManager.Queue(Run);
    }

    private void Run() {
        try {
            _result = function();
        }
        catch (Exception e) {
            _failed = true;
            Debug.LogException(e);
        }
        finally {
            _complete = true;
        }
    }
}
