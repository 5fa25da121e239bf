/*
 * Resizes its own RectTransform to span the offsets of its direct children, along the width, the
 * height or both, as chosen by mode. Unity's layout rebuild calls SetLayoutHorizontal and then
 * SetLayoutVertical, and each pass measures the children on its own axis only.
 */
using UnityEngine;
using UnityEngine.UI;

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

		// Null marks "no child seen yet", so the first child sets both bounds. For children with
		// offsetMin.x of -10 and 5 and offsetMax.x of 40 and 80, the width becomes 80 - (-10) =
		// 90.
		float? minX = null;
		float? maxX = null;
        foreach (RectTransform child in rectTransform)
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

        // With no direct children the extent is empty, so the size is 0.
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (maxX ?? 0) - (minX ?? 0));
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

		// With no direct children the extent is empty, so the size is 0.
		rectTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical,  (maxY ?? 0) - (minY ?? 0));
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
