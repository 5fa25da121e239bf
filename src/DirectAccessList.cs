using System;

/// <summary>
/// A growable list that hands out its backing array, so mesh buffers can be filled and copied in
/// place (including through pointers) without copying. Only the first Count items are in use; the
/// array may be longer.
/// </summary>
public class DirectAccessList<T> {
    private T[] items;

    public int Count { get; private set; }

    public DirectAccessList(int capacity) {
        items = new T[Math.Max(1, capacity)];
    }

    public T this[int index] {
        get { return items[index]; }
        set { items[index] = value; }
    }

    /// <summary>
    /// The backing array itself. It is replaced when the list grows, so get it again after adding.
    /// </summary>
    public T[] GetUnderlyingArray() {
        return items;
    }

    /// <summary>
    /// Empties the list and makes sure the array holds at least capacity items, for a caller that
    /// then writes into the array and sets the count with ManuallySetCount.
    /// </summary>
    public void ClearAndEnsureAtLeast(int capacity) {
        Count = 0;
        EnsureCapacity(capacity);
    }

    /// <summary>
    /// Sets how many items are in use after writing into the array directly; the array grows if
    /// it is shorter.
    /// </summary>
    public void ManuallySetCount(int count) {
        EnsureCapacity(count);
        Count = count;
    }

    /// <summary>
    /// Appends count copies of value.
    /// </summary>
    public void AddMany(T value, int count) {
        EnsureCapacity(Count + count);
        for (int i = 0; i < count; i++) {
            items[Count + i] = value;
        }
        Count += count;
    }

    private void EnsureCapacity(int capacity) {
        if (items.Length < capacity) {
            T[] bigger = new T[Math.Max(capacity, items.Length * 2)];
            Array.Copy(items, bigger, items.Length);
            items = bigger;
        }
    }
}
