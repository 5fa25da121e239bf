using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Coroutine jobs that run side by side, each on a coroutine of its own (on the Backbone), with
/// their results read back in the order the jobs were added. Starting them yields a frame after
/// every yieldEveryX jobs (0: starts them all in one go).
/// </summary>
public class CoroutineJobSet<T> {
    public int yieldEveryX;

    private readonly List<CoroutineJob<T>> jobs = new List<CoroutineJob<T>>();

    public void Add(CoroutineJob<T> job) {
        jobs.Add(job);
    }

    /// <summary>For a coroutine to yield on: ends once every job has been started.</summary>
    public IEnumerator DoJobsOnSeparateCoroutines() {
        MonoBehaviour host = SingletonPrefab<Backbone>.instance;
        int started = 0;
        foreach (CoroutineJob<T> job in jobs) {
            host.StartCoroutine(job.Run());
            started++;
            if (yieldEveryX > 0 && started % yieldEveryX == 0 && started < jobs.Count) {
                yield return null;
            }
        }
    }

    /// <summary>For a coroutine to yield on: ends once every job has finished.</summary>
    public IEnumerator WaitUntilFinished() {
        while (!IsFinished()) {
            yield return null;
        }
    }

    private bool IsFinished() {
        foreach (CoroutineJob<T> job in jobs) {
            if (!job.finished) {
                return false;
            }
        }
        return true;
    }

    /// <summary>The results that the jobs gave, in the order the jobs were added; a job that gave none is left out.</summary>
    public List<T> GetResults() {
        List<T> results = new List<T>(jobs.Count);
        foreach (CoroutineJob<T> job in jobs) {
            if (job.hasResult) {
                results.Add(job.result);
            }
        }
        return results;
    }
}
