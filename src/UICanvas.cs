using UnityEngine;

/// <summary>
/// One of UIKit's canvases: the root widget of a tree of UI, on an engine Canvas, the size of the
/// screen.
/// </summary>
public class UICanvas : UIObject {
    public Canvas canvas;
    Camera _worldCamera;

    public override void CreateUI() {
        canvas = GetOrAdd<Canvas>();
        FitScreen();
    }

    // Sized to the screen, which is the rectangle its children are placed in.
    public void FitScreen() {
        rectTransform.anchorMin = Vector2.zero;
        rectTransform.anchorMax = Vector2.zero;
        rectTransform.pivot = Vector2.zero;
        rectTransform.sizeDelta = new Vector2(UIKit.screenWidth, UIKit.screenHeight);
    }

    // The area the canvas covers on the screen, in pixels.
    public Rect pixelRect {
        get { return new Rect(0f, 0f, UIKit.screenWidth, UIKit.screenHeight); }
    }

    // The camera that draws the UI: the scene's "UICamera".
    public Camera worldCamera {
        get {
            if (_worldCamera == null) {
                var go = GameObject.Find("UICamera");
                _worldCamera = go != null ? go.GetComponent<Camera>() : null;
            }
            return _worldCamera;
        }
        set { _worldCamera = value; }
    }
}
