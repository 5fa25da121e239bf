using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reads an object's footprint codes, access points and height maps from its spec, rotated and
/// offset by its position.
/// </summary>
public class MapData : ObjectDataChild
{
	private MapSpec spec;

	public override void RegisterCallbacks()
	{
		spec = o.GetSpec().map;

		o.RegisterGet(this, Events.GetSceneryHeight, 				GetSceneryHeight);
	}

	#region Direct Access
	/// <summary>Get all absolute world coordinates that match the provided code.</summary>
	public HashSet<Coord> GetWorldCoords(char code)
	{
		// Converts a code to absolute bottom-left unsigned int world coordinates
		return GetCoords(new char[]{ code }, o.Get<Coord>(Events.GetPositionCoord));
	}

	public HashSet<Coord> GetWorldCoords(char[] codes)
	{
		return GetCoords(codes, o.Get<Coord>(Events.GetPositionCoord));
	}

	public IEnumerable<Coord> CycleWorldCoords(params char[] codes)
	{
		int angle = o.Get<int>(Events.GetAngle);
		// Snapped to the nearest multiple of 90, e.g. 130 becomes 120 after rounding 1.44, then
		// 90.
		if(angle % 90 != 0)		// Hack: fairly common, but mostly edge case. Total accuracy for non-90 degree angles in this case would add a lot of complexity.
		{
			angle = Mathf.RoundToInt(((float)angle) / 90f) * 90;
		}

		return spec.CycleCoords(angle, codes, o.Get<Coord>(Events.GetPositionCoord));
	}

	public HashSet<CoordAngle> GetWorldCoordsWithAngle(char code)
	{
		return GetCoordsWithAngle(new char[]{ code }, o.Get<Coord>(Events.GetPositionCoord));
	}

	/// <summary>Get all absolute world coordinates that match the provided code, starting from 0.</summary>
	public HashSet<Coord> GetCoords(char code, Coord offset = null)
	{
		return GetCoords(new char[]{ code }, offset);
	}

	public HashSet<Coord> GetCoords(char[] codes, Coord offset = null)
	{
		int angle = o.Get<int>(Events.GetAngle);
		if(angle % 90 != 0)		// Hack: fairly common, but mostly edge case. Total accuracy for non-90 degree angles in this case would add a lot of complexity.
		{
			angle = Mathf.RoundToInt(((float)angle) / 90f) * 90;
		}

		return spec.GetCoords(angle, codes, offset);
	}

	public IEnumerable<Coord> CycleCoords(params char[] codes)
	{
		// Uses angle 0 and no offset, so it gives the spec's unrotated local coordinates.
		return spec.CycleCoords(0, codes, null);
	}

	public HashSet<CoordAngle> GetCoordsWithAngle(char[] codes, Coord offset = null)
	{
		int angle = o.Get<int>(Events.GetAngle);
		if(angle % 90 != 0)		// Hack: fairly common, but mostly edge case. Total accuracy for non-90 degree angles in this case would add a lot of complexity.
		{
			angle = Mathf.RoundToInt(((float)angle) / 90f) * 90;
		}

		return spec.GetCoordsWithAngle(angle, codes, offset);
	}

	public HashSet<CoordAngle> GetCoordsAdjacentToExcluding(char[] req, char[] exclude, Coord offset = null)
	{
		int angle = o.Get<int>(Events.GetAngle);
		if(angle % 90 != 0)		// Hack: fairly common, but mostly edge case. Total accuracy for non-90 degree angles in this case would add a lot of complexity.
		{
			angle = Mathf.RoundToInt(((float)angle) / 90f) * 90;
		}

		return spec.GetCoordsAdjacentToExcluding(angle, req, exclude, offset);
	}

	/// <summary>Only important for Land objects, where we want perfect
	/// coverage of the land for maximum randomisation.
	/// </summary>
	internal List<CoordAngle> GetRandomisedViewCoords()
	{
		return GetRandomisedAccessibleCoords('v', false);
	}

