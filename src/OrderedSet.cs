using System.Collections.Generic;

/// <summary>
/// A set that remembers the order items were added in. Adding and removing are quick, and the
/// items can be read in order through the linked list.
/// </summary>
public class OrderedSet<T> {
    private readonly Dictionary<T, LinkedListNode<T>> nodes = new Dictionary<T, LinkedListNode<T>>();
    private readonly LinkedList<T> list = new LinkedList<T>();

    /// <summary>
    /// Adds the item at the end; false when it is already in the set, which leaves it where it was.
    /// </summary>
    public bool Add(T item) {
        if (nodes.ContainsKey(item)) {
            return false;
        }
        nodes.Add(item, list.AddLast(item));
        return true;
    }

    public bool Remove(T item) {
        LinkedListNode<T> node;
        if (!nodes.TryGetValue(item, out node)) {
            return false;
        }
        nodes.Remove(item);
        list.Remove(node);
        return true;
    }

    /// <summary>
    /// The items in the order they were added. This is the set's own list, not a copy.
    /// </summary>
    public LinkedList<T> GetLinkedList() {
        return list;
    }
}
