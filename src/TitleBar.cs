using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The bar across the top of a window: the window's title, a dismiss button on the right (shown
/// unless ShowDismiss(false)) that runs the OnDismiss callbacks, and, unless SetNotDraggable,
/// dragging the bar moves the window it is in.
/// </summary>
public class TitleBar : Panel, IBeginDragHandler, IDragHandler {
    public const float DismissSize = 40f;

    public TextWrapper textWrapper;
    public ImageWrapper dismissButton;
    public bool draggable = true;
    Action onDismiss;

    public override void CreateUI() {
        base.CreateUI();
        Add(out textWrapper).Anchor(UIAnchor.Stretch).Finish();
        textWrapper.Alignment(TextAlignmentOptions.Midline).Margin(DismissSize * 1.5f, DismissSize * 1.5f, 0f, 0f);
        OpenStyle(StyleSheet.DismissButton);
        Add(out dismissButton).Image("close", 0.4f).OnClick(Dismissed).Anchor(UIAnchor.CenterRight).Pivot(1f, 0.5f)
            .Width(DismissSize).Height(DismissSize).X(-DismissSize / 2f).Finish();
        dismissButton.GetComponent<UnityEngine.UI.Button>().colors = style.iconColorBlock;
        CloseStyle();
    }

    public virtual TitleBar Text(string text) {
        textWrapper.Text(text);
        return this;
    }

    // Called when the dismiss button is clicked.
    public virtual TitleBar OnDismiss(Action callback) {
        onDismiss += callback;
        return this;
    }

    public virtual TitleBar ShowDismiss(bool show) {
        dismissButton.gameObject.SetActive(show);
        return this;
    }

    // Dragging the bar leaves the window where it is.
    public virtual TitleBar SetNotDraggable() {
        draggable = false;
        return this;
    }

    void Dismissed() {
        if (onDismiss != null) { onDismiss(); }
    }

    public void OnBeginDrag(PointerEventData eventData) { }

    /// <summary>
    /// Moves the window the bar is in by the drag, to whole pixels; a window that the window
    /// manager places is kept on screen and left where it is dropped.
    /// </summary>
    public void OnDrag(PointerEventData eventData) {
        if (!draggable) { return; }
        var window = transform.parent != null ? transform.parent.GetComponentInParent<IWindow>() : null;
        var target = window != null ? window.rectTransform : parentObject != null ? parentObject.rectTransform : null;
        if (target == null) { return; }
        var p = target.anchoredPosition + eventData.delta;
        target.anchoredPosition = new Vector2(Mathf.Round(p.x), Mathf.Round(p.y));
        var backbone = Backbone.instance;
        if (window != null && backbone != null && backbone.gameUI != null && backbone.gameUI.windowManager != null) {
            backbone.gameUI.windowManager.Clamp(window);
            backbone.gameUI.windowManager.UnpinWindow(window);
        }
    }
}
