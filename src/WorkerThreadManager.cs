using System;
using System.Collections.Concurrent;
using System.Threading;
using Debug = UnityEngine.Debug;

/// <summary>
/// The worker threads that jobs handed to the thread pool (Job.DoOnThreadPool,
/// JobSet.DoJobsOnThreadPool) run on. They take jobs from one shared queue, first queued first
/// taken, and run several at a time. Creating the manager starts the threads: one fewer than
/// the processors, at least one, and at most Parameters' maxThreads where that is set. A job
/// handed over before any manager exists starts the threads itself.
/// </summary>
public class WorkerThreadManager {
    private static readonly BlockingCollection<Action> jobs = new BlockingCollection<Action>(new ConcurrentQueue<Action>());
    private static readonly object threadsLock = new object();
    private static int threadCount;

    public WorkerThreadManager() {
        StartThreads(GetThreadCountFromParameters());
    }

    internal static void Queue(Action job) {
        if (threadCount == 0) {
            StartThreads(GetDefaultThreadCount());
        }
        jobs.Add(job);
    }

    private static int GetDefaultThreadCount() {
        return Math.Max(1, Environment.ProcessorCount - 1);
    }

    private static int GetThreadCountFromParameters() {
        int count = GetDefaultThreadCount();
        Backbone backbone = SingletonPrefab<Backbone>.instance;
        if (backbone != null && backbone.store != null && backbone.store.parameters != null && backbone.store.parameters.maxThreads > 0) {
            count = Math.Min(count, backbone.store.parameters.maxThreads);
        }
        return count;
    }

    private static void StartThreads(int count) {
        lock (threadsLock) {
            while (threadCount < count) {
                Thread thread = new Thread(Run);
                thread.IsBackground = true;
                thread.Name = "Worker thread " + threadCount;
                thread.Start();
                threadCount++;
            }
        }
    }

    private static void Run() {
        foreach (Action job in jobs.GetConsumingEnumerable()) {
            try {
                job();
            }
            catch (Exception e) {
                Debug.LogException(e);
            }
        }
    }
}
