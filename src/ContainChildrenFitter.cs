using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Resizes itself to the extent of its children's offsets on the selected axes.
/// </summary>
public class ContainChildrenFitter : LayoutGroup
{
    public enum Mode
	{
		Width,
		Height,
		Both
	}
	
	public Mode mode = Mode.Both;
	
	public override void SetLayoutHorizontal()
	{
		if (mode == Mode.Height)
			return;

		float? minX = null;
		float? maxX = null;
        // GetComponentsInChildren includes this object's own RectTransform and all descendants,
        // while the vertical pass below looks only at direct children.
        foreach (var child in GetComponentsInChildren<RectTransform>())
        {
            if (!minX.HasValue || child.offsetMin.x < minX.Value)
            {
                minX = child.offsetMin.x;
            }
            if (!maxX.HasValue || child.offsetMax.x > maxX.Value)
            {
                maxX = child.offsetMax.x;
            }
        }

        // This needs at least one RectTransform; with the horizontal scan that is always true
        // because it includes this object.
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, maxX.Value - minX.Value);
	}
	
	public override void SetLayoutVertical()
	{
		if (mode == Mode.Width)
			return;

		float? minY = null;
		float? maxY = null;
        foreach (RectTransform child in rectTransform)
        {
            if (!minY.HasValue || child.offsetMin.y < minY.Value)
            {
                minY = child.offsetMin.y;
            }
            if (!maxY.HasValue || child.offsetMax.y > maxY.Value)
            {
                maxY = child.offsetMax.y;
            }
        }

		// With no direct children minY has no value, and reading .Value throws.
		rectTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical,  maxY.Value - minY.Value);
	}

	public void MarkForRelayout()
	{
		LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
	}
	
	public override void CalculateLayoutInputHorizontal()
	{

	}

	public override void CalculateLayoutInputVertical()
	{

	}
}
