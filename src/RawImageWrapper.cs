using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A widget showing a texture (a thumbnail or picture loaded at run time) on an engine RawImage.
/// A texture it was given to own is destroyed by CleanUp, or when another one replaces it; a
/// shared one (such as the screenshot camera's current thumbnail) is left alone.
/// </summary>
public class RawImageWrapper : UIObject {
    static readonly Color Clear = new Color(1f, 1f, 1f, 0f);

    public RawImage rawImage;
    bool shared;

    public override void CreateUI() {
        base.CreateUI();
        rawImage = GetOrAdd<RawImage>();
        rawImage.color = Clear;
    }

    /// <summary>
    /// Shows the texture; with a width above 0 (screen pixels) the widget takes that width and the
    /// height that keeps the texture's proportions.
    /// </summary>
    public virtual RawImageWrapper Texture(Texture2D texture, float width = 0f, bool shared = false) {
        if (rawImage.texture != null && rawImage.texture != texture) { DestroyOwnTexture(); }
        rawImage.texture = texture;
        rawImage.color = texture != null ? Color.white : Clear;
        this.shared = shared;
        if (width > 0f && texture != null && texture.width > 0) {
            FixedWidth(width);
            FixedHeight(width * texture.height / texture.width);
        }
        return this;
    }

    public Texture2D GetTexture() {
        return rawImage.texture as Texture2D;
    }

    // Shows nothing, destroying the texture if it was its own.
    public virtual RawImageWrapper CleanUp() {
        DestroyOwnTexture();
        rawImage.texture = null;
        rawImage.color = Clear;
        return this;
    }

    void DestroyOwnTexture() {
        if (rawImage.texture != null && !shared) { Destroy(rawImage.texture); }
        shared = false;
    }
}
