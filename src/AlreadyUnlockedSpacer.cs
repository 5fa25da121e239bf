using TMPro;
using UnityEngine.UI;

/// <summary>
/// Fills a research grid's cell for an item that can no longer be researched: the item's model,
/// desaturated when it is already unlocked, and its name, on a background coloured by the style's
/// backgroundColor.
/// </summary>
public class AlreadyUnlockedSpacer : UIObject {
    public Image background;
    public ModelWrapper model;
    public TextWrapper textWrapper;
    public ObjectSpec spec;

    public override void CreateUI() {
        base.CreateUI();
        background = GetOrAdd<Image>();
        Add(out model).Anchor(0f, 0.4f, 0f, 1f).Finish();
        Add(out textWrapper).Anchor(0.4f, 1f, 0f, 1f).Finish();
        textWrapper.Alignment(TextAlignmentOptions.MidlineLeft).Margin(10f, 10f, 0f, 0f);
    }

    public override void Style() {
        base.Style();
        background.color = style.backgroundColor;
    }

    public virtual AlreadyUnlockedSpacer Spec(ObjectSpec spec, bool desaturate) {
        this.spec = spec;
        model.Model(spec);
        if (model.vo != null) {
            if (desaturate) { model.vo.SwitchToDesaturatedMaterials(); }
            else { model.vo.SwitchToDefaultMaterials(false); }
        }
        textWrapper.Text(SS.Get(spec.GetModifiedId()));
        return this;
    }

    public virtual AlreadyUnlockedSpacer SetMaskable(bool maskable = true) {
        model.SetMaskable(maskable);
        return this;
    }
}
