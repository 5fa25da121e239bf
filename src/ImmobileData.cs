/*
 * Places a fixed object on the grid. coord and angle are kept in the host's local frame when
 * hosted and in world terms otherwise; globalCoord and globalAngle convert them back for position
 * and angle queries. On placement, load or entering the world, the object marks floor tiles and
 * edges as occupied in the model. If it is hosted inside another object, it claims tile offsets on
 * that host instead, and removal or detachment undoes these claims. It also supplies the vertical
 * offset for objects on or inside a host, an accessibility test through pathfinding, and a feeding
 * animation.
 */
using UnityEngine;
using Newtonsoft.Json;

public class ImmobileData : ObjectDataChild
{
  public static Vector3 HalfOffset = new Vector3(0f, 0f, 0f);

  public Coord coord; // The bottom left coordinate

  public int angle;

  private ImmobileSpec spec;

  public override void RegisterCallbacks()
  {
    o.PickUpChecks += PickUpCheck;

    o.RegisterDo(this, Events.Load, Load);
    o.RegisterDo(this, Events.PostAssignToGameScene, PostAssignToGameScene);
    o.RegisterDo (this, Events.AddedToGameWorld, AddedToGameWorld);
    o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);

    o.RegisterGet<Coord>(this, Events.GetPositionCoord, GetPositionCoord);
    o.RegisterGet<Vector3>(this, Events.GetPosition, GetPosition);
    o.RegisterGet<int>(this, Events.GetAngle, GetAngle);

    o.RegisterDo(this, Events.BeforeBeingDetached, BeforeBeingDetached);
    o.RegisterDo<Coord, int>(this, Events.PlaceAtCoordWithAngle, PlaceAtCoordWithAngle);
    o.RegisterDo(this, Events.FeedAtLocation, FeedAtLocation);

    o.RegisterGet<Coord, bool>(this, Events.IsAccessibleFrom, IsAccessibleFrom);