	/// <summary>Get all valid access coords. Also considers height.</summary>
	internal HashSet<CoordAngle> GetAccessCoords()
	{
		// Height is checked unless the object asks to ignore it; the default is to check.
		return GetAccessibleCoords('c', !o.GetWithDefault<bool>(Events.GetIgnoreHeight, false));
	}

	internal IEnumerable<CoordAngle> CycleAccessCoords()
	{
		return CycleAccessibleCoords('c', !o.GetWithDefault<bool>(Events.GetIgnoreHeight, false));
	}

	internal bool IsAccessCoord()
	{
		return IsAccessibleCoord('c', !o.GetWithDefault<bool>(Events.GetIgnoreHeight, false));
	}

	internal HashSet<CoordAngle> GetAccessibleCoords(char code, bool checkHeight)
	{
		return spec.GetAccessibleCoords(o.model, code, o.Get<int>(Events.GetAngle), o.Get<Coord>(Events.GetPositionCoord), checkHeight, o.Get<int>(Events.GetAccessHeight), o);
	}

	internal List<CoordAngle> GetRandomisedAccessibleCoords(char code, bool checkHeight)
	{
		return spec.GetRandomisedAccessibleCoords(o.model, code, o.Get<int>(Events.GetAngle), o.Get<Coord>(Events.GetPositionCoord), checkHeight, o.Get<int>(Events.GetAccessHeight), o);
	}

	internal IEnumerable<CoordAngle> CycleAccessibleCoords(char code, bool checkHeight)
	{
		HashSet<CoordAngle> result = spec.GetAccessibleCoords(o.model, code, o.Get<int>(Events.GetAngle), o.Get<Coord>(Events.GetPositionCoord), checkHeight, o.Get<int>(Events.GetAccessHeight), o);
		foreach(CoordAngle ca in result)
		{
			yield return ca;
		}
		// The pooled set is returned only once the enumeration finishes; an early break leaves it
		// with the caller.
		result.ReturnToHashSetPool<CoordAngle>();
	}

	public bool IsAccessibleCoord(char code, bool checkHeight)
	{
		return spec.IsAccessibleCoord(o.model, code, o.Get<int>(Events.GetAngle), o.Get<Coord>(Events.GetPositionCoord), checkHeight, o.Get<int>(Events.GetAccessHeight), o);
	}
	#endregion

	#region Scenery Map
	private float GetSceneryHeight(Coord c)
	{
		float mapHeight;
		// Missing coordinates leave mapHeight at its default of 0.
		spec.sceneryHeightMap.TryGetValue(c, out mapHeight);

		return mapHeight;
	}
	#endregion

	#region Height Map
	internal void UpdateHeightMap()
	{
		int angle = o.Get<int>(Events.GetAngle);
		Coord position = o.Get<Coord>(Events.GetPositionCoord);

		Coord c;
		foreach(var pair in spec.walkHeightMap)
		{
			c = position + pair.Key.Rotate(angle);
			// Each local height entry is rotated with the object before being written into the
			// world.
			o.model.SetHeight(c, pair.Value);
		}
	}

	internal void ResetHeightMap()
	{
		int angle = o.Get<int>(Events.GetAngle);
		Coord position = o.Get<Coord>(Events.GetPositionCoord);

		Coord c;
		foreach(var pair in spec.walkHeightMap)
		{
			c = position + pair.Key.Rotate(angle);
			// Clears the same cells UpdateHeightMap wrote, so it must run with the same angle and
			// position.
			o.model.SetHeight(c, 0);
		}
	}
	#endregion

	#region Helper Methods
	public bool IsCoordAnyOfTheseCodes(Coord coord, params char[] codes)
	{
		// Uses the rotated world coordinates, so coord must be in world space.
		foreach(Coord c in CycleWorldCoords(codes))
		{
			if(c == coord)
			{
				return true;
			}
		}

		return false;
	}

	public int Count(char c)
	{
		return spec.Count(c);
	}
	#endregion
}
