/// <summary>
/// A flat toggle button showing a 3D model (a ModelWrapper) over its whole face.
/// </summary>
public class FlatModelToggleButton : BasicToggleButton {
    public ModelWrapper model;

    public override void CreateUI() {
        base.CreateUI();
        Add(out model).Anchor(UIAnchor.Stretch).Finish();
    }

    // Shows the spec's model.
    public virtual FlatModelToggleButton Model(ObjectSpec spec) {
        model.Model(spec);
        return this;
    }
}
