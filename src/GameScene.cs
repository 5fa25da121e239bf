/*
 * Pools and hands out VisualObjects per object spec, owns the point meshes, fade and
 * transformation managers, and runs the animations that place tiles, walls and objects. Instances
 * come from GetInstance and go back through RecycleMono, which finds the pool by the object's
 * voId. Each animate method builds objects and starts an animation. Its completion callback hands
 * the results to the model thread, which may post work back to the render thread. Clear tears all
 * of this down, the pools included.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameScene : BaseGameObject
{
    private FadeManager _fadeManager;
    /// <summary>
    /// Adds the component on first access, so all callers share one FadeManager.
    /// transformationManager works the same way, and visualDebugger is created with new.
    /// </summary>
    public FadeManager fadeManager => _fadeManager == null ? _fadeManager = gameObject.AddComponent<FadeManager>() : _fadeManager;
    private TransformationManager _transformationManager;
    public TransformationManager transformationManager => _transformationManager == null ? _transformationManager = gameObject.AddComponent<TransformationManager>() : _transformationManager;
    private VisualDebugger _visualDebugger;
    public VisualDebugger visualDebugger => _visualDebugger == null ? _visualDebugger = new VisualDebugger() : _visualDebugger;
    Dictionary<string, MonoPool> monoPools = new Dictionary<string, MonoPool>();
    public Dictionary<PointType, PointMesh> pointMeshByType = new Dictionary<PointType, PointMesh>();

    int _GameTimeID;

    // Use this for initialization
    void Start ()
    {
        // Caches the shader property ID so UpdateValues can set _GameTime without a string lookup.
        _GameTimeID = Shader.PropertyToID("_GameTime");
        CreatePointMesh(PointType.Ecology, 1.2f, 0.45f);
        CreatePointMesh(PointType.Science, 1.2f, 0.45f);
        CreatePointMesh(PointType.Prestige, 3.6f, 3.214f);
        CreatePointMesh(PointType.NegPrestige, 3.6f, 3.214f);
    }

    private void CreatePointMesh(PointType type, float height, float duration)
    {
        PointMesh p = new GameObject { name = type + "PointMesh" }.AddComponent<PointMesh>();
        // Names come from the enum: Science gives "ScienceMaterial" and "scienceGainSound". The
        // second argument is height divided by duration, 1.2/0.45 ≈ 2.67 for Ecology and 3.6/3.214
        // ≈ 1.12 for Prestige.
        p.Setup(type + "Material", height / duration, duration, type.ToString().ToLowerInvariant() + "GainSound", 1.5f, 0.5f);
        pointMeshByType[type] = p;
    }

    public VOCollectionManager voCollectionManager = new VOCollectionManager();

    MonoPool GetMonoPool(ObjectSpec spec)
    {
        string id = spec.id;
        MonoPool monoPool;
        if (!monoPools.TryGetValue(id, out monoPool))
        {
            monoPool = new MonoPool(spec);
            monoPools[id] = monoPool;
            return monoPool;
        }
        return monoPool;
    }

    internal void SetPointFloatOff(bool b)
    {
        foreach (PointMesh p in pointMeshByType.Values)
        {
            p.SetVisible(b);
        }
    }

    public VisualObject GetInstance(ObjectSpec spec)
    {
        // Volume is reset to full because RecycleMono mutes the AudioSource before pooling it.
        VisualObject vo = GetMonoPool(spec).GetInstance();
        if (vo.HasAudioSource())
        {
            vo.audioSource.volume = 1.0f;
        }
        return vo;
    }

    public void RecycleMono(VisualObject vo)
    {
        if (vo == null)
        {
            Debug.LogError("Error: vo should not be null.");
            return;
        }
        if (vo.HasAudioSource())
        {
            // Stops, mutes and unregisters the source so a pooled object plays nothing while
            // inactive.
            vo.audioSource.Pause();
            vo.audioSource.Stop();
            vo.audioSource.volume = 0.0f;
            backbone.soundManager.RemoveAtmosphereSource(vo.audioSource);
        }
        // The object's voId must name a pool still held in monoPools, or the dictionary indexer
        // throws.
        monoPools[vo.voId].ReturnToPool(vo);
    }

    internal void Clear()
    {
        visualDebugger.ResetHighlights();
        // Drops the pools without returning their objects. MonoPool parents every instance under
        // this transform, so the loop below destroys them.
        monoPools.Clear();
        foreach (Transform t in this.transform)
        {
            Destroy(t.gameObject);
        }
        fadeManager.Clear();
        transformationManager.Clear();
        backbone.soundManager.ClearAtmosphereSources();
        foreach (PointMesh p in pointMeshByType.Values)
        {
            p.Clear();
        }
        voCollectionManager.Clear();
    }

    /// <summary>
    /// Fades new tiles and walls in over 0.4 s, then shrinks out over 1 s both the removed walls
    /// and the addRemoveWall walls, which exist only for the animation. After that the temporary
    /// walls are recycled, the removed ones hidden, the model assigns the visuals, and CarveTool is
    /// told on the render thread.
    /// </summary>
    public void AnimateInTiles(List<Coord> newTiles, List<Coord> newWalls, List<Coord> addRemoveWall, List<Coord> removeWalls, List<VisualObject> removeWallsVOs)
    {
        List<VisualObject> newTilesVO = new List<VisualObject>();
        List<VisualObject> newWallsVO = new List<VisualObject>();
        List<VisualObject> addRemoveWalls = new List<VisualObject>();
        List<VisualObject> allNewVos = new List<VisualObject>();
        ObjectSpec tile = backbone.store.allObjectSpecs["tile"];
        ObjectSpec wall = backbone.store.allObjectSpecs["wall"];
        foreach (Coord tile2 in newTiles)
        {
            VisualObject v = VisualObject.CreateVOAt(tile, tile2);
            v.SetPosition(tile2.ToVector(), false);
            newTilesVO.Add(v);
            allNewVos.Add(v);
        }
        foreach (Coord coord in newWalls)
        {
            VisualObject v2 = VisualObject.CreateVOAt(wall, coord);
            v2.SetPosition(coord.ToVector(), false);
            newWallsVO.Add(v2);
            allNewVos.Add(v2);
        }
        foreach (Coord coord in addRemoveWall)
        {
            VisualObject v2 = VisualObject.CreateVOAt(wall, coord);
            v2.SetPosition(coord.ToVector(), false);
            addRemoveWalls.Add(v2);
            allNewVos.Add(v2);
        }
        fadeManager.FadeIn(allNewVos, 0.4f, delegate
        {
            // Copy so the caller's list is not changed by adding the temporary walls.
            List<VisualObject> shrinkOut = new List<VisualObject>(removeWallsVOs);
            shrinkOut.AddRange(addRemoveWalls);
            transformationManager.ShrinkOut(shrinkOut, 1.0f, delegate
            {
                foreach (VisualObject v in addRemoveWalls)
                {
                    v.Recycle();
                }
                foreach (VisualObject v in removeWallsVOs)
                {
                    v.Hide();
                }
                ModelThread.Do(delegate
                {
                    ModelThread.model.CreateNewTilesAndWallsAssignVisuals(newTiles, newWalls, removeWalls, newTilesVO, newWallsVO);
                    RenderThread.Do(delegate
                    {
                        CarveTool.instance.FinishedPlace();
                    });
                });
            });
        });
    }

    internal void UpdateValues()
    {
        Shader.SetGlobalFloat(_GameTimeID, RenderThread.renderTime);
    }

    /// <summary>
    /// Stretches walls in over 1 s and fills each CoordVisualObject.vo. Temporary walls join
    /// vosToAnimateAway (the caller's set), fade out over 0.4 s with it and are recycled before
    /// WallTool is told.
    /// </summary>
    public void AnimateInWalls(HashSet<CoordVisualObject> addWalls, HashSet<Coord> addRemoveWalls, HashSet<VisualObject> vosToAnimateAway)
    {
        List<VisualObject> allNewVos = new List<VisualObject>();
        ObjectSpec wall = backbone.store.allObjectSpecs["wall"];
        foreach (CoordVisualObject c in addWalls)
        {
            VisualObject v = VisualObject.CreateVOAt(wall, c.c);
            v.SetPosition(c.c.ToVector(), true);
            c.vo = v;
            allNewVos.Add(v);
        }
        foreach (Coord coord in addRemoveWalls)
        {
            VisualObject v = VisualObject.CreateVOAt(wall, coord);
            v.SetPosition(coord.ToVector(), true);
            allNewVos.Add(v);
            vosToAnimateAway.Add(v);
        }
        transformationManager.StretchIn(allNewVos, 1.0f, delegate
        {
            fadeManager.FadeOut(vosToAnimateAway, 0.4f, delegate
            {
                foreach (VisualObject v in vosToAnimateAway)
                {
                    v.Recycle();
                }
                WallTool.instance.FinishedPlace();
            });
            // Queued when the stretch ends, not after the fade, so the model may assign wall
            // visuals while the fade-out still runs.
            ModelThread.Do(delegate
            {
                ModelThread.model.AssignVisualObjectsToWalls(addWalls);
            });
        });
    }

    internal void AnimateInPlaceable(Coord coord, ObjectData o, int angle, Model.PlaceInfo placeInfo)
    {
        VisualObject vo = VisualObject.CreateVOAt(o.GetSpec(), coord, angle);
        o.Do(Events.EditVisualObject, vo);
        if (o.sound != null)
        {
            o.sound.PlayPlaceSound(vo);
        }
        Vector3 offset = Vector3.zero;
        if (!o.GetSpec().hosting.CanBeHostedOnFloor())
        {
            offset = ImmobileData.HalfOffset;
        }
        // Position is the coord's vector plus heightOffset on y, plus HalfOffset for objects that
        // cannot sit on the floor. The angle turns about y only.
        vo.SetPositionAndAngles(coord.ToVector() + new Vector3(0.0f, placeInfo.heightOffset, 0.0f) + offset, new Vector3(0.0f, angle, 0.0f), true);
        transformationManager.StretchIn(new List<VisualObject> { vo }, 0.76f, delegate
        {
            ModelThread.Do(delegate
            {
                // During the 0.76 s animation the object may have died, left the world or received
                // a visual. In those cases the new vo is recycled on the render thread instead of
                // being assigned.
                if (o.isAlive && o.inGameWorld && o.GetVisualObject() == null)
                {
                    o.AssignToGameScene(vo);
                    o.PostAssignToGameScene();
                    o.PostAssignToGameScene2();
                }
                else
                {
                    RenderThread.Do(delegate
                    {
                        vo.Recycle();
                    });
                }
            });
        });
    }
}
