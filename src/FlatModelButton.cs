using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A flat button showing a 3D model (a ModelWrapper) over a label. Desaturate greys the model out.
/// </summary>
public class FlatModelButton : BasicButton {
    // The part of the button's height that the label takes at its bottom.
    const float TextHeight = 0.25f;
    static readonly Color DesaturatedTint = new Color(0.5f, 0.5f, 0.5f, 0.6f);

    public ModelWrapper model;
    public TextWrapper textWrapper;
    bool desaturated;

    public override void CreateUI() {
        base.CreateUI();
        Add(out model).Anchor(0f, 1f, TextHeight, 1f).Finish();
        Add(out textWrapper).Anchor(0f, 1f, 0f, TextHeight).Finish();
        textWrapper.Alignment(TMPro.TextAlignmentOptions.Midline);
    }

    public virtual FlatModelButton Text(string text) {
        textWrapper.Text(text);
        return this;
    }

    // Shows the object's model, or the model of the spec with that id.
    public virtual FlatModelButton Model(ObjectData o) {
        model.Model(o);
        UpdateTint();
        return this;
    }

    public virtual FlatModelButton Model(string specId) {
        model.Model(specId);
        UpdateTint();
        return this;
    }

    // Shows no model.
    public virtual FlatModelButton Clear() {
        model.Clear();
        return this;
    }

    public virtual FlatModelButton Desaturate() {
        desaturated = true;
        UpdateTint();
        return this;
    }

    public virtual FlatModelButton Resaturate() {
        desaturated = false;
        UpdateTint();
        return this;
    }

    void UpdateTint() {
        var graphic = model.GetComponent<Graphic>();
        if (graphic != null) { graphic.color = desaturated ? DesaturatedTint : Color.white; }
    }

    // Whether a mask above (a scroll view's) clips the button.
    public virtual FlatModelButton SetMaskable(bool maskable = true) {
        background.maskable = maskable;
        if (textWrapper != null) { textWrapper.text.maskable = maskable; }
        model.SetMaskable(maskable);
        return this;
    }

    // The button's own setters can follow these in a chain.
    public override FlatModelButton OnClick(Action callback) {
        base.OnClick(callback);
        return this;
    }

    public override FlatModelButton Tooltip(string tooltip) {
        base.Tooltip(tooltip);
        return this;
    }

    public override FlatModelButton OnRightClick(Action callback) {
        base.OnRightClick(callback);
        return this;
    }
}
