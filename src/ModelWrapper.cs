using UnityEngine;

/// <summary>
/// Shows the 3D model of an object or spec in the UI: a visual object from the game scene's pools,
/// put under the widget on the UI layer without shadows, turned to the widget's angles, scaled to
/// fit the widget's rectangle and centred in it. A new model puts the old one back in its pool, as
/// does Clear. Render thread only.
/// </summary>
public class ModelWrapper : UIObject {
    // The three-quarter view that models are shown at unless SetEulerAngles says otherwise.
    public static readonly Vector3 DefaultEulerAngles = new Vector3(0f, 135f, 0f);
    // How much of the rectangle's smaller side the model's largest dimension takes.
    public const float FillFraction = 0.8f;

    public VisualObject vo;
    public bool maskable;
    Vector3 eulerAngles = DefaultEulerAngles;
    ObjectData shownObject;
    float _shownFraction = 1f;

    // The model's share of its full size: FadeOut shrinks it to nothing.
    public float shownFraction {
        get { return _shownFraction; }
        set {
            _shownFraction = value;
            Fit();
        }
    }

    // The object's model, edited as the object edits it (colours, growth...).
    public ModelWrapper Model(ObjectData o) {
        if (o == null) { return Clear(); }
        return Show(o.GetSpec(), o);
    }

    public ModelWrapper Model(ObjectSpec spec) {
        if (spec == null) { return Clear(); }
        return Show(spec, null);
    }

    // The model of the spec with that id.
    public ModelWrapper Model(string specId) {
        ObjectSpec spec = null;
        var backbone = Backbone.instance;
        if (specId == null || backbone == null || backbone.store == null || !backbone.store.allObjectSpecs.TryGetValue(specId, out spec)) {
            Debug.LogError("ModelWrapper: no spec " + specId + " to show.");
            return Clear();
        }
        return Show(spec, null);
    }

    // Shows nothing, and puts the model back in its pool.
    public ModelWrapper Clear() {
        if (vo != null) {
            var backbone = Backbone.instance;
            if (backbone != null && backbone.gameScene != null) {
                vo.transform.SetParent(backbone.gameScene.transform, false);
                vo.Recycle();
            }
            else {
                Destroy(vo.gameObject);
            }
        }
        vo = null;
        shownObject = null;
        return this;
    }

    public ModelWrapper SetEulerAngles(Vector3 eulerAngles) {
        this.eulerAngles = eulerAngles;
        Fit();
        return this;
    }

    // Whether the model is cut off at the edges of a scroll view it is in.
    public ModelWrapper SetMaskable(bool maskable = true) {
        this.maskable = maskable;
        return this;
    }

    // Shrinks the model away over the given seconds.
    public void FadeOut(float duration) {
        Go.to(this, duration, new GoTweenConfig().floatProp("shownFraction", 0f));
    }

    // A model that swims plays its "move" animation, as when the pointer is over it.
    public void WriggleIfAppropriate() {
        if (HasAnimation("move")) { vo.DoAnimation(AnimationData.Create("move")); }
    }

    public void StopWrigglingIfAppropriate() {
        if (HasAnimation("move")) { vo.DoAnimation(HasAnimation("static") ? AnimationData.Create("static") : null); }
    }

    protected override void OnRectTransformDimensionsChange() {
        base.OnRectTransformDimensionsChange();
        Fit();
    }

    ModelWrapper Show(ObjectSpec spec, ObjectData o) {
        _shownFraction = 1f;
        // The same model for the same thing is kept.
        if (vo != null && vo.Matches(spec) && shownObject == o) {
            Fit();
            return this;
        }
        Clear();
        vo = VisualObject.CreateVO(spec);
        if (vo == null) { return this; }
        if (o != null) { o.Do(Events.EditVisualObject, vo); }
        shownObject = o;
        vo.transform.SetParent(transform, false);
        vo.gameObject.SetLayerRecursively(LayerMask.NameToLayer("UI"));
        vo.SetShadowsActive(false);
        Fit();
        return this;
    }

    bool HasAnimation(string id) {
        return vo != null && vo.spec != null && vo.spec.fbx != null && vo.spec.fbx.animationsById != null
            && vo.spec.fbx.animationsById.ContainsKey(id);
    }

    // Turns, scales and centres the model in the rectangle.
    void Fit() {
        if (vo == null) { return; }
        var rect = rectTransform.rect;
        float room = Mathf.Min(rect.width, rect.height) * FillFraction;
        var bounds = vo.spec != null && vo.spec.fbx != null ? vo.spec.fbx.angleZeroBounds : new Bounds();
        float extent = Mathf.Max(bounds.size.x, Mathf.Max(bounds.size.y, bounds.size.z));
        float scale = (extent > 0f ? room / extent : room) * _shownFraction;
        vo.SetEulerAngles(eulerAngles, true);
        vo.SetScale(Vector3.one * scale, true, false);
        var middle = rectTransform.TransformPoint(new Vector2(rect.x + rect.width / 2f, rect.y + rect.height / 2f));
        vo.SetPosition(middle - Quaternion.Euler(eulerAngles) * (bounds.center * scale), true);
    }
}
