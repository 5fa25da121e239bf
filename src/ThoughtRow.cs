using TMPro;
using UnityEngine;

/// <summary>
/// One row of the prestige window's recent thoughts: a summarised thought (the total it gave,
/// the thought and how many guests had it) on a background that the list stripes.
/// </summary>
public class ThoughtRow : LayoutPanel {
    TextWrapper text;
    Data data;

    /// <summary>
    /// A row's content; rows sort by order (the list gives the negated total, so the best
    /// thoughts come first), then by text.
    /// </summary>
    public class Data : System.IComparable<Data>, System.IEquatable<Data> {
        public string text;
        public int order;

        public Data(string text, int order) {
            this.text = text;
            this.order = order;
        }

        public int CompareTo(Data other) {
            if (other == null) {
                return 1;
            }
            int c = order.CompareTo(other.order);
            return c != 0 ? c : string.CompareOrdinal(text, other.text);
        }

        public bool Equals(Data other) {
            return other != null && order == other.order && text == other.text;
        }

        public override bool Equals(object obj) {
            return Equals(obj as Data);
        }

        public override int GetHashCode() {
            return (text != null ? text.GetHashCode() : 0) * 31 + order;
        }
    }

    public override void CreateUI() {
        base.CreateUI();
        Horizontal().DisableChildForceExpandHeight().ChildAlignment(TextAnchor.MiddleLeft);
        Add(out text).Alignment(TextAlignmentOptions.MidlineLeft).Margin(20f, 20f, 6f, 6f).FlexibleWidth().Finish();
        contentSizeFitter.verticalFit = UnityEngine.UI.ContentSizeFitter.FitMode.PreferredSize;
    }

    public override void Style() {
        base.Style();
    }

    // The row's background colour.
    public ThoughtRow Color(Color color) {
        if (background != null) {
            background.color = color;
        }
        return this;
    }

    public void SetData(Data d) {
        if (data != null && data.Equals(d)) {
            return;
        }
        data = d;
        text.Text(d.text);
    }

    // Called when the row goes back to the pool: the next SetData always shows its data.
    public void PostDismiss() {
        data = null;
        text.Text(string.Empty);
    }
}
