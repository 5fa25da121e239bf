/*
 * Holds per-type settings for fixed objects, creates ImmobileData for each instance and answers
 * the rotatable and wrap-angle queries.
 */
using UnityEngine;
using Newtonsoft.Json;

public class ImmobileSpec : AbstractObjectSpec
{
  public bool rotatable;

  public int maxAngle;

  public bool isFloor;

  public bool staffPassable;

  public bool doesNotOccupy;

  public bool occupiesEdgeOnly;

  [JsonIgnore]
  private int cachedWrapAngle;

  public override void PreLoad(ObjectSpec spec)
  {
    // A shadow detail level of 0 is raised to 3 before loading.
    if (spec.fbx != null && spec.fbx.shadowDetailLevel == 0)
    {
      spec.fbx.shadowDetailLevel = 3;
    }
  }

  public override void Load(ObjectSpec spec)
  {
    spec.RegisterGet<bool>(this, EventsSpec.IsRotatable, IsRotatable);

    spec.RegisterGet<int>(this, EventsSpec.GetWrapAngle, GetWrapAngle);

    // The wrap angle is maxAngle rounded up to a multiple of 90, with 90 added when it already is
    // one. For example, 100 gives 180, 180 gives 270, and 0 or less gives 360.
    if (maxAngle <= 0)
    {
      cachedWrapAngle = 360;
    }
    else if (maxAngle % 90 != 0)
    {
      cachedWrapAngle = maxAngle - maxAngle % 90 + 90;
    }
    else
    {
      cachedWrapAngle = maxAngle + 90;
    }
  }

  public override void CreateData(ObjectData o)
  {
    if (o.immobile == null)
    {
      o.immobile = new ImmobileData();
    }
  }

  private bool IsRotatable()
  {
    return rotatable;
  }

  private int GetWrapAngle()
  {
    return cachedWrapAngle;
  }
}
