using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A job that runs as a coroutine on the main thread, for work that has to wait on the engine
/// (such as a web request for a file). Its routine is given a callback for its result, a
/// callback for errors and its input. The job has finished when the routine ends; an error
/// thrown by the routine goes to the error callback and ends the job.
/// </summary>
public class CoroutineJob<T> {
    private readonly Func<Action<T>, Action<Exception>, object, IEnumerator> function;
    private readonly Action<Exception> onException;
    private readonly object input;
    private bool aborted;

    internal bool finished;
    internal bool hasResult;
    internal T result;

    private CoroutineJob(Func<Action<T>, Action<Exception>, object, IEnumerator> function, Action<Exception> onException, object input) {
        this.function = function;
        this.onException = onException;
        this.input = input;
    }

    public static CoroutineJob<T> Create(Func<Action<T>, Action<Exception>, object, IEnumerator> function, Action<Exception> onException, object input) {
        return new CoroutineJob<T>(function, onException, input);
    }

    /// <summary>The routine to start as a coroutine.</summary>
    internal IEnumerator Run() {
        IEnumerator routine = null;
        try {
            routine = function(Finish, ReportException, input);
        }
        catch (Exception e) {
            ReportException(e);
        }
        if (routine != null) {
            yield return Guard(routine);
        }
        finished = true;
    }

    private void Finish(T value) {
        result = value;
        hasResult = true;
    }

    private void ReportException(Exception e) {
        if (onException != null) {
            onException(e);
        }
        else {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Steps the routine (and the routines it yields) so that an error it throws is reported
    /// instead of ending the coroutine before the job is marked finished.
    /// </summary>
    private IEnumerator Guard(IEnumerator routine) {
        while (!aborted) {
            object current;
            try {
                if (!routine.MoveNext()) {
                    yield break;
                }
                current = routine.Current;
            }
            catch (Exception e) {
                aborted = true;
                ReportException(e);
                yield break;
            }
            IEnumerator nested = current as IEnumerator;
            if (nested != null && !(current is CustomYieldInstruction)) {
                yield return Guard(nested);
            }
            else {
                yield return current;
            }
        }
    }
}
