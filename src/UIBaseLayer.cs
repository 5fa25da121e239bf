using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The backdrop of a running game, on the back canvas: a screen-sized plain layer in front of the
/// menu's background picture, behind the world, active while a game is shown. Disabling the
/// component (as a cutscene does) hides it without deactivating it.
/// </summary>
public class UIBaseLayer : UIObject {
    Image image;

    public override void CreateUI() {
        image = GetOrAdd<Image>();
        image.raycastTarget = false;
        // Screen-sized, its middle half a screen from the left: anchored at the left edge (as
        // Backbone anchors it), it covers the screen.
        rectTransform.sizeDelta = new Vector2(UIKit.screenWidth, UIKit.screenHeight);
        rectTransform.anchoredPosition = new Vector2(UIKit.screenWidth / 2f, 0f);
        gameObject.name = "UIBaseLayer";
    }

    public override void Style() {
        image.color = style.backgroundColor;
    }

    protected override void OnEnable() {
        base.OnEnable();
        if (image != null) {
            image.enabled = true;
        }
    }

    protected override void OnDisable() {
        base.OnDisable();
        if (image != null) {
            image.enabled = false;
        }
    }
}
