using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A widget on an image coloured by the style's backgroundColor, or showing a sprite given by name.
/// </summary>
public class Panel : UIObject {
    public Image image;

    public override void CreateUI() {
        base.CreateUI();
        image = GetOrAdd<Image>();
    }

    public override void Style() {
        base.Style();
        image.color = style.backgroundColor;
    }

    // Shows the named sprite, untinted, over the whole widget.
    public virtual Panel Image(string spriteName) {
        image.sprite = ImageWrapper.GetSprite(spriteName);
        image.color = Color.white;
        return this;
    }
}
