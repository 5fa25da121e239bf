using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A set of style values that widgets read while they are built (style.fontSize,
/// style.buttonColorBlock...). A style holds only the values that were set on it; UIKit's style
/// stack merges the open styles, the inner ones over the outer ones, and a value that no open style
/// sets reads as its default.
/// </summary>
public class UIStyle {
    readonly Dictionary<string, object> values = new Dictionary<string, object>();

    public UIStyle() { }

    // The values of outer with those of inner over them.
    public UIStyle(UIStyle outer, UIStyle inner) {
        if (outer != null) {
            foreach (var kv in outer.values) { values[kv.Key] = kv.Value; }
        }
        if (inner != null) {
            foreach (var kv in inner.values) { values[kv.Key] = kv.Value; }
        }
    }

    T Get<T>(T defaultValue, [CallerMemberName] string name = null) {
        object v;
        return values.TryGetValue(name, out v) ? (T)v : defaultValue;
    }

    void Set(object value, [CallerMemberName] string name = null) {
        values[name] = value;
    }

    static ColorBlock Block(Color normal, Color highlighted, Color pressed, Color disabled) {
        var block = ColorBlock.defaultColorBlock;
        block.normalColor = normal;
        block.highlightedColor = highlighted;
        block.pressedColor = pressed;
        block.selectedColor = highlighted;
        block.disabledColor = disabled;
        return block;
    }

    // Text.
    public float fontSize { get { return Get(20f); } set { Set(value); } }
    public Color fontColor { get { return Get(Color.white); } set { Set(value); } }
    // Text colours by state; some widgets also use pressed and highlighted for other states of
    // their text (bad and good values, say).
    public ColorBlock fontColorBlock {
        get { return Get(Block(Color.white, new Color(0.85f, 0.95f, 1f), new Color(0.7f, 0.7f, 0.7f), new Color(1f, 1f, 1f, 0.4f))); }
        set { Set(value); }
    }
    public bool allCaps { get { return Get(false); } set { Set(value); } }
    // The text shrinks to fit its rectangle.
    public bool bestFit { get { return Get(false); } set { Set(value); } }
    public bool wordWrap { get { return Get(true); } set { Set(value); } }

    // Backgrounds, buttons and icons.
    public Color backgroundColor { get { return Get(new Color(0.11f, 0.16f, 0.22f, 0.95f)); } set { Set(value); } }
    public ColorBlock buttonColorBlock {
        get { return Get(Block(new Color(0.16f, 0.24f, 0.32f), new Color(0.22f, 0.33f, 0.44f), new Color(0.1f, 0.16f, 0.22f), new Color(0.16f, 0.24f, 0.32f, 0.5f))); }
        set { Set(value); }
    }
    public ColorBlock iconColorBlock {
        get { return Get(Block(Color.white, new Color(0.85f, 0.95f, 1f), new Color(0.7f, 0.7f, 0.7f), new Color(1f, 1f, 1f, 0.4f))); }
        set { Set(value); }
    }
    // The colour of a toggle that is on, and of filled bars.
    public Color toggleOnColor { get { return Get(new Color(0.2f, 0.6f, 0.8f)); } set { Set(value); } }
}
