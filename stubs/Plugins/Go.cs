// Replacement for the tweening library's entry point (GoKit-style Go): starts tweens and runs them.
// On first use it makes a GameObject "Go" with an updater component whose Update advances every
// running tween by Time.deltaTime, so tweens are driven by the engine's frame loop.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public enum GoDuplicatePropertyRuleType { None, DestroyOldTween }

public static class Go {
    public static GoDuplicatePropertyRuleType duplicatePropertyRule = GoDuplicatePropertyRuleType.None;

    static GoUpdater updater;

    // Tweens the target's properties from their current values to the config's.
    public static GoTween to(object target, float duration, GoTweenConfig config) {
        return Add(new GoTween(target, duration, config, false));
    }

    // Tweens the target's properties from the config's values to their current ones.
    public static GoTween from(object target, float duration, GoTweenConfig config) {
        return Add(new GoTween(target, duration, config, true));
    }

    static GoTween Add(GoTween tween) {
        if (updater == null) {
            var go = new GameObject("Go");
            UnityEngine.Object.DontDestroyOnLoad(go);
            updater = go.AddComponent<GoUpdater>();
        }
        updater.Add(tween);
        return tween;
    }

    internal sealed class GoUpdater : MonoBehaviour {
        readonly List<AbstractGoTween> tweens = new List<AbstractGoTween>();

        internal void Add(GoTween tween) {
            var names = tween.PropertyNames.ToList();
            foreach (var old in tweens) {
                if (!old.removed && (duplicatePropertyRule == GoDuplicatePropertyRuleType.DestroyOldTween || old.interruptable) && old.Touches(tween.Target, names)) {
                    old.removed = true;
                }
            }
            tweens.RemoveAll(t => t.removed);
            tweens.Add(tween);
        }

        void Update() {
            float dt = Time.deltaTime;
            // Handlers may start or replace tweens; new ones begin moving next frame.
            foreach (var tween in tweens.ToArray()) {
                if (tween.removed) { continue; }
                if (tween.TargetGone) {
                    tween.removed = true;
                    continue;
                }
                try {
                    if (!tween.Advance(dt)) { continue; }
                    tween.removed = true;
                    tween.onCompleteHandler?.Invoke(tween);
                }
                catch (Exception e) {
                    tween.removed = true;
                    Debug.LogException(e);
                }
            }
            tweens.RemoveAll(t => t.removed);
        }
    }
}