    spec = o.GetSpec().immobile;
  }

  private Coord globalCoord
  {
    get
    {
      if (IsHosted())
      {
        // Rotates the local offset by the host's angle and adds the host's position. Because the
        // host's position is itself read through GetPositionCoord, nested hosts compose.
        return coord.Rotate(o.hosting.hostObject.Get<int>(Events.GetAngle)) +
          o.hosting.hostObject.Get<Coord>(Events.GetPositionCoord);
      }
      else
      {
        return coord;
      }
    }
  }

  private int globalAngle
  {
    get
    {
      if (IsHosted())
      {
        // Sum of the local angle and the host's angle.
        return angle + o.hosting.hostObject.Get<int>(Events.GetAngle);
      }
      else
      {
        return angle;
      }
    }
  }

  private string PickUpCheck()
  {
    // Picking up is refused while the player's hand holds anything.
    if (o.model.playerData.handData.hand.Count > 0)
    {
      return SS.Get("alreadyCarryingImmobile");
    }

    return null;
  }

  /// <summary>
  /// Inverse of globalCoord: subtract the host position, then undo the host rotation. For example,
  /// global (7,5) on an unrotated host at (5,5) stores (2,0), and the angle stays unchanged.
  /// </summary>
  private void PlaceAtCoordWithAngle(Coord globalCoord, int angle)
  {
    if (IsHosted())
    {
      // A hosted object must maintain global to local conversion:
      Coord localCoord = globalCoord - o.hosting.hostObject.Get<Coord>(Events.GetPositionCoord);
      int hostAngle = o.hosting.hostObject.Get<int>(Events.GetAngle);

      coord = localCoord.Rotate(-hostAngle);
      this.angle = angle - hostAngle;
    }
    else
    {
      coord = globalCoord;
      this.angle = angle;
    }

    OccupyParent();
  }

  private void AddedToGameWorld()
  {
    SetFloorOccupied();
    UpdateHeightMap();
  }

  private void Load()
  {
    // Only objects already in the game world re-claim floor, host offsets and the height map on
    // load.
    if (o.inGameWorld)
    {
      SetFloorOccupied();
      OccupyParent();
      UpdateHeightMap();
    }
  }

  private void OccupyParent()
  {
    if (IsHostedInternally())
    {
      // Each 'x' tile of the spec map, rotated by the local angle and added to the local coord,
      // gives a host-local offset to claim.
      foreach (Coord innerCoord in o.GetSpec().map.CycleCoords(angle, 'x', null))
      {
        Coord newCoord = innerCoord + coord;

        o.hosting.hostObject.hosting.AssignImmobileChildAtCoord(o, newCoord);
      }
    }
  }

  /// <summary>
  /// Runs before HostingData clears hostObject, so the host's offset map is still reachable.
  /// </summary>
  private void BeforeBeingDetached()
  {
    if (IsHostedInternally())
    {
      foreach (Coord innerCoord in o.GetSpec().map.CycleCoords(angle, 'x', null))
      {
        Coord newCoord = innerCoord + coord;

        o.hosting.hostObject.hosting.UnassignImmobileChildAtCoord(o, newCoord);
      }
    }
  }

  private void SetFloorOccupied()
  {
    // Internally hosted objects claim host offsets instead of floor, and doesNotOccupy types claim
    // nothing.
    if (!IsHostedInternally() && !spec.doesNotOccupy)
    {
      if (coord != null)
      {
        foreach (Coord c in o.map.CycleWorldCoords('x'))
        {
          // 'x' tiles take both flags from staffPassable, while '.' tiles are always claimed with
          // true and false.
          o.model.SetFloorOccupied(c, o, spec.staffPassable, spec.staffPassable,
            spec.occupiesEdgeOnly, angle);
        }

        foreach (Coord c in o.map.CycleWorldCoords('.'))
        {
          o.model.SetFloorOccupied(c, o, true, false, spec.occupiesEdgeOnly, angle);
        }

        DoEdges(true);
      }
    }
  }

  /// <summary>
  /// Each '^' or '&gt;' tile names one edge as a tile plus angle 0 or 90. At angles 180 and 270 the
  /// edge is named from the neighbouring tile, so only those two edge angles are used. For example,
  /// a '^' tile at (3,3) at angle 180 marks edge (3,2) with angle 0.
  /// </summary>
  private void DoEdges(bool occupyOrUnoccupy)
  {
    foreach (Coord c in o.map.CycleWorldCoords('^'))
    {
      switch (o.Get<int>(Events.GetAngle))
      {
        case 0:
          DoEdge(occupyOrUnoccupy, c, 0);

          break;

        case 90:
          DoEdge(occupyOrUnoccupy, c, 90);

          break;

        case 180:
          DoEdge(occupyOrUnoccupy, c + new Coord(0, -1), 0);

          break;

        case 270:
          DoEdge(occupyOrUnoccupy, c + new Coord(-1, 0), 90);

          break;
      }
    }

    foreach (Coord c in o.map.CycleWorldCoords('>'))
    {
      switch (o.Get<int>(Events.GetAngle))
      {
        case 0:
          DoEdge(occupyOrUnoccupy, c, 90);

          break;

        case 90:
          DoEdge(occupyOrUnoccupy, c + new Coord(0, -1), 0);

          break;

        case 180:
          DoEdge(occupyOrUnoccupy, c + new Coord(-1, 0), 90);

          break;

        case 270:
          DoEdge(occupyOrUnoccupy, c, 0);

          break;
      }
    }
  }

  private void DoEdge(bool occupyOrUnoccupy, Coord c, int a)
  {
    if (occupyOrUnoccupy)
    {
      o.model.SetEdgeOccupied(new CoordAngle(c, a), o, a == 0 ? (ushort)4 : (ushort)2);
    }
    else
    {
      o.model.SetEdgeUnoccupied(new CoordAngle(c, a), o, a == 0 ? (ushort)4 : (ushort)2);
    }
  }

  private void PostAssignToGameScene()
  {
    // Sends the view its world position, grid position plus height offset, together with the
    // global angle.
    Vector3 heightMapOffset = GetOffset();

    o.Do(Events.ViewPositionAngleUpdated, heightMapOffset + globalCoord.ToVector(),
      GetAngle());

    // Internally hosted objects have their box collider disabled; the change is queued to the
    // render thread.
    if (o.hosting != null && o.hosting.hostObject != null && !o.hosting.IsExternallyHosted())
    {
      RenderThread.Do(() =>
      {
        o.GetVisualObject().boxCollider.enabled = false;
      });
    }
  }

  private bool IsHostedInternally()
  {
    return o.hosting != null && o.hosting.hostObject != null && !o.hosting.IsExternallyHosted();
  }

  private bool IsHostedOnTop()
  {
    return o.hosting != null && o.hosting.IsHostedOnTop();
  }

  private bool IsHostedOnWater()
  {
    return o.GetSpec().hosting != null && o.GetSpec().hosting.hostedOnWater;
  }

  private bool IsHosted()
  {
    return o.hosting != null && o.hosting.hostObject != null;
  }

  private Coord GetPositionCoord()
  {
    return globalCoord;
  }

  private Vector3 GetOffset()
  {
    Vector3 heightMapOffset = Vector3.zero;

    // On-top objects rise by the host's access height, plus the water adjustment when
    // hostedOnWater, times 0.7. Internally hosted objects use the host's scenery height at the
    // local coord. For example, access height 2 with no water gives y = 1.4.
    if (IsHostedInternally() || (IsHostedOnTop() && o.hosting.hostObject != null))
    {
      if (IsHostedOnTop())
      {
        heightMapOffset = new Vector3(0f, (o.hosting.hostObject.Get<int>(Events.GetAccessHeight) +
          (IsHostedOnWater() ? o.hosting.hostObject.Get<int>(Events.GetWaterHeightAdjustment) : 0)) * 0.7f, 0f);
      }
      else
      {
        heightMapOffset = new Vector3(0f, o.hosting.hostObject.Get<Coord, float>(Events.GetSceneryHeight, coord), 0f);
      }

      heightMapOffset += HalfOffset;
    }

    return heightMapOffset;
  }

  private Vector3 GetPosition()
  {
    return globalCoord.ToVector() + GetOffset();
  }

  private int GetAngle()
  {
    return globalAngle;
  }

  private void RemovedFromGameWorld()
  {
    // Clears the same 'x', '.' and edge tiles that SetFloorOccupied claimed. Specs with
    // doesNotOccupy claimed nothing, so nothing is cleared for them.
    if (!IsHostedInternally() && !spec.doesNotOccupy)
    {
      foreach (Coord c in o.map.CycleWorldCoords('x'))
      {
        o.model.SetFloorOccupied(c, null, true, false, spec.occupiesEdgeOnly, angle);
      }

      foreach (Coord c in o.map.CycleWorldCoords('.'))
      {
        o.model.SetFloorOccupied(c, null, true, false, spec.occupiesEdgeOnly, angle);
      }

      DoEdges(false);
    }

    // The height map is reset regardless of the occupancy branch above.
    if (o.map != null)
    {
      o.map.ResetHeightMap();
    }
  }

  /// <summary>
  /// True as soon as any access tile has a path from origin within maxStaffPathfindRange; false
  /// when there are no access tiles.
  /// </summary>
  private bool IsAccessibleFrom(Coord origin)
  {
    foreach (CoordAngle cadj in o.map.CycleAccessCoords())
    {
      if (o.model.pathfinding.GetPathBetween(origin, cadj.coord, PathFinding.Parameters.None,
        Parameters.values.maxStaffPathfindRange) != null)
      {
        return true;
      }
    }

    return false;
  }

  private void FeedAtLocation()
  {
    // Plays "feed" for four cycles, then returns to "static", with random pauses of 0 to 1 at the
    // start and on each cycle.
    o.Do(Events.SetAnimation, AnimationData.Create("feed")
      .Cycles(4)
      .ReturnTo("static")
      .RandomPauseAtBeg(0f, 1f)
      .RandomPauseOnCycle(0f, 1f)
    );
  }

  private void UpdateHeightMap()
  {
    if (o.map != null)
    {
      o.map.UpdateHeightMap();
    }
  }
}
