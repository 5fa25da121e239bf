using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Jobs that run on the worker threads side by side, with their results read back on the main
/// thread in the order the jobs were added, whatever order they finish in. Either all results
/// at once (WaitUntilFinished, GetResults) or one by one (HasResults, WaitUntilNextResult,
/// GetNextResult).
/// </summary>
public class JobSet<T> {
    private readonly List<Job<T>> jobs = new List<Job<T>>();
    private int nextResult;

    public void Add(Job<T> job) {
        jobs.Add(job);
    }

    public void DoJobsOnThreadPool() {
        foreach (Job<T> job in jobs) {
            job.DoOnThreadPool();
        }
    }

    /// <summary>
    /// A routine to run as a coroutine: hands the jobs over in order, never more than
    /// maxJobsAtOnce of them unfinished at a time, so the first results come early.
    /// </summary>
    public IEnumerator DoJobsOnThreadPoolSlow(int maxJobsAtOnce) {
        maxJobsAtOnce = Math.Max(1, maxJobsAtOnce);
        int next = 0;
        while (next < jobs.Count) {
            while (next < jobs.Count && CountRunning() < maxJobsAtOnce) {
                jobs[next].DoOnThreadPool();
                next++;
            }
            if (next < jobs.Count) {
                yield return null;
            }
        }
    }

    private int CountRunning() {
        int running = 0;
        foreach (Job<T> job in jobs) {
            if (job.isStarted && !job.complete) {
                running++;
            }
        }
        return running;
    }

    /// <summary>For a coroutine to yield on: ends once every job has run.</summary>
    public IEnumerator WaitUntilFinished() {
        while (!IsFinished()) {
            yield return null;
        }
    }

    private bool IsFinished() {
        foreach (Job<T> job in jobs) {
            if (!job.complete) {
                return false;
            }
        }
        return true;
    }

    /// <summary>The results of the jobs that have run without an error, in the order the jobs were added.</summary>
    public List<T> GetResults() {
        List<T> results = new List<T>(jobs.Count);
        foreach (Job<T> job in jobs) {
            if (job.complete && !job.failed) {
                results.Add(job.result);
            }
        }
        return results;
    }

    /// <summary>Whether a result is still to be read with GetNextResult.</summary>
    public bool HasResults() {
        return nextResult < jobs.Count;
    }

    /// <summary>For a coroutine to yield on: ends once the job of the next result has run.</summary>
    public IEnumerator WaitUntilNextResult() {
        while (nextResult < jobs.Count && !jobs[nextResult].complete) {
            yield return null;
        }
    }

    /// <summary>
    /// The result of the next job in the order they were added, and moves on to the one after.
    /// A job that failed gives the default value (null).
    /// </summary>
    public T GetNextResult() {
        if (nextResult >= jobs.Count) {
            return default(T);
        }
        Job<T> job = jobs[nextResult];
        nextResult++;
        return job.complete && !job.failed ? job.result : default(T);
    }
}
