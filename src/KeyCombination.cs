using UnityEngine;

/// <summary>
/// A key binding: the key, and the modifier that must be held with it (Control.SHIFT,
/// Control.CONTROL or Control.COMMAND), or null for none. Saved with the settings as JSON.
/// </summary>
public class KeyCombination {
    public KeyCode key;
    public string mod;

    public KeyCombination(KeyCode key, string mod = null) {
        this.key = key;
        this.mod = mod;
    }
}
