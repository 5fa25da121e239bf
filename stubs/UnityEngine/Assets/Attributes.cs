// Stand-in for the editor attributes src puts on fields: they only label fields for the
// engine's inspector, so here they hold their text and do nothing.
using System;

namespace UnityEngine {
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class TooltipAttribute : Attribute {
        public readonly string title;
        public readonly string tooltip;
        public TooltipAttribute(string title, string tooltip) {
            this.title = title;
            this.tooltip = tooltip;
        }
    }
}
