using System;
using UnityEngine;

/// <summary>
/// A full-screen curtain (the TransitionScreen style's colour) over everything, that hides a
/// change of scene: DoTransition fades it in, runs the change once the screen is covered, and
/// either fades it out again at once or leaves that to the caller (UITransitions.FadeOut).
/// </summary>
public class TransitionScreen : BackgroundImage {
    public const float DefaultDuration = 0.25f;

    // Keeps the curtain the size of the screen; turned off while the resolution changes, when
    // the size is set by hand.
    public WidthAndHeightFitter widthAndHeightFitter;

    public override void CreateUI() {
        base.CreateUI();
        Anchor(UIAnchor.Center);
        widthAndHeightFitter = gameObject.AddComponent<WidthAndHeightFitter>();
        widthAndHeightFitter.Fit();
    }

    public void DoTransition(Action callback, bool fadeOutAfter) {
        DoTransition(DefaultDuration, callback, fadeOutAfter);
    }

    /// <summary>
    /// Fades in over duration seconds, runs callback, then with fadeOutAfter fades out over the
    /// same time.
    /// </summary>
    public void DoTransition(float duration, Action callback, bool fadeOutAfter) {
        rectTransform.SetAsLastSibling();
        UITransitions.FadeIn(gameObject, duration, () => {
            try {
                if (callback != null) {
                    callback();
                }
            }
            finally {
                if (fadeOutAfter && this != null) {
                    UITransitions.FadeOut(gameObject, duration);
                }
            }
        });
    }
}
