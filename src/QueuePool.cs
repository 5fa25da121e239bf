using System.Collections.Generic;

/// <summary>
/// Reusable queues, so hot paths don't allocate a new one each time. Safe to use from any thread.
/// A queue handed back is cleared and may be handed out again, so it mustn't be used afterwards.
/// </summary>
public static class QueuePool<T> {
    private static readonly Stack<Queue<T>> pool = new Stack<Queue<T>>();

    /// <summary>
    /// An empty queue, from the pool when there is one.
    /// </summary>
    public static Queue<T> GetQueue() {
        lock (pool) {
            if (pool.Count > 0) {
                return pool.Pop();
            }
        }
        return new Queue<T>();
    }

    public static void ReturnToQueuePool(Queue<T> queue) {
        if (queue == null) {
            return;
        }
        queue.Clear();
        lock (pool) {
            pool.Push(queue);
        }
    }
}
