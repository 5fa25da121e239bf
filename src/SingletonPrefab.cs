using UnityEngine;

/// <summary>
/// Base of a behaviour that the scene holds once. The instance is the component of type T in the
/// scene: it is set when the component wakes, and looked up in the scene when it is asked for
/// before that or after the old one was destroyed.
/// </summary>
public class SingletonPrefab<T> : MonoBehaviour where T : MonoBehaviour {
    private static T _instance;

    public static T instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<T>();
            }
            return _instance;
        }
    }

    protected virtual void Awake() {
        // The newest one awake is the instance, so a scene built again points at its own copy.
        _instance = this as T;
    }
}
