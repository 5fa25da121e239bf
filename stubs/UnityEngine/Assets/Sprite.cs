// Stand-in for UnityEngine.Sprite: a named image asset, drawn by nothing here.
namespace UnityEngine {
    public class Sprite : Object {
        internal Sprite() { }
        public Texture2D texture { get; internal set; }
    }
}
