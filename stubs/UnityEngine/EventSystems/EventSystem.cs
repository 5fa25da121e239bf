// Stand-in for UnityEngine.EventSystems.EventSystem: the scene's input dispatcher; no input arrives here,
// so it only names the system that event data belongs to.
namespace UnityEngine.EventSystems {
    public class EventSystem : UIBehaviour { }
}
