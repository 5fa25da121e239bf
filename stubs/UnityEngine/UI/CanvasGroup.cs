// Stand-in for UnityEngine.CanvasGroup: alpha and input settings for an object and its children.
// alpha holds its value (nothing is drawn); interactable false makes the Selectables below it
// refuse clicks.
namespace UnityEngine {
    public sealed class CanvasGroup : Behaviour {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;

        // Whether groups on the object or its parents let Selectables there be interacted with.
        internal static bool AllowInteraction(GameObject go) {
            for (var t = go.transform; t != null; t = t.parent) {
                foreach (var g in t.gameObject.GetComponents<CanvasGroup>()) {
                    if (g.enabled && !g.interactable) { return false; }
                }
            }
            return true;
        }
    }
}
