/*
 * Holds the land-movement tuning values read by LandMovementData, and attaches a LandMovementData
 * to the object when none exists.
 */
using UnityEngine;

public class LandMovementSpec : AbstractObjectSpec
{
	public int climbOutAfter;
	public float walkSpeed;
	public float turnSpeed;
	public int baskingPeriod;

	public float yDifWalkFloat;

	public override void Load(ObjectSpec spec)
	{
		
	}

	public override void CreateData(ObjectData o)
	{
		if(o.contained.landMovement == null)
		{
			o.contained.landMovement = new LandMovementData();
		}
	}
}
