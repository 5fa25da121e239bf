// Stand-in for UnityEngine.UI.RawImage: a graphic showing a texture; it holds the texture.
namespace UnityEngine.UI {
    public class RawImage : MaskableGraphic {
        public Texture texture { get; set; }
    }
}
