using UnityEngine.UI;

/// <summary>
/// A Layout on a background image coloured by the style's backgroundColor.
/// </summary>
public class LayoutPanel : Layout {
    public Image background;

    public override void CreateUI() {
        base.CreateUI();
        background = GetOrAdd<Image>();
    }

    public override void Style() {
        base.Style();
        background.color = style.backgroundColor;
    }
}
