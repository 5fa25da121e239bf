/*
 * Shrinks or hides an object's visual (drops it) depending on which of its eight neighbouring
 * cells count as floor and which camera quarters are active. PreFloorGridUpdated marks every
 * neighbour result stale, and FloorGridUpdated recomputes all eight. It then asks the render
 * thread for the camera's latest quarters, which are passed back to CameraUpdated on the model
 * thread. A neighbour cell holding another DropawayData takes that object's result for the same
 * offset, computing it lazily if needed. In manual mode, from the spec or from first-person mode,
 * camera updates are ignored and only SetDropped changes the state.
 */
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

public class DropawayData : ObjectDataChild
{
    /// <summary>
    /// Per-offset cache flag: a missing key or false means the isFloor entry for that offset must
    /// be recomputed before it is read.
    /// </summary>
    Dictionary<Coord, bool> hasCalculated = new Dictionary<Coord, bool>();

    /// <summary>
    /// Keyed by the offset from this object's own coord (one of CheckCoords), not by the absolute
    /// grid coord.
    /// </summary>
    Dictionary<Coord, bool> isFloor = new Dictionary<Coord, bool>();

    bool debug;

	DropawaySpec spec;

    /// <summary>
    /// The eight neighbour offsets, listed counter-clockwise starting from +X: +X, +X+Z, +Z, -X+Z,
    /// -X, -X-Z, -Z, +X-Z.
    /// </summary>
    static Coord PositiveX = new Coord(1, 0);
    static Coord PositiveXZ = new Coord(1, 1);
    static Coord PositiveZ = new Coord(0, 1);
    static Coord PositiveZNegativeX = new Coord(-1, 1);
    static Coord NegativeX = new Coord(-1, 0);
    static Coord NegativeXZ = new Coord(-1, -1);
    static Coord NegativeZ = new Coord(0, -1);
    static Coord NegativeZPositiveX = new Coord(1, -1);
    static List<Coord> CheckCoords = new List<Coord>{ PositiveX, PositiveXZ, PositiveZ, PositiveZNegativeX, NegativeX, NegativeXZ, NegativeZ, NegativeZPositiveX };

    /// <summary>
    /// Set on the model thread before the render work is queued, so repeated calls are ignored; the
    /// render callback flips it back if there is no visual object.
    /// </summary>
    bool currentlyDropped;

	/// <summary>
	/// Set by FirstPersonMode. Together with spec.manual, it lets SetDropped act and makes
	/// CameraUpdated ignore the camera.
	/// </summary>
	bool manual;

    public override void RegisterCallbacks()
    {
        o.RegisterDo(this, Events.PostAssignToGameScene, PostAssignToGameScene);

        o.RegisterDo<bool[]>(this, Events.CameraUpdated, CameraUpdated);
        o.RegisterDo(this, Events.FloorGridUpdated, FloorGridUpdated);
        o.RegisterDo(this, Events.PreFloorGridUpdated, PreFloorGridUpdated);

        o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);

