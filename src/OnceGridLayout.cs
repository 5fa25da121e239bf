using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A grid that places each child once, as it is added, in the next cell (left to right, then
/// down), and takes the height of the rows it holds, rather than being laid out again every
/// frame. The cell size, spacing, padding and column count are the GridLayoutWrapper's settings,
/// which its (disabled) GridLayoutGroup keeps. ResetLayout starts again from the first cell.
/// </summary>
public class OnceGridLayout : GridLayoutWrapper {
    int count;

    public override void CreateUI() {
        base.CreateUI();
        grid.enabled = false;
    }

    public virtual OnceGridLayout ResetLayout() {
        count = 0;
        SetHeight();
        return this;
    }

    // Puts the object under the grid, in the next cell, at the cell's size.
    public virtual OnceGridLayout AddUIObject(UIObject uiObject) {
        int columns = GetColumns();
        int column = count % columns, row = count / columns;
        var rt = uiObject.rectTransform;
        rt.SetParent(rectTransform, false);
        rt.anchorMin = new Vector2(0f, 1f);
        rt.anchorMax = new Vector2(0f, 1f);
        rt.pivot = new Vector2(0f, 1f);
        rt.sizeDelta = grid.cellSize;
        rt.anchoredPosition = new Vector2(grid.padding.left + column * (grid.cellSize.x + grid.spacing.x),
            -(grid.padding.top + row * (grid.cellSize.y + grid.spacing.y)));
        count++;
        SetHeight();
        return this;
    }

    // The height of the rows filled so far with the padding, in screen pixels.
    public float GetHeight() {
        int rows = (count + GetColumns() - 1) / GetColumns();
        if (rows == 0) { return grid.padding.vertical; }
        return grid.padding.vertical + rows * grid.cellSize.y + (rows - 1) * grid.spacing.y;
    }

    // The fixed column count, or as many cells as fit across the grid's width.
    int GetColumns() {
        if (grid.constraint == GridLayoutGroup.Constraint.FixedColumnCount) { return grid.constraintCount; }
        float room = rectTransform.rect.width - grid.padding.horizontal + grid.spacing.x;
        return Mathf.Max(1, Mathf.FloorToInt(room / (grid.cellSize.x + grid.spacing.x)));
    }

    void SetHeight() {
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, GetHeight());
    }
}
