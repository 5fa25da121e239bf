/*
 * Manages the visual objects that show one object's FBX model, reacting to events of the owning
 * object and passing view changes on to them on the render thread. RegisterCallbacks binds the
 * events to handlers, and Init has to run before the others because most handlers read spec.
 * AssignToGameScene builds one visual object per instance, at least one, and UnassignToGameScene
 * recycles them and clears the array. The vos array is shared between the render thread and
 * callers and is guarded by VOLock. Queued updates look up their target by index when they run and
 * are dropped if it is missing, and handlers without an index act on instance 0.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FBXData : ObjectDataChild
{
    FBXSpec spec;

    VisualObject[] vos;

    /// <summary>
    /// Guards creating, filling, clearing and reading vos, which happens both in queued
    /// render-thread work and in direct calls.
    /// </summary>
    object VOLock = new object();

    /// <summary>
    /// Do events carry arguments and return nothing, while Get events return a value to the caller.
    /// </summary>
    public override void RegisterCallbacks()
    {
        o.RegisterDo(this, Events.Init, Init);
        o.RegisterDo(this, Events.AssignToGameScene, AssignToGameScene);
        o.RegisterDo(this, Events.PostAssignToGameScene, PostAssignToGameScene);
        o.RegisterDo(this, Events.UnassignToGameScene, UnassignToGameScene);
        o.RegisterDo<VisualObject>(this, Events.AssignVisualObject, AssignVisualObject);

        o.RegisterGet(this, Events.GetVisualObject, GetVisualObject);
        o.RegisterGet<int, VisualObject>(this, Events.GetVisualObjectByIndex, GetVisualObjectByIndex);

        o.RegisterDo<Vector3, int>(this, Events.ViewPositionAngleUpdated, ViewPositionAngleUpdated);
        o.RegisterDo<Vector3>(this, Events.ViewPositionUpdated, ViewPositionUpdated);
        o.RegisterDo<Vector3, int>(this, Events.ViewPositionUpdatedByIndex, ViewPositionUpdatedByIndex);

        o.RegisterDo<int>(this, Events.ViewAngleUpdated, ViewAngleUpdated);
        o.RegisterDo<int, int>(this, Events.ViewAngleUpdatedByIndex, ViewAngleUpdatedByIndex);

        o.RegisterDo<Quaternion>(this, Events.ViewRotationUpdated, ViewRotationUpdated);
        o.RegisterDo<Quaternion, int>(this, Events.ViewRotationUpdatedByIndex, ViewRotationUpdatedByIndex);

        o.RegisterDo<AnimationData>(this, Events.SetAnimation, SetAnimation);
        o.RegisterDo<AnimationData, int>(this, Events.SetAnimationByIndex, SetAnimationByIndex);

        o.RegisterDo<SoundData>(this, Events.PlaySoundInternal, PlaySound);
        o.RegisterDo<SoundData, int>(this, Events.PlaySoundByIndexInternal, PlaySoundByIndex);

        o.RegisterDo<float, int>(this, Events.SetSizeByIndex, SetSizeByIndex);
        o.RegisterDo<List<int>, List<int>>(this, Events.SelectMeshes, SelectMeshes);
        o.RegisterDo<float>(this, Events.SetDirtyness, SetDirtyness);
        o.RegisterDo(this, Events.ShadowSettingUpdate, ShadowSettingUpdate);

        o.RegisterGet(this, Events.GetCenter, GetCenter);
    }

    void Init()
    {
        spec = o.GetSpec().fbx;
    }

    /// <summary>
    /// The instance count is read outside the lock, so the null check is repeated inside it. Scene
    /// registration, collider bounds and audio setup are deferred to the render thread after the
    /// slot is filled.
    /// </summary>
    void AssignVisualObject(VisualObject vo)
    {
        int index = 0;
        int numberOfInstances = 1;

        // A count of 0 is treated as 1, so there is always a slot 0 for vo.
        if (vos == null)
        {
            numberOfInstances = o.Get<int>(Events.GetNumberOfInstances);
            if (numberOfInstances == 0) numberOfInstances = 1;
        }

        lock (VOLock)
        {
            if (vos == null) vos = new VisualObject[numberOfInstances];
            
            vos[index] = vo; 
            vo.AssignObjectData(o);
        }

        RenderThread.Do(() =>
        {
            vo.AddToVisualObjectManagerIfAppropriate();
            vo.UpdateColliderBounds();
            o.Do(Events.SetupAudio, vo);
        });
    }

    /// <summary>
    /// Sizes the array from the instance count, with 0 meaning 1. For example, 3 instances give
    /// three visual objects, each fetched from the spec.
    /// </summary>
    void AssignToGameScene()
    {
        if (spec.dontAppearInGameWorld)
        {
            return;
        }

        int numberOfVOs = o.Get<int>(Events.GetNumberOfInstances);
        if (numberOfVOs == 0) numberOfVOs = 1;

        RenderThread.Do(() =>
        {
            lock (VOLock)
            {
                vos = new VisualObject[numberOfVOs];

                for (int i = 0; i< vos.Length; i++)
                {
                    vos[i] = spec.GetVO();
                    // EditVisualObject runs before the object data is assigned and the object is
                    // registered. PostEditVisualObject runs last, after audio setup.
                    o.Do(Events.EditVisualObject, vos[i]);
                    vos[i].AssignObjectData(o);
                    vos[i].AddToVisualObjectManagerIfAppropriate();
                    vos[i].UpdateColliderBounds();
                    o.Do(Events.SetupAudio, vos[i]);
                    o.Do(Events.PostEditVisualObject, vos[i]);
                }
            }
        });
    }

    /// <summary>
    /// The animation goes through the SetAnimation event rather than a direct call, so the id
    /// conversion and speed scaling in SetAnimationByIndex still apply.
    /// </summary>
    void PostAssignToGameScene()
    {
        if (spec.defaultAnimation != null && !spec.dontPlayDefaultAnimationAutomatically)
            o.Do(Events.SetAnimation, AnimationData.Create(spec.defaultAnimation));
    }

    /// <summary>
    /// Skips empty slots and recycles the rest into the game scene.
    /// </summary>
    void UnassignToGameScene()
    {
        if (spec.dontAppearInGameWorld)
        {
            return;
        }

        RenderThread.Do(() =>
        {
            lock (VOLock)
            {
                for (int i = 0; i < vos.Length; i++)
                {
                    if (vos[i] == null) continue;
                    vos[i].RemoveFromVisualObjectManagerIfAppropriate();
                    SingletonPrefab<Backbone>.instance.gameScene.RecycleMono(vos[i]);
                }
                // After this, the getters return null until visual objects are assigned again.
                vos = null;
            }
        });
    }

    public VisualObject GetVisualObject() { return GetVisualObjectByIndex(0); }

    public VisualObject GetVisualObjectByIndex(int index)
    {
        lock (VOLock)
        {
            // Returns null when nothing is assigned or the index is past the end of the array.
            if (vos == null || 
                index >= vos.Length) return null;
            return vos[index];
        }
    }

    void ViewPositionUpdated(Vector3 position)
    {
        ViewPositionUpdatedByIndex(position, 0);
    }

    void ViewPositionAngleUpdated(Vector3 position, int angle)
    {
        // The angle is used as the yaw around the Y axis only. X and Z stay zero.
        RenderThread.Do(() =>
        {
            VisualObject vo = GetVisualObjectByIndex(0);
            if (vo != null)
                vo.SetPositionAndAngles(position, new Vector3(0.0f, angle, 0.0f), false);
        });
    }

    /// <summary>
    /// The static delegates take the instance, index and value as arguments instead of capturing
    /// them. The lookup happens when the queued work runs, so an unassign that ran in between turns
    /// the update into a no-op.
    /// </summary>
    static System.Action<FBXData, int, Vector3> setPositionOnRenderThread = (FBXData fbxData, int index, Vector3 position) =>
    {
        VisualObject vo = fbxData.GetVisualObjectByIndex(index);
        if (vo != null)
        {
            vo.SetPosition(position, false);
        }
    };

    void ViewPositionUpdatedByIndex(Vector3 position, int index)
    {
        RenderThread.Do(setPositionOnRenderThread, this, index, position);
    }

    void ViewAngleUpdated(int angle)
    {
        ViewAngleUpdatedByIndex(angle, 0);
    }

    static System.Action<FBXData, int, int> setEulerAnglesOnRenderThread = (FBXData fbxData, int index, int angle) =>
    {
        VisualObject vo = fbxData.GetVisualObjectByIndex(index);
        if (vo != null)
        {
            vo.SetEulerAngles(new Vector3(0.0f, angle, 0.0f), false);
        }
    };

    void ViewAngleUpdatedByIndex(int angle, int index)
    {
        RenderThread.Do(setEulerAnglesOnRenderThread, this, index, angle);
    }

    void ViewRotationUpdated(Quaternion rotation)
    {
        ViewRotationUpdatedByIndex(rotation, 0);
    }

    static System.Action<FBXData, int, Quaternion> setRotationOnRenderThread = (FBXData fbxData, int index, Quaternion rotation) =>
    {
        VisualObject vo = fbxData.GetVisualObjectByIndex(index);
        if (vo != null)
        {
            vo.SetRotation(rotation);
        }
    };

    void ViewRotationUpdatedByIndex(Quaternion rotation, int index)
    {
        RenderThread.Do(setRotationOnRenderThread, this, index, rotation);
    }

    void SetAnimation(AnimationData animationData)
    {
        SetAnimationByIndex(animationData, 0);
    }

    /// <summary>
    /// When there is no visual object at the index, the animation data is returned to its pool
    /// instead of being played.
    /// </summary>
    static System.Action<FBXData, int, AnimationData> doAnimationOnRenderThread = (FBXData fbxData, int index, AnimationData animationData) =>
    {
        VisualObject vo = fbxData.GetVisualObjectByIndex(index);
        if (vo != null)
            vo.DoAnimation(animationData);
        else
            animationData.ReturnToPool();
    };

    /// <summary>
    /// First the id is converted, keeping the current id as the default, and then the change is
    /// announced. Next, movement speed is scaled and the id, blend id and return id are mapped to
    /// FBX animation ids. Only after that is the work queued.
    /// </summary>
    void SetAnimationByIndex(AnimationData animationData, int index)
    {
        animationData.id = o.GetWithDefault(Events.ConvertAnimation, animationData.id, animationData.id);

        o.Do(Events.AnimationHasBeenSet, animationData);

        if (animationData.isMovementAnimation && spec.animationMovementSpeed != 0.0f)
        {
            // For example, a speed of 2 with an animationMovementSpeed of 4 becomes 0.5. A zero
            // movement speed skips this step, which avoids dividing by zero.
            animationData.speed = animationData.speed / spec.animationMovementSpeed;
        }
        animationData.fbxAnimationId = spec.GetAnimation(animationData.id);
        if (animationData.blendId != null)
        {
            animationData.blendFbxId = spec.GetAnimation(animationData.blendId);
        }
        if (animationData.returnTo != null)
        {
            animationData.returnTo = spec.GetAnimation(animationData.returnTo);
        }

        RenderThread.Do(doAnimationOnRenderThread, this, index, animationData);
    }

    void PlaySound(SoundData data)
    {
        PlaySoundByIndex(data, 0);
    }

    /// <summary>
    /// The sound is queued to the render thread and is silently skipped if no visual object exists
    /// at the index when the work runs.
    /// </summary>
    void PlaySoundByIndex(SoundData data, int index)
    {
        RenderThread.Do(() =>
        {
            VisualObject vo = GetVisualObjectByIndex(index);

            if (vo != null)
            {
                vo.PlaySound(data);
            }
        });
    }

    void SetSizeByIndex(float size, int index)
    {
        RenderThread.Do(() =>
        {
            VisualObject vo = GetVisualObjectByIndex(index);

            if (vo != null)
            {
                // Which meshes are scaled, and whether the transform is scaled, both come from the
                // spec.
                vo.SetSize(size, spec.scaleTheseMeshes, spec.scaleTransform);
            }
        });
    }

    /// <summary>
    /// Dirtiness is applied to instance 0 only.
    /// </summary>
    void SetDirtyness(float dirtyness)
    {
        RenderThread.Do(() =>
        {
            VisualObject vo = GetVisualObjectByIndex(0);
            if (vo != null)
            {
                vo.SetDirtyness(dirtyness);
            }
        });
    }

    /// <summary>
    /// The mesh selection is applied to instance 0 only, and the choice is made by the spec's
    /// selectMesh from the two number lists.
    /// </summary>
    void SelectMeshes(List<int> parameterNumbers, List<int> randomNumbers)
    {
        RenderThread.Do(() =>
        {
            VisualObject vo = GetVisualObjectByIndex(0);
            if (vo != null)
            {
                spec.selectMesh.SelectMeshes(vo, parameterNumbers, randomNumbers, null, o);
            }
        });
    }

    /// <summary>
    /// Rotates the spec's center about Y by the object's angle. For example, an angle of 90 turns a
    /// center at (1,0,0) into (0,0,-1).
    /// </summary>
    Vector3 GetCenter()
    {
        return Quaternion.Euler(0, o.Get<int>(Events.GetAngle), 0) * spec.GetCenter();
    }

    public void ShadowSettingUpdate()
    {
        // Objects whose spec has a voCollection are left untouched.
        if (spec.voCollection != null) return;
        
        if (vos != null)
        {
            for (int i = 0; i < vos.Length; i++)
            {
                VisualObject vo = GetVisualObjectByIndex(i);
                if (vo == null) continue;
                // Shadows are switched back on first, so the listed meshes and the detail check
                // below start from a full reset each time the setting changes.
                vo.SetShadowsActive(true);
                if (spec.disableShadowMeshes != null)
                {
                    for (int m = 0; m < spec.disableShadowMeshes.Length; m++)
                    {
                        vo.DisableShadow(spec.disableShadowMeshes[m]);
                    }
                }
                // With a global detail level of 0 the left side is 2, so specs with a level below
                // 2 lose all shadows. With a level of 2 the left side is 0, so only specs with a
                // negative level lose them.
                if (-GlobalSave.instance.shadowDetailLevel + 2 > spec.shadowDetailLevel)
                {
                    vo.DisableAllShadows();
                }
            }
        }
    }
}
