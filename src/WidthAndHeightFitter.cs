using UnityEngine;

/// <summary>
/// Keeps its object's RectTransform the size of the screen (UIKit's screen size), every frame
/// while enabled, so a full-screen widget follows a change of resolution.
/// </summary>
public class WidthAndHeightFitter : MonoBehaviour {
    void OnEnable() {
        Fit();
    }

    void LateUpdate() {
        Fit();
    }

    public void Fit() {
        var rt = transform as RectTransform;
        if (rt == null) {
            return;
        }
        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, UIKit.screenWidth);
        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, UIKit.screenHeight);
    }
}
