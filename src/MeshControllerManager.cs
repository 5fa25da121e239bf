using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Advances the animations of mesh controllers outside the shared collections, once a frame.
/// A controller is added when it starts an animation and dropped when nothing plays on it any
/// more, when it is destroyed, or when its visual object goes back to the pool.
/// </summary>
public class MeshControllerManager
{
    private List<MeshController> meshControllers = new List<MeshController>();
    private HashSet<MeshController> registered = new HashSet<MeshController>();

    public void AddMeshController(MeshController mc)
    {
        if (registered.Add(mc))
        {
            meshControllers.Add(mc);
        }
    }

    /// <summary>
    /// Drops every controller under the visual object, including extra meshes parented to it.
    /// </summary>
    public void RemoveVisualObject(VisualObject vo)
    {
        for (int i = meshControllers.Count - 1; i >= 0; i--)
        {
            MeshController mc = meshControllers[i];
            if (mc.destroyed || mc == null || mc.GetComponentInParent<VisualObject>() == vo)
            {
                RemoveAt(i);
            }
        }
    }

    public void Update()
    {
        // Walked backwards so finished controllers can be removed on the way.
        for (int i = meshControllers.Count - 1; i >= 0; i--)
        {
            MeshController mc = meshControllers[i];
            if (mc == null || !mc.UpdateAnimation(Time.deltaTime))
            {
                RemoveAt(i);
            }
        }
    }

    private void RemoveAt(int i)
    {
        MeshController mc = meshControllers[i];
        meshControllers.RemoveAt(i);
        registered.Remove(mc);
        mc.Unregistered();
    }
}
