using System.Collections.Generic;

/// <summary>
/// Reusable hash sets, so hot paths don't allocate a new one each time. Safe to use from any
/// thread. A set handed back is cleared and may be handed out again, so it mustn't be used
/// afterwards.
/// </summary>
public static class HashSetPool<T> {
    private static readonly Stack<HashSet<T>> pool = new Stack<HashSet<T>>();

    /// <summary>
    /// An empty set, from the pool when there is one.
    /// </summary>
    public static HashSet<T> GetHashSet() {
        lock (pool) {
            if (pool.Count > 0) {
                return pool.Pop();
            }
        }
        return new HashSet<T>();
    }

    public static void ReturnToHashSetPool(HashSet<T> set) {
        if (set == null) {
            return;
        }
        set.Clear();
        lock (pool) {
            pool.Push(set);
        }
    }
}
