using System;
using System.Collections.Generic;

/// <summary>
/// Keeps objects that are no longer shown so they can be handed out again instead of being built
/// anew; new ones are made with the create function. The caller hides, shows and reparents them.
/// </summary>
public class ObjectPool<T> {
    private readonly Stack<T> unused = new Stack<T>();
    private readonly Func<T> create;

    public ObjectPool(Func<T> create) {
        this.create = create;
    }

    public T GetInstance() {
        return unused.Count > 0 ? unused.Pop() : create();
    }

    public void ReturnToPool(T o) {
        unused.Push(o);
    }
}