		spec = o.GetSpec().dropaway;
    } 

    /// <summary>
    /// The dropdown is read on the render thread, and the value is handed to the model thread.
    /// SetDropped ignores it unless manual mode is on, so in automatic mode only the camera
    /// quarters fetched afterwards decide.
    /// </summary>
    void PostAssignToGameScene()
    {
        RenderThread.Do(delegate
        {
            var value = Backbone.instance.gameUI.topRightBar.currentDropdownValue;
            ModelThread.Do(delegate
            {
                SetDropped(value);
            });
            GetLatestQuartersAndUpdate();
        });
    }

    FadeManager.FadeSet fs;

    /// <summary>
    /// Clears only the flags, not isFloor, so the previous values stay readable until
    /// FloorGridUpdated or a neighbour's GetIsFloor recomputes them.
    /// </summary>
    void PreFloorGridUpdated()
    {
        if(spec.manual)
            return;
        foreach(var check in CheckCoords)
        {
            hasCalculated[check] = false;
        }
    }

    void FloorGridUpdated()
    {
        if(spec.manual)
            return;
        UpdateFloorChecks();
    }

    void UpdateFloorChecks()
    {
        foreach(var check in CheckCoords)
        {
            UpdateFloorCheck(check);
        }
        RenderThread.Do(delegate
        {
            GetLatestQuartersAndUpdate();
        });
        
    }

    /// <summary>
    /// GetOldQuarters is read on the render thread. A null result skips the update; otherwise
    /// CameraUpdated runs with it on the model thread.
    /// </summary>
    private void GetLatestQuartersAndUpdate()
    {
        var latestQuarters = Backbone.instance.worldCamera.GetOldQuarters();
        if(latestQuarters != null)
        {
            ModelThread.Do(delegate
            {
                CameraUpdated(latestQuarters);
            });
        }
    }

    /// <summary>
    /// Classifies the neighbour cell: a cell that is not floor gives false, and empty floor gives
    /// true. An entrance gives false, another dropaway gives that object's own answer for the same
    /// offset, and any other immobile object gives true. A cached true flag returns early without
    /// recomputing.
    /// </summary>
    void UpdateFloorCheck(Coord check)
    {
        if(hasCalculated.TryGetValue(check, out var hasC) && hasC)
        {
            return;
        }
        var pos = o.Get<Coord>(Events.GetPositionCoord);
        var checkCoord = check + pos;
        if(!o.model.IsFloor(checkCoord))
        {
            isFloor[check] = false;
            o.VisualObjectDebugString("HardFalseNothing", check == PositiveZ);
        }
        else
        {
            var atCoord = o.model.GetImmobileObjectAtCoord(checkCoord);
            if(atCoord == null)
            {
                isFloor[check] = true;
                o.VisualObjectDebugString("HardTrueTile", check == PositiveZ);
            }
            else if(atCoord.entrance != null)
            {
                isFloor[check] = false;
                o.VisualObjectDebugString("HardFalseEntrance", check == PositiveZ);
            }
            else if(atCoord.dropaway != null)
            {
                // Can chain along one direction. If the +Z cell holds a dropaway whose own +Z cell
                // is empty floor, that dropaway returns true, so this one's +Z entry is true too.
                isFloor[check] =  atCoord.dropaway.GetIsFloor(check);
                o.VisualObjectDebugString("Soft" + isFloor[check].ToString() + "Wall", check == PositiveZ);
            }
            else
            {
                isFloor[check] = true;
                o.VisualObjectDebugString("HardTrueSomething", check == PositiveZ);
            }
        }
        // Stays cached until PreFloorGridUpdated or RemovedFromGameWorld clears it.
        hasCalculated[check] = true;
    }

    /// <summary>
    /// Entering first-person forces a Return. Leaving it only clears the flag, and the next
    /// CameraUpdated decides the state again.
    /// </summary>
    public void FirstPersonMode(bool value)
    {
        if(value)
        {
            manual = true;
            SetDropped(false);
        }
        else
        {
            manual = false;
        }
        
    }

    /// <summary>
    /// Does nothing unless spec.manual or first-person manual mode is on.
    /// </summary>
    internal void SetDropped(bool value)
    {
        if(!spec.manual && !manual)
        {
            return;
        }
        if(value)
        {
            Dropaway();
        }
        else
        {
            Return();
        }
    }

    /// <summary>
    /// Called on a neighbour by UpdateFloorCheck; computes the offset on demand so the entry always
    /// exists before it is read.
    /// </summary>
    private bool GetIsFloor(Coord check)
    {
        if(!hasCalculated.TryGetValue(check, out var hasCalc) || !hasCalc)
        {
            UpdateFloorCheck(check);
        }
       
        return isFloor[check];
    }

    private void CameraUpdated(bool[] quarters)
    {
        if(spec.manual || manual)
        {
            return;
        }
        // A neighbour's GetIsFloor can fill single keys, so all eight must be present before use.
        if(CheckCoords.TrueForAll(isFloor.ContainsKey))
        {
            // Quarter 0 pairs with +X, 3 with +Z, 2 with -X and 1 with -Z; each diagonal needs
            // both adjacent quarters. Example: with quarters {true,false,false,false}, a floor at
            // only +X+Z gives false because quarter 3 is off, but a floor at +X drops the object.
            bool latestSmart = (isFloor[PositiveX] && quarters[0]) || (isFloor[PositiveXZ] && quarters[0] && quarters[3]) || (isFloor[PositiveZ] && quarters[3]) || (isFloor[PositiveZNegativeX] && quarters[3] && quarters[2]) || (isFloor[NegativeX] && quarters[2]) || (isFloor[NegativeXZ] && quarters[2] && quarters[1]) || (isFloor[NegativeZ] && quarters[1]) || (isFloor[NegativeZPositiveX] && quarters[1] && quarters[0]);

            if(latestSmart)
            {
                Dropaway();
            }
            else
            {
                Return();
            }
        }
    }

    /// <summary>
    /// If spec.disappear is set, the visual is hidden; otherwise it is shrunk from scale 1 to
    /// spec.scaleTo.
    /// </summary>
    void Dropaway()
    {
        
        if(currentlyDropped)
        {
            return;
        }
        currentlyDropped = true;
        RenderThread.Do(delegate
        {
            var vo = o.fbx.GetVisualObject();
            if(vo != null)
            {
                if(spec.disappear)
                {
                    vo.Hide();
                }
                else
                {
                    var tM = Backbone.instance.gameScene.transformationManager;
                    List<VisualObject> ts = new List<VisualObject>();
                    ts.Add(vo);
                    tM.ShrinkFromTo(ts, 0.1f, 1, spec.scaleTo);
                }
            }
            else
            {
                currentlyDropped = false;
            }
        });
        
    }

    /// <summary>
    /// Mirror of Dropaway: shows the visual again or scales it from spec.scaleTo back to 1, and
    /// restores the flag if there is no visual object.
    /// </summary>
    void Return()
    {
        if(!currentlyDropped)
        {
            return;
        }
        currentlyDropped = false;
        RenderThread.Do(delegate
        {
            var vo = o.fbx.GetVisualObject();
            if(vo != null)
            {
                if(spec.disappear)
                {
                    vo.Show();
                }
                else
                {
                	var tM = Backbone.instance.gameScene.transformationManager;
                    List<VisualObject> ts = new List<VisualObject>();
                    ts.Add(vo);
                    tM.ShrinkFromTo(ts, 0.1f, spec.scaleTo, 1);
                }
            }
            else
            {
                currentlyDropped = true;
            }
        });
        
    }

    /// <summary>
    /// Clears both caches so re-entering the world recomputes every neighbour; the flag is reset
    /// without touching the visual.
    /// </summary>
    void RemovedFromGameWorld()
    {
        currentlyDropped = false;
        isFloor.Clear();
        hasCalculated.Clear();
    }
}

/// <summary>
/// CreateData only builds a DropawayData when the object has none, so existing data is kept.
/// </summary>
public class DropawaySpec : AbstractObjectSpec
{
    public bool debug;
    public bool manual;
    public bool disappear;
    /// <summary>
    /// Target scale for the shrink in Dropaway and the start scale in Return, where 1 is full size.
    /// </summary>
    public float scaleTo = 0.4f;
    public override void CreateData(ObjectData o)
    {
        if(o.dropaway == null)
        {
            o.dropaway = new DropawayData();
        }
    }
}
