// Stand-in for UnityEngine.UI.ColorBlock: the tints of a Selectable in each of its states.
using System;

namespace UnityEngine.UI {
    public struct ColorBlock : IEquatable<ColorBlock> {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }

        public static ColorBlock defaultColorBlock {
            get {
                return new ColorBlock {
                    normalColor = Color.white,
                    highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
                    pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
                    selectedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
                    disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
                    colorMultiplier = 1f,
                    fadeDuration = 0.1f
                };
            }
        }

        /// <summary>
        /// Unlike Unity's ColorBlock, this stub has no == or != operators; compare blocks with
        /// Equals.
        /// </summary>
        public bool Equals(ColorBlock other) {
            return normalColor.Equals(other.normalColor) && highlightedColor.Equals(other.highlightedColor) && pressedColor.Equals(other.pressedColor)
                && selectedColor.Equals(other.selectedColor) && disabledColor.Equals(other.disabledColor)
                && colorMultiplier.Equals(other.colorMultiplier) && fadeDuration.Equals(other.fadeDuration);
        }
        public override bool Equals(object obj) { return obj is ColorBlock other && Equals(other); }
        public override int GetHashCode() { return HashCode.Combine(normalColor, highlightedColor, pressedColor, selectedColor, disabledColor, colorMultiplier, fadeDuration); }
    }
}
