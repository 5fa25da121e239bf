// How a widget is made: parent.Add<T>() makes a child GameObject (with a RectTransform) under the
// parent, puts the widget T on it with the parent's scale type, runs T's CreateUI (it adds its own
// components and child widgets) and then its Style (it applies `style`: the styles open on UIKit's
// stack, merged), and returns the widget so that its setters can follow. Finish ends the widget's
// chain and returns the UIObject it was added to, where the parent's chain goes on. Setters are
// virtual and return UIObject; a widget whose own setters must follow one in a chain overrides it
// with its own return type (covariant return), as Layout does. Sizes are given for a 1920x1080
// screen and scaled by the scale type (ScaleBy); the Fixed* setters take pixels as they are.
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIObject : UIBehaviour, IPointerEnterHandler, IPointerExitHandler {
    public string id;
    public UIKit.ScaleType scaleType;
    // "hover_" and "click_" are put before it to name the sounds played on hover and click.
    public string soundId;

    // The widget that Finish returns to.
    internal UIObject parentObject;

    Action onHoverOver, onHoverOut;
    Func<string> getTooltip;
    Button clickButton;

    // Whether the pointer is over the widget, as its enter and exit say. A widget hidden under the
    // pointer gets no exit; BasicButton and BasicToggleButton clear it when they are disabled.
    protected bool hovered;

    public RectTransform rectTransform {
        get {
            if (!(transform is RectTransform)) { gameObject.AddComponent<RectTransform>(); }
            return (RectTransform)transform;
        }
    }

    public RectTransform GetRectTransform() { return rectTransform; }

    public CanvasGroup canvasGroup { get { return GetOrAdd<CanvasGroup>(); } }
    public LayoutElement layoutElement { get { return GetOrAdd<LayoutElement>(); } }

    // The style being built with: the styles open on UIKit's stack, merged.
    public UIStyle style { get { return UIKit.currentStyle; } }

    protected T GetOrAdd<T>() where T : Component {
        var c = GetComponent<T>();
        return c != null ? c : gameObject.AddComponent<T>();
    }

    #region Making widgets
    // Adds the widget's own components and children.
    public virtual void CreateUI() { }

    // Applies the current style to what CreateUI made.
    public virtual void Style() { }

    // Puts the widget away: by default it fades out and is deactivated.
    public virtual void Dismiss() {
        if (gameObject.activeSelf) { UITransitions.FadeOut(gameObject); }
    }

    // Ends this widget's chain: returns the widget it was added to.
    public virtual UIObject Finish() {
        return parentObject;
    }

    public T Add<T>(string id = null) where T : UIObject {
        return UIKit.CreateUI<T>(rectTransform, id, this);
    }

    // A widget added without a type is a plain layout.
    public Layout Add(string id = null) {
        return Add<Layout>(id);
    }

    public T Add<T>(out T widget, string id = null) where T : UIObject {
        widget = Add<T>(id);
        return widget;
    }

    // Puts an engine component on the widget's object.
    public T AddComponent<T>() where T : Component {
        return gameObject.AddComponent<T>();
    }

    public virtual UIObject AddComponent<T>(out T component) where T : Component {
        component = gameObject.AddComponent<T>();
        return this;
    }

    // Moves the widget under another one, which Finish then returns to.
    public virtual UIObject SetParent(UIObject parent) {
        rectTransform.SetParent(parent.rectTransform, false);
        parentObject = parent;
        return this;
    }

    public virtual UIObject OpenStyle(UIStyle style) {
        UIKit.OpenStyle(style);
        return this;
    }

    public virtual UIObject CloseStyle() {
        UIKit.CloseStyle();
        return this;
    }
    #endregion

    #region Scale
    public virtual UIObject ScaleBy(UIKit.ScaleType type) {
        scaleType = type;
        return this;
    }

    public float ScaleXDimension(float x) { return x * UIKit.ScaleFactorX(scaleType); }
    public float ScaleYDimension(float y) { return y * UIKit.ScaleFactorY(scaleType); }
    #endregion

    #region Place and size
    /// <summary>
    /// Sets the anchors. A widget starts with no size of its own, so on an axis that the anchor
    /// stretches along it fills the parent, less its offsets. With middleOfRect the widget's middle
    /// is its pivot, otherwise the point of the widget that matches the anchor (its top left for
    /// TopLeft, say).
    /// </summary>
    public virtual UIObject Anchor(UIAnchor anchor, bool middleOfRect = true) {
        var rt = rectTransform;
        rt.anchorMin = anchor.min;
        rt.anchorMax = anchor.max;
        rt.pivot = middleOfRect ? new Vector2(0.5f, 0.5f) : anchor.point;
        return this;
    }

    public virtual UIObject Anchor(Vector2 min, Vector2 max) {
        return Anchor(new UIAnchor(min.x, max.x, min.y, max.y));
    }

    public virtual UIObject Anchor(float minX, float maxX, float minY, float maxY) {
        return Anchor(new UIAnchor(minX, maxX, minY, maxY));
    }

    public virtual UIObject Pivot(UIAnchor pivot) {
        rectTransform.pivot = pivot.point;
        return this;
    }

    public virtual UIObject Pivot(float x, float y) {
        rectTransform.pivot = new Vector2(x, y);
        return this;
    }

    // The width in native-screen units; a layout group above also gives the widget this width.
    public virtual UIObject Width(float width) {
        return FixedWidth(ScaleXDimension(width));
    }

    /// <summary>
    /// The height in native-screen units; a layout group above gives the widget this height, and
    /// unless extend is set it is kept at exactly that height rather than stretched.
    /// </summary>
    public virtual UIObject Height(float height, bool extend = true) {
        FixedHeight(ScaleYDimension(height));
        if (!extend) { layoutElement.flexibleHeight = 0f; }
        return this;
    }

    public virtual UIObject WidthAndHeight(float width, float height) {
        return Width(width).Height(height);
    }

    public virtual UIObject FixedWidth(float width) {
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        layoutElement.preferredWidth = width;
        return this;
    }

    public virtual UIObject FixedHeight(float height) {
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        layoutElement.preferredHeight = height;
        return this;
    }

    // The size a layout group above gives the widget when it has the room, in native-screen units;
    // unlike Width and Height, the widget's own rect is left as it is.
    public virtual UIObject PreferredWidth(float width) {
        layoutElement.preferredWidth = ScaleXDimension(width);
        return this;
    }

    public virtual UIObject PreferredHeight(float height) {
        layoutElement.preferredHeight = ScaleYDimension(height);
        return this;
    }

    // How much of the spare room in a layout group the widget takes.
    public virtual UIObject FlexibleWidth(float weight = 1f) {
        layoutElement.flexibleWidth = weight;
        return this;
    }

    public virtual UIObject FlexibleHeight(float weight = 1f) {
        layoutElement.flexibleHeight = weight;
        return this;
    }

    // The height follows the width: height = width * ratio.
    public virtual UIObject FitHeightToWidth(float ratio) {
        return FixedHeight(rectTransform.rect.width * ratio);
    }

    // The width follows the height: width = height * ratio.
    public virtual UIObject FitWidthToHeight(float ratio) {
        return FixedWidth(rectTransform.rect.height * ratio);
    }

    // The position from the anchor, in native-screen units.
    public virtual UIObject X(float x) { return FixedX(ScaleXDimension(x)); }
    public virtual UIObject Y(float y) { return FixedY(ScaleYDimension(y)); }

    public virtual UIObject FixedX(float x) {
        var p = rectTransform.anchoredPosition3D;
        rectTransform.anchoredPosition3D = new Vector3(x, p.y, p.z);
        return this;
    }

    public virtual UIObject FixedY(float y) {
        var p = rectTransform.anchoredPosition3D;
        rectTransform.anchoredPosition3D = new Vector3(p.x, y, p.z);
        return this;
    }

    // The depth, which orders overlapping windows; not scaled.
    public virtual UIObject Z(float z) {
        var p = rectTransform.anchoredPosition3D;
        rectTransform.anchoredPosition3D = new Vector3(p.x, p.y, z);
        return this;
    }

    // Turns the widget about the screen's axis, in degrees.
    public virtual UIObject Rotate(float degrees) {
        rectTransform.localEulerAngles = new Vector3(0f, 0f, degrees);
        return this;
    }

    /// <summary>
    /// Insets the widget's edges from its anchors by the given lengths (native-screen units): with
    /// stretched anchors, the distance of each edge from the parent's.
    /// </summary>
    public virtual UIObject Offset(float left, float right = 0f, float top = 0f, float bottom = 0f) {
        rectTransform.offsetMin = new Vector2(ScaleXDimension(left), ScaleYDimension(bottom));
        rectTransform.offsetMax = new Vector2(-ScaleXDimension(right), -ScaleYDimension(top));
        return this;
    }

    // The space kept around the widget's content; widgets with text keep it around their text.
    public virtual UIObject Margin(float left, float right, float top, float bottom) {
        return this;
    }

    public virtual UIObject Margin(float all) {
        return Margin(all, all, all, all);
    }

    // The space that a layout group on the widget keeps around its children.
    public virtual UIObject Padding(float left, float right, float top, float bottom) {
        var group = GetComponent<LayoutGroup>();
        if (group != null) { group.padding = ScaledOffset(left, right, top, bottom); }
        return this;
    }

    // Lengths on each side in native-screen units, scaled to whole pixels.
    protected RectOffset ScaledOffset(float left, float right, float top, float bottom) {
        return new RectOffset(Mathf.RoundToInt(ScaleXDimension(left)), Mathf.RoundToInt(ScaleXDimension(right)),
            Mathf.RoundToInt(ScaleYDimension(top)), Mathf.RoundToInt(ScaleYDimension(bottom)));
    }
    #endregion

    #region Input
    // The engine button that OnClick listens to: the widget's own, made if it has none.
    protected Button GetOrAddButton() {
        if (clickButton == null) {
            clickButton = GetComponent<Button>();
            if (clickButton == null) {
                clickButton = gameObject.AddComponent<Button>();
                clickButton.targetGraphic = GetComponent<Graphic>();
            }
            clickButton.onClick.AddListener(PlayClickSound);
        }
        return clickButton;
    }

    public virtual UIObject OnClick(Action callback) {
        if (callback != null) { GetOrAddButton().onClick.AddListener(() => callback()); }
        return this;
    }

    // Drops the click and hover callbacks given so far, for a widget that is used again.
    public virtual UIObject ClearCallbacks() {
        if (clickButton != null) {
            clickButton.onClick.RemoveAllListeners();
            clickButton.onClick.AddListener(PlayClickSound);
        }
        onHoverOver = null;
        onHoverOut = null;
        return this;
    }

    public virtual UIObject OnHoverOver(Action callback) {
        onHoverOver += callback;
        return this;
    }

    public virtual UIObject OnHoverOut(Action callback) {
        onHoverOut += callback;
        return this;
    }

    public virtual UIObject SoundId(string id) {
        soundId = id;
        return this;
    }

    // Whether the widget's controls take input.
    public virtual bool interactable {
        get {
            var selectable = GetComponent<Selectable>();
            if (selectable != null) { return selectable.interactable; }
            var group = GetComponent<CanvasGroup>();
            return group == null || group.interactable;
        }
        set {
            var selectables = GetComponents<Selectable>();
            foreach (var s in selectables) { s.interactable = value; }
            if (selectables.Length == 0) { canvasGroup.interactable = value; }
            UpdateState();
        }
    }

    public virtual UIObject Interactable(bool value) {
        interactable = value;
        return this;
    }

    // The tooltip shown while the pointer is over the widget; a string table key shows translated.
    public virtual UIObject Tooltip(string tooltip) {
        getTooltip = tooltip == null ? (Func<string>)null : () => SS.Get(tooltip);
        return this;
    }

    // The tooltip with the given key, translated or shown as it is.
    public virtual UIObject Tooltip(string key, bool translate) {
        getTooltip = key == null ? (Func<string>)null : () => translate ? SS.Get(key) : key;
        return this;
    }

    // The tooltip with the given key, translated with the inserts put in.
    public virtual UIObject Tooltip(string key, params object[] inserts) {
        getTooltip = key == null ? (Func<string>)null : () => SS.Get(key, inserts);
        return this;
    }

    // Shows the widget's state; runs when the pointer comes over the widget or leaves it and when it
    // is made interactable or not. Widgets that show their state override it.
    protected virtual void UpdateState() { }

    // A colour block's colour for a widget's state: disabled while it can't be used, else
    // highlighted, else normal.
    protected static Color StateColor(ColorBlock block, bool usable, bool highlighted) {
        return !usable ? block.disabledColor : highlighted ? block.highlightedColor : block.normalColor;
    }

    public virtual void OnPointerEnter(PointerEventData eventData) {
        hovered = true;
        UpdateState();
        PlaySound("hover_");
        if (getTooltip != null) {
            var tooltip = FindTooltip();
            if (tooltip != null) { tooltip.SetTooltipLater(getTooltip(), this); }
        }
        if (onHoverOver != null) { onHoverOver(); }
    }

    public virtual void OnPointerExit(PointerEventData eventData) {
        hovered = false;
        UpdateState();
        if (getTooltip != null) {
            var tooltip = FindTooltip();
            if (tooltip != null) { tooltip.HideTooltip(this); }
        }
        if (onHoverOut != null) { onHoverOut(); }
    }

    // The game's tooltip, or the main menu's before a game is running.
    static Tooltip FindTooltip() {
        var backbone = Backbone.instance;
        if (backbone == null) { return null; }
        if (backbone.gameUI != null && backbone.gameUI.gameObject.activeInHierarchy) { return backbone.gameUI.tooltip; }
        return backbone.mainMenu != null ? backbone.mainMenu.mainMenuTooltip : null;
    }

    protected void PlayClickSound() { PlaySound("click_"); }

    void PlaySound(string prefix) {
        if (string.IsNullOrEmpty(soundId)) { return; }
        var backbone = Backbone.instance;
        if (backbone != null && backbone.soundManager != null) { backbone.PlaySound(prefix + soundId); }
    }
    #endregion
}
