using UnityEngine;

/// <summary>
/// Marks a collider that belongs to a visual object, so a raycast hit on it can be traced back to
/// the object (Control.RayCastForVisualObject).
/// </summary>
public class SubCollider : MonoBehaviour
{
    public VisualObject visualObject;

    public VisualObject GetVisualObject()
    {
        if (visualObject == null)
        {
            visualObject = GetComponentInParent<VisualObject>();
        }
        return visualObject;
    }
}
