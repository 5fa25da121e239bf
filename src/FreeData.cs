/*
 * Object data for an object with a free float position and angle instead of a fixed coordinate.
 * When the sector map changes, a loose object standing on an unwalkable spot, or off the ground
 * height, starts a dash toward the nearest walkable coordinate that CoordWalk finds. Every update,
 * paused or not, moves it part of the way there and republishes its position, also updating any
 * contained objects hosted on it.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;

public class FreeData : ObjectDataChild
{
    public float angle;
    public MoveData move;

    // Dashing
    public bool isDashing;
    /// <summary>
    /// Json skips these fields directly. sPosition and sDashPos expose them as SerializableVector3
    /// for saving.
    /// </summary>
    [JsonIgnoreAttribute]
    public Vector3 position;
    [JsonIgnoreAttribute]
    public Vector3 dashPos;

    public override void RegisterCallbacks()
    {
        o.RegisterDo<Coord, int>(this, Events.PlaceAtCoordWithAngle, PlaceAtCoordWithAngle);
        o.RegisterDo(this, Events.PostAssignToGameScene, PostAssignToGameScene);
        o.RegisterDo(this, Events.UpdateWhilePaused, UpdateWhilePaused);
        o.OnUpdate += Update;
        o.model.AddUpdateObject(o);
        o.RegisterDo(this, Events.SectorMapUpdated, SectorMapUpdated);
        o.RegisterGet<Coord>(this, Events.GetPositionCoord, GetPositionCoord);
        o.RegisterGet<Vector3>(this, Events.GetPosition, GetPosition);
        o.RegisterGet<int>(this, Events.GetAngle, GetAngle);
        if (move != null) move.Setup(o);
    }

    public SerializableVector3 sPosition
    {
        get
        {
            return position;
        }
        set
        {
            position = value;
        }
    }

    public SerializableVector3 sDashPos
    {
        get
        {
            return dashPos;
        }
        set
        {
            dashPos = value;
        }
    }

    public void PlaceAtCoordWithAngle(Coord c, int angle)
    {
        position = c.ToVector();
        this.angle = angle;
    }

    void PostAssignToGameScene()
    {
        o.Do(Events.ViewPositionUpdated, position);
        o.Do(Events.ViewAngleUpdated, (int)Math.Round(angle));
    }

    /// <summary>
    /// Required to level up selection indicators after food consumption.
    /// </summary>
    void UpdateWhilePaused()
    {
        if (IsDashing())
        {
            DoDash();
        }
    }

    void Update()
    {
        if (IsDashing())
        {
            DoDash();
        }
    }

    void SectorMapUpdated()
    {
        // Hosted objects, and objects outside the game world, never start a dash.
        if (o.inGameWorld && o.hosting.hostObject == null)
        {
            DoDashCheck();
        }
    }

    public void DoDashCheck()
    {
        // A dash starts when the position is unwalkable, or when its y differs from the ground
        // height at that spot.
        if (!o.model.pathfinding.IsWalkable(position) || position.y != o.model.GetHeight(position))
        {
            // Backup walk to a valid coord
            CoordWalk cw = new CoordWalk(new Coord(position));
            while (!o.model.pathfinding.IsWalkable(cw.GetCoord()))
            {
                cw.Next();
            }
            // Dash position = this coord + ID height.
            Coord topCoord = cw.GetCoord();
            // The target is the walkable coordinate lifted to the ground height there.
            dashPos = topCoord.ToVector() + new Vector3(0, o.model.GetHeight(topCoord), 0);
            isDashing = true;
            if (move != null)
            {
                move.LiftOutOfWalkSpaceTemporarily();
            }
        }
    }

    void DoDash()
    {
        // Each step is a tenth of the remaining distance, with a minimum of 0.1: at 5 units away
        // it moves 0.5, and at 0.5 away it moves 0.1. MoveTowards never overshoots, so the
        // position lands exactly on dashPos and the equality check ends the dash.
        position = Vector3.MoveTowards(position, dashPos, Mathf.Max((dashPos - position).magnitude * 0.1f, 0.1f));
        if (position == dashPos)
        {
            dashPos = Vector3.zero;
            isDashing = false;
        }
        if (o != null)
        {
            o.Do(Events.ViewPositionUpdated, position);
            // Contained children hosted here are updated on every step, so they follow the dash.
            foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe())
            {
                if (child.contained != null) child.Update();
            }
        }
    }

    public bool IsDashing()
    {
        return isDashing;
    }

    Coord GetPositionCoord()
    {
        return new Coord(position);
    }

    Vector3 GetPosition()
    {
        return position;
    }
    int GetAngle()
    {
        // Math.Round rounds halves to even, so 44.5 gives 44 and 45.5 gives 46.
        return (int)Math.Round(angle);
    }
    public void SetPosition(Vector3 v)
    {
        position = v;
        o.Do(Events.ViewPositionUpdated, position);
    }
    public void SetAngle(int a)
    {
        angle = a;
        o.Do(Events.ViewAngleUpdated, (int)Math.Round(angle));
    }
}
