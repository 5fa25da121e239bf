/*
 * Pool of inactive VisualObjects for one spec, reused last-in first-out. GetInstance pops and
 * reactivates a pooled object, or builds one from the spec's FBX model or prefab under the game
 * scene. ReturnToPool resets the object's data, animation, scale, materials and layer, deactivates
 * it and pushes it back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MonoPool
{
    bool fbx;
    Stack<VisualObject> list;
    ObjectSpec spec;
    private float greyFishScale;

    public MonoPool(ObjectSpec spec)
    {
        this.spec = spec;
        fbx = spec.fbx != null;
        if (!fbx && spec.prefab == null)
        {
            Debug.LogException(new Exception("Error: no prefab or fbx behaviour on this object spec: " + spec.id));
            return;
        }

        list = new Stack<VisualObject>();
    }

    public VisualObject GetInstance()
    {
        VisualObject vo;
        if (list.Count > 0)
        {
            vo = list.Pop();
            vo.gameObject.SetActive(true);
            vo.PulledFromMonoPoolForReuse();
        }
        else
        {
            GameObject go;
            if (fbx)
            {
                go = new GameObject();
                vo = go.AddComponent<VisualObject>();
                vo.AssignFBXModel(spec, "Standard");
            }
            else
            {
                go = SingletonPrefab<Backbone>.instance.resourceManager.CreatePrefabGameObject(spec.prefab.name);
                foreach (var meshRenderer in go.GetComponentsInChildren<MeshRenderer>())
                {
                    // Each MeshRenderer in the prefab gets a MeshController before the
                    // VisualObject itself is set up.
                    meshRenderer.gameObject.AddComponent<MeshController>().SetupPrefab();
                }
                vo = go.AddComponent<VisualObject>();
                vo.SetupPrefab();
                vo.spec = spec;
            }
            go.name = spec.id;
            go.transform.parent = SingletonPrefab<Backbone>.instance.gameScene.transform;
        }
        return vo;
    }

    public void ReturnToPool(VisualObject vo)
    {
        SingletonPrefab<Backbone>.instance.meshControllerManager.RemoveVisualObject(vo);
        vo.AssignObjectData(null);
        if (vo.IsHasAnimationOrMovesConstantly())
            vo.DoAnimation(null);
        vo.SetScale(Vector3.one, false, true);
        vo.gameObject.SetActive(false);
        if (vo.voCollection != null)
            vo.voCollection.RemoveVO(vo);
        vo.SwitchToDefaultMaterials(false);
        vo.SetDynamicProperties(0.0f, null, null, 0.0f);
        if (vo.dirtynessNotZero)
            vo.SetDirtyness(0.0f);
        vo.ClearExtraMeshes();
        // Resets the whole hierarchy to the Default layer so a reused object starts on the normal
        // layer.
        vo.gameObject.SetLayerRecursively(LayerMask.NameToLayer("Default"));
        list.Push(vo);
    }
}
