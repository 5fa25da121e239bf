// Stand-in for UnityEngine.UI.Mask and RectMask2D: they would clip their children when drawn; here
// they only mark the object.
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    public class Mask : UIBehaviour { }

    public class RectMask2D : UIBehaviour { }
}
