using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The UI kit's entry point: the three canvases that every widget is added under, the style stack
/// that widgets read while they are built, and the screen scale that widget sizes follow.
/// </summary>
public static class UIKit {
    // Widget sizes are given for a screen of this size and scaled to the real one.
    public const float NativeWidth = 1920f, NativeHeight = 1080f;

    // How a widget's sizes and positions are scaled: not at all, both axes by the screen height, or
    // x by the screen width and y by the screen height.
    public enum ScaleType { None, ScreenHeight, XByWidthYByHeight }

    // Anchor names for windows that import UIKit.
    public static readonly UIAnchor TOP = UIAnchor.TopCenter;
    public static readonly UIAnchor TOP_LEFT = UIAnchor.TopLeft;
    public static readonly UIAnchor BOTTOM = UIAnchor.BottomCenter;
    public static readonly UIAnchor CENTER = UIAnchor.Center;
    public static readonly UIAnchor CENTER_RIGHT = UIAnchor.CenterRight;
    public static readonly UIAnchor RIGHT = UIAnchor.CenterRight;

    // The names of the canvas objects that the scene holds; Init makes the missing ones.
    public const string UICanvasName = "UICanvas", BackCanvasName = "BackCanvas", WorldCanvasName = "WorldCanvas";

    static UICanvas _uiCanvas, _backCanvas, _worldCanvas;

    // The screen's UI, the backdrop behind the world, and the UI that sits in the world.
    public static UICanvas uiCanvas { get { CheckInit(); return _uiCanvas; } }
    public static UICanvas backCanvas { get { CheckInit(); return _backCanvas; } }
    public static UICanvas worldCanvas { get { CheckInit(); return _worldCanvas; } }
    public static RectTransform uiCanvasRectTransform { get { return uiCanvas.rectTransform; } }

    public static float screenWidth { get; private set; } = Screen.width;
    public static float screenHeight { get; private set; } = Screen.height;

    // The open styles, outermost first, each with the merged style it makes.
    static readonly List<UIStyle> openStyles = new List<UIStyle>();
    static readonly List<UIStyle> mergedStyles = new List<UIStyle>();
    static readonly UIStyle noStyle = new UIStyle();

    /// <summary>
    /// Finds the canvases in the scene by name, making those that aren't there, and takes the
    /// screen size. Also done on first use of a canvas, and again once the scene was cleared.
    /// </summary>
    public static void Init() {
        _uiCanvas = FindOrMakeCanvas(UICanvasName);
        _backCanvas = FindOrMakeCanvas(BackCanvasName);
        _worldCanvas = FindOrMakeCanvas(WorldCanvasName);
        UpdateScales();
    }

    static void CheckInit() {
        if (_uiCanvas == null || _backCanvas == null || _worldCanvas == null) { Init(); }
    }

    static UICanvas FindOrMakeCanvas(string name) {
        var go = GameObject.Find(name);
        if (go == null) { go = new GameObject(name, typeof(RectTransform)); }
        var canvas = go.GetComponent<UICanvas>();
        if (canvas == null) {
            canvas = go.AddComponent<UICanvas>();
            canvas.CreateUI();
        }
        return canvas;
    }

    /// <summary>
    /// Takes the screen size again (after a change of resolution) and resizes the canvases to it.
    /// </summary>
    public static void UpdateScales() {
        screenWidth = Screen.width;
        screenHeight = Screen.height;
        foreach (var c in new[] { _uiCanvas, _backCanvas, _worldCanvas }) {
            if (c != null) { c.FitScreen(); }
        }
    }

    // A length given for the native screen, scaled by the screen height as the kit's widgets are.
    public static float ScaleXDimension(float x) { return x * screenHeight / NativeHeight; }
    public static float ScaleYDimension(float y) { return y * screenHeight / NativeHeight; }

    // The factor that a scale type applies on each axis.
    public static float ScaleFactorX(ScaleType type) {
        switch (type) {
            case ScaleType.ScreenHeight: return screenHeight / NativeHeight;
            case ScaleType.XByWidthYByHeight: return screenWidth / NativeWidth;
            default: return 1f;
        }
    }
    public static float ScaleFactorY(ScaleType type) {
        return type == ScaleType.None ? 1f : screenHeight / NativeHeight;
    }

    /// <summary>
    /// Opens a style over the open ones: widgets built until it is closed read its values, and
    /// the outer styles' values where it sets none.
    /// </summary>
    public static void OpenStyle(UIStyle style) {
        openStyles.Add(style);
        mergedStyles.Add(new UIStyle(currentStyle, style));
    }

    // Closes the style opened last.
    public static void CloseStyle() {
        if (openStyles.Count == 0) {
            Debug.LogError("UIKit.CloseStyle: no style is open.");
            return;
        }
        openStyles.RemoveAt(openStyles.Count - 1);
        mergedStyles.RemoveAt(mergedStyles.Count - 1);
    }

    // The merged open styles, which widgets read as their style.
    public static UIStyle currentStyle {
        get { return mergedStyles.Count > 0 ? mergedStyles[mergedStyles.Count - 1] : noStyle; }
    }

    /// <summary>
    /// Between screens only the global style should be open: reports styles that were left open
    /// and closes them.
    /// </summary>
    public static void CheckStyleStackGlobalOnly() {
        bool globalOnly = openStyles.Count == 1 && openStyles[0] == StyleSheet.Global;
        if (globalOnly) { return; }
        Debug.LogError("UIKit: the style stack should hold only the global style but holds " + openStyles.Count + " styles.");
        openStyles.Clear();
        mergedStyles.Clear();
        OpenStyle(StyleSheet.Global);
    }

    /// <summary>
    /// Makes a widget of type T under the given transform: a child object with a RectTransform and
    /// the widget, which takes the scale type of the widget it is under, builds itself (CreateUI)
    /// and takes the current style (Style). Finish on the widget returns parentObject.
    /// </summary>
    public static T CreateUI<T>(RectTransform parent, string id = null, UIObject parentObject = null) where T : UIObject {
        var go = new GameObject(typeof(T).Name, typeof(RectTransform));
        var rt = (RectTransform)go.transform;
        if (parent != null) { rt.SetParent(parent, false); }
        rt.sizeDelta = Vector2.zero;
        var widget = go.AddComponent<T>();
        widget.id = id;
        widget.parentObject = parentObject;
        var above = parent != null ? parent.GetComponentInParent<UIObject>() : null;
        if (above != null) { widget.scaleType = above.scaleType; }
        widget.CreateUI();
        widget.Style();
        return widget;
    }
}
