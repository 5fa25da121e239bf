using System.Collections.Generic;

/// <summary>
/// A dictionary whose indexer never misses: reading a key that isn't there adds it with a new V
/// and returns that, so dict[key].Add(x) works on a fresh key; a null key reads as a new, unstored
/// V (SS asks for the strings of a language that may not be chosen yet). Serialises as a plain
/// dictionary.
/// </summary>
public class AutoDictionary<K, V> : Dictionary<K, V> where V : new() {
    public new V this[K key] {
        get {
            V value;
            if (key == null) {
                return new V();
            }
            if (!TryGetValue(key, out value)) {
                value = new V();
                Add(key, value);
            }
            return value;
        }
        set {
            base[key] = value;
        }
    }
}
