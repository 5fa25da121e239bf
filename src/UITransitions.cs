using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fades and flashes of UI, on the tweening library. A fade tweens the alpha of the object's
/// CanvasGroup: FadeIn activates the object first, FadeOut deactivates it at the end; then the
/// callback runs. A later fade of the same object takes over from an earlier one, whose callback
/// then never runs.
/// </summary>
public static class UITransitions {
    public const float FadeDuration = 0.25f;

    /// <summary>
    /// Shows the object and fades it in over duration seconds after delay seconds. It fades from
    /// its current alpha if it is showing, else from nothing; with restart always from nothing.
    /// </summary>
    public static void FadeIn(GameObject gameObject, float duration = FadeDuration, Action callback = null, float delay = 0f, bool restart = false) {
        var group = GetCanvasGroup(gameObject);
        if (restart || !gameObject.activeSelf) { group.alpha = 0f; }
        gameObject.SetActive(true);
        Fade(group, 1f, duration, delay, callback);
    }

    public static void FadeIn(GameObject gameObject, Action callback, float delay = 0f) {
        FadeIn(gameObject, FadeDuration, callback, delay);
    }

    /// <summary>
    /// Fades the object out over duration seconds after delay seconds, then deactivates it. It
    /// fades from its current alpha; with restart from fully shown.
    /// </summary>
    public static void FadeOut(GameObject gameObject, float duration = FadeDuration, Action callback = null, float delay = 0f, bool restart = false) {
        var group = GetCanvasGroup(gameObject);
        if (restart) { group.alpha = 1f; }
        Fade(group, 0f, duration, delay, () => {
            gameObject.SetActive(false);
            if (callback != null) { callback(); }
        });
    }

    public static void FadeOut(GameObject gameObject, Action callback, float delay = 0f) {
        FadeOut(gameObject, FadeDuration, callback, delay);
    }

    static CanvasGroup GetCanvasGroup(GameObject gameObject) {
        var group = gameObject.GetComponent<CanvasGroup>();
        return group != null ? group : gameObject.AddComponent<CanvasGroup>();
    }

    static void Fade(CanvasGroup group, float alpha, float duration, float delay, Action done) {
        var config = new GoTweenConfig().floatProp("alpha", alpha).setDelay(delay).onComplete(t => {
            if (done != null) { done(); }
        });
        Go.to(group, duration, config).interruptable = true;
    }

    // Turns the graphic to the colour and back to its own, taking duration seconds each way.
    public static void Flash(Graphic graphic, Color color, float duration) {
        var tween = Go.to(graphic, duration, new GoTweenConfig().colorProp("color", color).setIterations(2, GoLoopType.PingPong));
        tween.interruptable = true;
    }

    // Fades the widget out and in again, duration seconds each way, until StopTweens.
    public static void FlashForever(UIObject widget, float duration) {
        var tween = Go.to(widget.canvasGroup, duration, new GoTweenConfig().floatProp("alpha", 0f).setIterations(int.MaxValue, GoLoopType.PingPong));
        tween.interruptable = true;
    }

    // Stops the fades and flashes of the widget and shows it fully.
    public static void StopTweens(UIObject widget) {
        var group = widget.canvasGroup;
        Go.to(group, 0f, new GoTweenConfig().floatProp("alpha", 1f)).interruptable = true;
        group.alpha = 1f;
    }
}
