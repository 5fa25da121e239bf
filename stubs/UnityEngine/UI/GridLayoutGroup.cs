// Stand-in for UnityEngine.UI.GridLayoutGroup: holds its cell size, spacing and row or column
// constraint; no layout pass runs here.
namespace UnityEngine.UI {
    public class GridLayoutGroup : LayoutGroup {
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }

        int _constraintCount = 2;

        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
        public Constraint constraint { get; set; }
        // At least one row or column.
        public int constraintCount { get { return _constraintCount; } set { _constraintCount = Mathf.Max(1, value); } }

        public override void CalculateLayoutInputHorizontal() { }
        public override void CalculateLayoutInputVertical() { }
        public override void SetLayoutHorizontal() { }
        public override void SetLayoutVertical() { }
    }
}
