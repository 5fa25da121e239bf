using UnityEngine;

/// <summary>
/// A window that the WindowManager opens, places, refreshes and dismisses.
/// </summary>
public interface IWindow {
    GameObject gameObject { get; }
    RectTransform rectTransform { get; }
    // Whether dismissing all windows closes this one too.
    bool dismissable { get; }
    // An immobile window stays where it is and is not moved when windows are tidied.
    bool immobile { get; }
    // Called regularly while the window is open.
    void UpdateValues();
    void OnOpen();
    // Called once the window was closed.
    void PostDismiss();
}
