using System.Collections.Generic;

/// <summary>
/// A dictionary of plain values whose indexer never misses: reading a key that isn't there adds it
/// with the default value (0, false...) and returns that, so dict[key] += x works on a fresh key.
/// Serialises as a plain dictionary.
/// </summary>
public class AutoPrimitiveDictionary<K, V> : Dictionary<K, V> {
    public new V this[K key] {
        get {
            V value;
            if (!TryGetValue(key, out value)) {
                value = default(V);
                Add(key, value);
            }
            return value;
        }
        set {
            base[key] = value;
        }
    }
}
