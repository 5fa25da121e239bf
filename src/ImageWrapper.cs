using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A widget showing a sprite found by name among the loaded sprites, tinted by the style's icon
/// colour unless given a colour of its own.
/// </summary>
public class ImageWrapper : UIObject {
    public Image image;
    public bool preserveAspect;
    public bool raycastTarget = true;
    // Only the sprite's border is drawn, not its middle.
    public bool borderOnly;

    // The loaded sprite of that name, or none (a missing sprite leaves the image blank).
    public static Sprite GetSprite(string spriteName) {
        var backbone = Backbone.instance;
        Sprite sprite;
        if (spriteName != null && backbone != null && backbone.resourceManager != null && backbone.resourceManager.spriteByName != null
            && backbone.resourceManager.spriteByName.TryGetValue(spriteName, out sprite)) {
            return sprite;
        }
        return null;
    }

    public override void CreateUI() {
        base.CreateUI();
        image = GetOrAdd<Image>();
    }

    public override void Style() {
        base.Style();
        image.color = style.iconColorBlock.normalColor;
    }

    /// <summary>
    /// Shows the named sprite at scale times its own size. Without raycastTarget the image lets
    /// the pointer through to what is under it.
    /// </summary>
    public virtual ImageWrapper Image(string spriteName, float scale = 1f, bool raycastTarget = true) {
        image.sprite = GetSprite(spriteName);
        image.enabled = true;
        this.raycastTarget = raycastTarget;
        if (image.sprite != null && image.sprite.texture != null) {
            Width(image.sprite.texture.width * scale).Height(image.sprite.texture.height * scale);
        }
        return this;
    }

    // Shows the named sprite untinted, filling the widget.
    public virtual ImageWrapper BackgroundImage(string spriteName) {
        image.sprite = GetSprite(spriteName);
        image.enabled = true;
        image.color = UnityEngine.Color.white;
        return this;
    }

    // Shows nothing until the next sprite.
    public virtual ImageWrapper Clear() {
        image.sprite = null;
        image.enabled = false;
        return this;
    }

    public virtual ImageWrapper Color(Color color) {
        image.color = color;
        return this;
    }

    public virtual ImageWrapper SetBorderOnly(bool value) {
        borderOnly = value;
        return this;
    }

    // The sprite keeps its proportions within the widget.
    public virtual ImageWrapper PreserveAspectRatio() {
        preserveAspect = true;
        return this;
    }
}
