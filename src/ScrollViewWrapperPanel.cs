using UnityEngine.UI;

/// <summary>
/// A ScrollViewWrapper on a background image coloured by the style's backgroundColor.
/// </summary>
public class ScrollViewWrapperPanel : ScrollViewWrapper {
    public Image background;

    public override void CreateUI() {
        background = GetOrAdd<Image>();
        base.CreateUI();
    }

    public override void Style() {
        base.Style();
        background.color = style.backgroundColor;
    }
}
