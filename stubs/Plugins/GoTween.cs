// Replacement for the tweening library's tweens (GoKit-style AbstractGoTween, GoTween and
// GoTweenChain): a GoTween moves named properties or fields of its target, found by reflection,
// from their start values to their targets over its duration with its easing, and calls its update
// and completion handlers. Go's updater advances it each frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public abstract class AbstractGoTween {
    // A later tween on the same target and property may replace this one even when Go's rule
    // keeps old tweens.
    public bool interruptable;
    internal Action<AbstractGoTween> onCompleteHandler;
    internal Action<AbstractGoTween> onUpdateHandler;
    internal bool removed;

    public void setOnCompleteHandler(Action<AbstractGoTween> onComplete) { onCompleteHandler = onComplete; }
    public void setOnUpdateHandler(Action<AbstractGoTween> onUpdate) { onUpdateHandler = onUpdate; }

    // Advances by dt seconds; true once finished.
    internal abstract bool Advance(float dt);
    internal virtual bool TargetGone { get { return false; } }
    internal virtual bool Touches(object target, IEnumerable<string> properties) { return false; }
}

// Tweens played one after another. The game only declares a field of this type and never appends
// to it, so a chain here has nothing to play.
public class GoTweenChain : AbstractGoTween {
    internal override bool Advance(float dt) { return true; }
}

public class GoTween : AbstractGoTween {
    readonly object target;
    readonly float duration;
    readonly bool isFrom;
    readonly float delay;
    readonly int iterations;
    readonly GoLoopType loopType;
    readonly Func<float, float, float, float, float> ease;
    readonly List<TweenedProperty> properties;
    float elapsed;
    bool prepared;

    internal GoTween(object target, float duration, GoTweenConfig config, bool isFrom) {
        if (target == null) { throw new ArgumentNullException(nameof(target)); }
        this.target = target;
        this.duration = duration;
        this.isFrom = isFrom;
        delay = config.delay;
        // Unlike GoKit, where an iteration count of -1 makes a tween repeat forever, this stub
        // raises any count below 1, -1 included, to 1, so such a tween plays once and then
        // completes.
        iterations = Math.Max(1, config.iterations);
        loopType = config.loopType;
        ease = GoEase.For(config.easeType);
        onCompleteHandler = config.onCompleteHandler;
        properties = config.properties.Select(p => new TweenedProperty(target, p)).ToList();
    }

    internal override bool TargetGone {
        get { return target is UnityEngine.Object o && o == null; }
    }

    internal override bool Touches(object other, IEnumerable<string> names) {
        return ReferenceEquals(target, other) && properties.Any(p => names.Contains(p.name));
    }

    internal object Target { get { return target; } }
    internal IEnumerable<string> PropertyNames { get { return properties.Select(p => p.name); } }

    internal override bool Advance(float dt) {
        elapsed += dt;
        float running = elapsed - delay;
        if (running < 0f) { return false; }
        if (!prepared) {
            prepared = true;
            foreach (var p in properties) { p.Prepare(target, isFrom); }
        }
        bool done = duration <= 0f || running >= duration * iterations;
        int iteration;
        float local;
        if (done) {
            iteration = iterations - 1;
            local = duration;
        } else {
            iteration = (int)(running / duration);
            local = running - iteration * duration;
        }
        bool backwards = loopType == GoLoopType.PingPong && iteration % 2 == 1;
        float amount;
        if (duration <= 0f) { amount = backwards ? 0f : 1f; }
        else { amount = ease(backwards ? duration - local : local, 0f, 1f, duration); }
        foreach (var p in properties) { p.Apply(target, amount); }
        onUpdateHandler?.Invoke(this);
        return done;
    }

    // One property or field of the target being moved from start to end.
    class TweenedProperty {
        internal readonly string name;
        readonly GoTweenConfig.PropertySpec spec;
        readonly Func<object, object> get;
        readonly Action<object, object> set;
        object start, end;

        internal TweenedProperty(object target, GoTweenConfig.PropertySpec spec) {
            this.spec = spec;
            name = spec.name;
            var valueType = spec.value.GetType();
            for (var t = target.GetType(); t != null && get == null; t = t.BaseType) {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                var prop = t.GetProperties(flags).FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
                if (prop != null && prop.PropertyType == valueType && prop.CanRead && prop.CanWrite) {
                    get = prop.GetValue;
                    set = prop.SetValue;
                    break;
                }
                var field = t.GetField(name, flags);
                if (field != null && field.FieldType == valueType && !field.IsInitOnly) {
                    get = field.GetValue;
                    set = field.SetValue;
                }
            }
            if (get == null) {
                throw new ArgumentException("No " + valueType.Name + " property or field '" + name + "' to tween on " + target.GetType().Name);
            }
        }

        internal void Prepare(object target, bool isFrom) {
            var current = get(target);
            var given = spec.relative ? Add(current, spec.value) : spec.value;
            if (isFrom) {
                start = given;
                end = current;
            } else {
                start = current;
                end = given;
            }
        }

        internal void Apply(object target, float amount) { set(target, Lerp(start, end, amount)); }

        static object Add(object a, object b) {
            switch (a) {
                case float f: return f + (float)b;
                case Vector2 v: { var o = (Vector2)b; return new Vector2(v.x + o.x, v.y + o.y); }
                case Vector3 v: { var o = (Vector3)b; return new Vector3(v.x + o.x, v.y + o.y, v.z + o.z); }
                case Color c: { var o = (Color)b; return new Color(c.r + o.r, c.g + o.g, c.b + o.b, c.a + o.a); }
                case Quaternion q: return q * (Quaternion)b;
                default: throw new NotSupportedException("Can't tween a " + a.GetType().Name);
            }
        }

        static float L(float a, float b, float t) { return a + (b - a) * t; }

        static object Lerp(object a, object b, float t) {
            switch (a) {
                case float f: return L(f, (float)b, t);
                case Vector2 v: { var o = (Vector2)b; return new Vector2(L(v.x, o.x, t), L(v.y, o.y, t)); }
                case Vector3 v: { var o = (Vector3)b; return new Vector3(L(v.x, o.x, t), L(v.y, o.y, t), L(v.z, o.z, t)); }
                case Color c: { var o = (Color)b; return new Color(L(c.r, o.r, t), L(c.g, o.g, t), L(c.b, o.b, t), L(c.a, o.a, t)); }
                case Quaternion q: return Quaternion.Slerp(q, (Quaternion)b, t);
                default: throw new NotSupportedException("Can't tween a " + a.GetType().Name);
            }
        }
    }
}
