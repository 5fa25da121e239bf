using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The box of text shown by the pointer for whatever it is over. Each showing belongs to a
/// reference (the widget or object hovered): SetTooltipNow shows at once, SetTooltipLater after a
/// short hover delay, and HideTooltip(reference) hides it only if that reference's text is the
/// one showing or waiting, so a late hide from something else leaves it be. Text worked out on
/// another thread arrives late: SetPreReference claims the tooltip for a reference first, and a
/// later SetTooltipLater for any other reference is then dropped.
/// </summary>
public class Tooltip : UIObject {
    // Seconds the pointer rests before SetTooltipLater's text shows.
    public const float Delay = 0.4f;
    public const float BoxWidth = 400f;
    // The box's top left corner sits this far right of and below the pointer.
    static readonly Vector2 PointerOffset = new Vector2(16f, -16f);

    public Image background;
    public TextWrapper textWrapper;
    // What the showing (or waiting) text belongs to, and what has claimed the tooltip.
    public object reference, preReference;
    bool waiting;
    float showAt;

    // The game's tooltip, or the main menu's before a game is running.
    public static Tooltip Current {
        get {
            var backbone = Backbone.instance;
            if (backbone == null) { return null; }
            if (backbone.gameUI != null && backbone.gameUI.gameObject.activeInHierarchy) { return backbone.gameUI.tooltip; }
            return backbone.mainMenu != null ? backbone.mainMenu.mainMenuTooltip : null;
        }
    }

    public override void CreateUI() {
        base.CreateUI();
        background = GetOrAdd<Image>();
        Anchor(UIAnchor.BottomLeft).Pivot(0f, 1f);
        var group = AddComponent<VerticalLayoutGroup>();
        var fitter = AddComponent<ContentSizeFitter>();
        fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        Add(out textWrapper).Anchor(UIAnchor.Stretch).Finish();
        textWrapper.Alignment(TextAlignmentOptions.TopLeft);
        Width(BoxWidth);
        int pad = Mathf.RoundToInt(ScaleYDimension(10f));
        group.padding = new RectOffset(pad, pad, pad, pad);
        // The box never takes the pointer from what it is showing the tooltip of.
        canvasGroup.blocksRaycasts = false;
    }

    public override void Style() {
        base.Style();
        background.color = style.backgroundColor;
    }

    // Claims the tooltip for a reference whose text will come later.
    public void SetPreReference(object reference) {
        preReference = reference;
    }

    // Shows the text after the hover delay, unless the tooltip was claimed for something else.
    public void SetTooltipLater(string text, object reference) {
        if (preReference != null && preReference != reference) { return; }
        // New text for what already shows just replaces it.
        if (reference == this.reference && gameObject.activeSelf && !waiting) {
            Show(text, reference);
            return;
        }
        Show(text, reference);
        waiting = true;
        showAt = Time.time + Delay;
        canvasGroup.alpha = 0f;
    }

    // Shows the text at once, fading in if fadeIn.
    public void SetTooltipNow(string text, object reference, bool fadeIn = false) {
        Show(text, reference);
        waiting = false;
        if (fadeIn) {
            UITransitions.FadeIn(gameObject, UITransitions.FadeDuration, null, 0f, true);
        }
        else {
            UITransitions.StopTweens(this);
        }
    }

    // Hides the tooltip if its text, shown or waiting, or its claim belongs to the reference.
    public void HideTooltip(object reference) {
        if (reference != this.reference && reference != preReference) { return; }
        HideTooltipAlways();
    }

    // Hides whatever the tooltip shows.
    public void HideTooltipAlways() {
        reference = null;
        preReference = null;
        waiting = false;
        gameObject.SetActive(false);
    }

    void Show(string text, object reference) {
        if (string.IsNullOrEmpty(text)) {
            HideTooltipAlways();
            return;
        }
        this.reference = reference;
        preReference = null;
        textWrapper.Text(text);
        gameObject.SetActive(true);
        FollowPointer();
    }

    void Update() {
        if (waiting && Time.time >= showAt) {
            waiting = false;
            UITransitions.FadeIn(gameObject);
        }
        FollowPointer();
    }

    // Keeps the box by the pointer and on the screen: it flips to the pointer's left, or above
    // it, where it would run off the right or bottom edge.
    void FollowPointer() {
        Vector2 pointer = Input.mousePosition;
        var size = rectTransform.rect.size;
        var p = pointer + new Vector2(ScaleXDimension(PointerOffset.x), ScaleYDimension(PointerOffset.y));
        if (p.x + size.x > UIKit.screenWidth) { p.x = pointer.x - ScaleXDimension(PointerOffset.x) - size.x; }
        if (p.y - size.y < 0f) { p.y = pointer.y - ScaleYDimension(PointerOffset.y) + size.y; }
        rectTransform.anchoredPosition = p;
    }
}
