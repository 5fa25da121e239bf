using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A widget that lays out its children in a grid of equal cells through an engine
/// GridLayoutGroup, and whose size can follow its content through a ContentSizeFitter.
/// </summary>
public class GridLayoutWrapper : UIObject {
    public GridLayoutGroup grid;
    public ContentSizeFitter contentSizeFitter { get { return GetOrAdd<ContentSizeFitter>(); } }

    public override void CreateUI() {
        base.CreateUI();
        grid = GetOrAdd<GridLayoutGroup>();
        GetOrAdd<ContentSizeFitter>();
    }

    // The cell size in native-screen units.
    public virtual GridLayoutWrapper CellSize(float width, float height) {
        return CellSizeAlreadyScaled(ScaleXDimension(width), ScaleYDimension(height));
    }

    // Square cells.
    public virtual GridLayoutWrapper CellSize(float size) {
        return CellSize(size, size);
    }

    // The cell size in screen pixels.
    public virtual GridLayoutWrapper CellSizeAlreadyScaled(float width, float height) {
        grid.cellSize = new Vector2(width, height);
        return this;
    }

    // The gaps between cells, in screen pixels.
    public virtual GridLayoutWrapper Spacing(float x = 1f, float y = 1f) {
        grid.spacing = new Vector2(x, y);
        return this;
    }

    public virtual GridLayoutWrapper ChildAlignment(TextAnchor alignment) {
        grid.childAlignment = alignment;
        return this;
    }

    // A fixed number of columns or rows (the count is unused for a flexible grid).
    public virtual GridLayoutWrapper Contraint(GridLayoutGroup.Constraint constraint, int count) {
        grid.constraint = constraint;
        grid.constraintCount = count;
        return this;
    }

    public virtual GridLayoutWrapper Columns(int columns) {
        return Contraint(GridLayoutGroup.Constraint.FixedColumnCount, columns);
    }

    /// <summary>
    /// The given number of columns across the given width (native-screen units), with square
    /// cells as wide as fits: with 4 columns across 295, spacing 1 and no padding, cells of 73.
    /// </summary>
    public virtual GridLayoutWrapper ColumnsAndWidth(int columns, float width) {
        Width(width);
        Columns(columns);
        float cell = (ScaleXDimension(width) - grid.padding.horizontal - grid.spacing.x * (columns - 1)) / columns;
        return CellSizeAlreadyScaled(cell, cell);
    }

    // The widget keeps the size it is given rather than following its content.
    public virtual GridLayoutWrapper DisableContentSizeFitter() {
        contentSizeFitter.enabled = false;
        return this;
    }
}
