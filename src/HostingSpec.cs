/*
 * Defines, per object type, how its instances may be hosted. It covers the tags it offers as a
 * host (hostTags), the tags it can sit on or build over, adjacency tags for pipe-like connections,
 * and flags read by HostingData. Load merges each hostedOnAdvanced entry into hostedOn and records
 * that entry's required map char. A placement check first tests the parent's tags and occupancy,
 * then the parent's OtherHostingChecks callbacks, then tag matching, and for advanced entries the
 * map code at the target tile.
 */
using System.Collections.Generic;
using System.Linq;
using System;

public class HostingSpec : AbstractObjectSpec
{
  public HashSet<string> hostTags;
  public HashSet<string> hostedOn;
  public HashSet<string> buildOver;
  public HostedOn[] hostedOnAdvanced;
  public HashSet<string> hostedAdjacent;
  public bool hostedAdjacentToFloor;
  public bool hostedOnTop;
  public bool hostedOnWater;
  public int limitPerHost;
  public bool passAnimationToChildren;
  public bool childrenCanAffectAnimation;
  public bool childrenCanAffectPatternTextures;
  // Only used in conjunction with hostedOnAdvanced, used when placing
  // an object
  private Dictionary<string, char> requiredChars = new Dictionary<string, char>();

  private ObjectSpec spec;

  public override void Load(ObjectSpec spec)
  {
    if (IsExternallyHosted())
    {
      spec.RegisterGet<int>(this, EventsSpec.GetPumpRange, GetPumpRange);
      spec.RegisterGet<ObjectData, bool>(this, EventsSpec.CanConnectTo, CanConnectTo);
    }

    if (hostedOnAdvanced != null)
    {
      if (hostedOn == null)
      {
        hostedOn = new HashSet<string>();
      }

      for (int i = 0; i < hostedOnAdvanced.Length; i++)
      {
        hostedOn.Add(hostedOnAdvanced[i].tag);
        // A later entry with the same tag overwrites the earlier char.
        requiredChars[hostedOnAdvanced[i].tag] = hostedOnAdvanced[i].mapChar;
      }
    }

    this.spec = spec;
  }

  public override void CreateData(ObjectData o)
  {
    if (o.hosting == null)
    {
      o.hosting = new HostingData();
    }
  }

  /// <summary>
  /// Convenience overload: no child and a discarded reason, so callbacks receive null as the child.
  /// </summary>
  public bool CanBeHostedOn(ObjectData parent, Coord globalCoord)
  {
    string unused = string.Empty;
    return CanBeHostedOn(parent, null, globalCoord, ref unused);
  }

  public bool CanBeHostedOn(ObjectData parent, ObjectData child, Coord globalCoord, ref string whyInvalid)
  {
    Coord localCoord = null;

    if (globalCoord != null)
    {
      // Offset from the parent's position, still in world orientation; IsOccupied rotates it into
      // the parent's frame.
      localCoord = globalCoord - parent.Get<Coord>(Events.GetPositionCoord);
    }

    if (parent.GetSpec().hosting == null || parent.GetSpec().hosting.hostTags == null ||
      localCoord != null && parent.hosting.IsOccupied(localCoord))
    {
      return false;
    }

    if (parent.hosting.OtherHostingChecks != null)
    {
      // Callbacks are called one by one so the first rejecting reason can be reported; each
      // receives this type's ObjectSpec.
      foreach (Func<ObjectSpec, ObjectData, Coord, string> callback in parent.hosting.OtherHostingChecks.GetInvocationList())
      {
        string reason = callback(spec, child, localCoord);

        if (reason != null)
        {
          whyInvalid = reason;

          return false;
        }
      }
    }

    IEnumerable<string> matchTags = parent.GetSpec().hosting.hostTags.Intersect(hostedOn);

    // buildOver tags are tried only when no hostedOn tag matches.
    if (matchTags.Count() == 0 && buildOver != null)
    {
      matchTags = parent.GetSpec().hosting.hostTags.Intersect(buildOver);
    }

    // Only the first matching tag decides. Placement is allowed if that tag has no required char,
    // if no coord was given, or if the parent's map has that char at the local offset.
    foreach (string matchTag in matchTags)
    {
      char c;
      return !requiredChars.TryGetValue(matchTag, out c) || localCoord == null || parent.map.IsCoordAnyOfTheseCodes(localCoord, c);
    }

    return false;
  }

  internal bool CanBeHostedOnFloor()
  {
    return hostedOn.Contains("floor");
  }

  /// <summary>
  /// With hostedAdjacentToFloor, only a null parent, meaning no host object, is accepted.
  /// </summary>
  internal bool CanBeHostedAdjacent(ObjectData parent, ObjectData child, ref string whyInvalid)
  {
    if (hostedAdjacentToFloor)
    {
      return parent == null;
    }

    if (parent.GetSpec().hosting == null || parent.GetSpec().hosting.hostTags == null)
    {
      return false;
    }

    if (parent.hosting.OtherHostingChecks != null)
    {
      foreach (Func<ObjectSpec, ObjectData, Coord, string> callback in parent.hosting.OtherHostingChecks.GetInvocationList())
      {
        string reason = callback(spec, child, null);

        if (reason != null)
        {
          whyInvalid = reason;

          return false;
        }
      }
    }

    return parent.GetSpec().hosting != null && parent.GetSpec().hosting.hostTags != null &&
      parent.GetSpec().hosting.hostTags.Overlaps(hostedAdjacent);
  }

  /// <summary>
  /// Adjacent-hosted types report range 1; all others report 0.
  /// </summary>
  public int GetPumpRange()
  {
    if (hostedAdjacent == null)
    {
      return 0;
    }

    return 1;
  }

  public bool CanConnectTo(ObjectData other)
  {
    return other.HasOneOfTags(hostedAdjacent);
  }

  public bool IsExternallyHosted()
  {
    return hostedAdjacent != null;
  }

  /// <summary>
  /// Tag-only form of CanBeHostedOn, with no position, occupancy or callback checks.
  /// </summary>
  internal bool CanBeHostedOnAtAll(ObjectData parent)
  {
    if (parent.GetSpec().hosting == null || parent.GetSpec().hosting.hostTags == null)
    {
      return false;
    }

    IEnumerable<string> matchTags = parent.GetSpec().hosting.hostTags.Intersect(hostedOn);

    if (matchTags.Count() == 0 && buildOver != null)
    {
      matchTags = parent.GetSpec().hosting.hostTags.Intersect(buildOver);
    }

    return matchTags.Count() > 0;
  }

  public class HostedOn
  {
    public string tag;
    public char mapChar;
    public bool faceOpenTile;
  }
}
