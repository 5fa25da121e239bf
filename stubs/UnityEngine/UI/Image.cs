// Stand-in for UnityEngine.UI.Image: a graphic showing a sprite; it holds the sprite.
namespace UnityEngine.UI {
    public class Image : MaskableGraphic {
        public Sprite sprite { get; set; }
    }
}
