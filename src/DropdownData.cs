/// <summary>
/// One choice of a dropdown: the id the game stores (or its number, for numbered choices), the
/// text shown for it, and optionally the font to show it in and any object the caller wants back
/// when it is picked. Choices are matched by id.
/// </summary>
public class DropdownData {
    public readonly string id;
    // The id read as a number: the number given, or the id's value when it is a whole number.
    public readonly int number;
    public readonly string text;
    public readonly string font;
    public readonly object context;

    public DropdownData(string id, string text) : this(id, text, null, null) { }

    public DropdownData(string id, string text, string font) : this(id, text, font, null) { }

    public DropdownData(string id, string text, object context) : this(id, text, null, context) { }

    public DropdownData(int number, string text, object context = null) : this(number.ToString(), text, null, context) { }

    DropdownData(string id, string text, string font, object context) {
        this.id = id;
        this.text = text;
        this.font = font;
        this.context = context;
        int n;
        number = id != null && int.TryParse(id, out n) ? n : 0;
    }

    public override string ToString() {
        return id + ": " + text;
    }
}
