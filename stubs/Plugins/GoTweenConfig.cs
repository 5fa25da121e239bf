// Replacement for the tweening library's GoTweenConfig (GoKit-style): a fluent description of what
// a tween changes (named properties or fields of its target, absolute or relative), its easing,
// delay, repetitions and completion handler. Configs hold no per-tween state, so one config can
// start many tweens.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum GoLoopType { RestartFromBeginning, PingPong }

public class GoTweenConfig {
    // One property to tween: its name on the target, its end value (or offset when relative).
    internal class PropertySpec {
        public string name;
        public object value;
        public bool relative;
    }

    internal readonly List<PropertySpec> properties = new List<PropertySpec>();
    internal GoEaseType easeType = GoEaseType.Linear;
    internal float delay;
    internal int iterations = 1;
    internal GoLoopType loopType;
    internal Action<AbstractGoTween> onCompleteHandler;

    GoTweenConfig Prop(string name, object value, bool relative) {
        properties.Add(new PropertySpec { name = name, value = value, relative = relative });
        return this;
    }

    public GoTweenConfig floatProp(string propertyName, float endValue, bool relative = false) { return Prop(propertyName, endValue, relative); }
    public GoTweenConfig vector2Prop(string propertyName, Vector2 endValue, bool relative = false) { return Prop(propertyName, endValue, relative); }
    public GoTweenConfig vector3Prop(string propertyName, Vector3 endValue, bool relative = false) { return Prop(propertyName, endValue, relative); }
    public GoTweenConfig colorProp(string propertyName, Color endValue, bool relative = false) { return Prop(propertyName, endValue, relative); }
    public GoTweenConfig position(Vector3 endValue, bool relative = false) { return Prop("position", endValue, relative); }
    public GoTweenConfig localPosition(Vector3 endValue, bool relative = false) { return Prop("localPosition", endValue, relative); }
    public GoTweenConfig rotation(Quaternion endValue, bool relative = false) { return Prop("rotation", endValue, relative); }
    public GoTweenConfig scale(float endValue, bool relative = false) { return Prop("localScale", new Vector3(endValue, endValue, endValue), relative); }
    public GoTweenConfig scale(Vector3 endValue, bool relative = false) { return Prop("localScale", endValue, relative); }

    public GoTweenConfig setEaseType(GoEaseType easeType) { this.easeType = easeType; return this; }
    public GoTweenConfig setDelay(float seconds) { delay = seconds; return this; }
    public GoTweenConfig setIterations(int iterations, GoLoopType loopType) {
        this.iterations = iterations;
        this.loopType = loopType;
        return this;
    }
    public GoTweenConfig onComplete(Action<AbstractGoTween> onComplete) { onCompleteHandler = onComplete; return this; }
}
