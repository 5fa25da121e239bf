using TMPro;

/// <summary>
/// A grid cell showing a spec's model with a caption under it.
/// </summary>
public class ModelTextWrapper : UIObject {
    // Where the caption ends and the model starts, up the cell.
    public const float CaptionTop = 0.3f;

    public ModelWrapper model;
    public TextWrapper textWrapper;

    public override void CreateUI() {
        base.CreateUI();
        Add(out model).Anchor(0f, 1f, CaptionTop, 1f).Finish();
        Add(out textWrapper).Anchor(0f, 1f, 0f, CaptionTop).Finish();
        textWrapper.Alignment(TextAlignmentOptions.Top);
    }

    public virtual ModelTextWrapper Model(ObjectSpec spec) {
        model.Model(spec);
        return this;
    }

    public virtual ModelTextWrapper Text(string text) {
        textWrapper.Text(text);
        return this;
    }

    public virtual ModelTextWrapper SetMaskable(bool maskable = true) {
        model.SetMaskable(maskable);
        return this;
    }
}
