using System.Collections.Generic;

/// <summary>
/// Reusable lists, so hot paths don't allocate a new one each time. Safe to use from any thread.
/// A list handed back is cleared and may be handed out again, so it mustn't be used afterwards.
/// </summary>
public static class ListPool<T> {
    private static readonly Stack<List<T>> pool = new Stack<List<T>>();

    /// <summary>
    /// An empty list, from the pool when there is one.
    /// </summary>
    public static List<T> GetList() {
        lock (pool) {
            if (pool.Count > 0) {
                return pool.Pop();
            }
        }
        return new List<T>();
    }

    public static void ReturnToListPool(List<T> list) {
        if (list == null) {
            return;
        }
        list.Clear();
        lock (pool) {
            pool.Push(list);
        }
    }
}
