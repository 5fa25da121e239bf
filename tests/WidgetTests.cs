/*
 * Checks two UI pieces on their own: the size the children fitter gives itself from its children's
 * offsets, and that button data built from equal texts is found in a hash set.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class WidgetTests {
    static RectTransform AddRect(Transform parent, Vector2 min, Vector2 max) {
        var rect = new GameObject("rect").AddComponent<RectTransform>();
        // Passing false keeps the offsets below local to the parent.
        rect.SetParent(parent, false);
        rect.offsetMin = min;
        rect.offsetMax = max;
        return rect;
    }

    // The fitter spans its direct children's offsets on both axes, and is empty with none.
    [Fact]
    public void ContainChildrenFitterSpansItsDirectChildrenOnly() {
        Engine.Reset();
        var fitter = new GameObject("fitter").AddComponent<ContainChildrenFitter>();
        var rect = (RectTransform)fitter.transform;
        fitter.SetLayoutHorizontal();
        fitter.SetLayoutVertical();
        Assert.Equal(Vector2.zero, rect.sizeDelta);

        var child = AddRect(rect, new Vector2(-10, -5), new Vector2(30, 15));
        // This grandchild spans 1000 units, yet the fitter still measures 30 - (-10) = 40 by 15 -
        // (-5) = 20 from the child alone.
        AddRect(child, new Vector2(-500, -500), new Vector2(500, 500));
        fitter.SetLayoutHorizontal();
        fitter.SetLayoutVertical();
        Assert.Equal(new Vector2(40, 20), rect.sizeDelta);
    }

    [Fact]
    public void ObjectButtonDataOfAPlainTextIsFoundInASet() {
        var set = new HashSet<ObjectButton.Data> { new ObjectButton.Data("Tanks") };
        // A separate instance is found only if Data compares and hashes by its text.
        Assert.Contains(new ObjectButton.Data("Tanks"), set);
    }
}
