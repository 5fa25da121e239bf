/*
 * Sends an eel to a cave object hosted on the same host and keeps it sitting there for a while.
 * HostUpdated records the cave's UID, or 0 if there is none. DoMovement counts currentlyInCave
 * down by game speed, and at zero requests a swim to the cave with SitInCave as the arrival event.
 * SitInCave sets the cave pose, resets the timer and pauses movement. Data for an object whose
 * spec lacks eelMovement removes itself.
 */
using System;
using UnityEngine;

public class EelMovementData : ObjectDataChild
{
	public int currentlyInCave;

	EelMovementSpec spec;

	int caveUID;

	public override void RegisterCallbacks()
	{
		// Without the spec, the data clears itself from the object and registers no handlers.
		if(CheckForSpec())
			return;
		o.RegisterDo(this, Events.PostLoad, PostLoad);
		o.RegisterDo(this, Events.PostAssignToGameScene, PostAssignToGameScene);
		o.RegisterDo<ObjectData>(this, Events.AfterBeingDetached, AfterBeingDetached);
		o.RegisterDo(this, Events.DoMovement, DoMovement);
		o.RegisterDo(this, Events.HostUpdated, HostUpdated);
		o.RegisterDo<int>(this, Events.SitInCave, SitInCave);
		spec = o.GetSpec().contained.eelMovement;
	}

	void AfterBeingDetached(ObjectData oldHostObject)
	{
		currentlyInCave = 0;
		caveUID = 0;
	}

	void PostLoad()
	{
		CheckForSpec();
	}

	bool CheckForSpec()
	{
		if(o.GetSpec().contained.eelMovement == null)
		{
			o.contained.eelMovement = null;
			return true;
		}
		return false;
	}

	void PostAssignToGameScene()
	{
		if(currentlyInCave > 0 && caveUID > 0)
		{
			SetInCaveVisual();
		}
	}

	void HostUpdated()
	{
		CheckForCave();
	}

	/// <summary>
	/// Scans every object on the same host. The last one with cave stats wins, and caveUID stays 0
	/// when none has them.
	/// </summary>
	void CheckForCave()
	{
		caveUID = 0;
		if(o.hosting.hostObject == null)
			return;
		foreach(var obj in o.hosting.hostObject.hosting.GetObjectsHostedOnMe())
		{
			var stats = obj.Get<AnimalStats>(Events.GetAnimalStats);
			if(stats != null && stats.isCave != null)
			{
				caveUID = obj.uid;
			}
		}
	}

	void DoMovement()
	{
		if(!IsThereCave())
		{
			currentlyInCave = 0;
			return;
		}
		if(currentlyInCave > 0)
		{
			currentlyInCave -= ModelThread.GetGameSpeed();
			return;
		}
		else if(currentlyInCave <= 0)
		{
			o.contained.advancedSpotMovement.SwimToPosition(GetCavePosition(), Events.SitInCave);
			// Keeps the swim from being requested again each tick while the eel travels; if it
			// never arrives, the request repeats once this runs down.
			currentlyInCave = 1000;
		}
	}

	Vector3 GetCavePosition()
	{
		// Cave interaction point plus the spec's caveOffset.
		return o.model.GetObjectByUID(caveUID).aquascaping.GetInteractionPosition() + (Vector3)spec.caveOffset;
	}

	bool IsThereCave()
	{
		return caveUID > 0;
	}

	void SetInCaveVisual()
	{
		var ad = o.model.GetObjectByUID(caveUID);
		if(ad != null)
		{
			o.Do<Quaternion>(Events.ViewRotationUpdated, Quaternion.Euler(0, ad.aquascaping.GetInteractionAngle(), 0));
			o.Do<Vector3>(Events.ViewPositionUpdated, GetCavePosition());
			o.Do<AnimationData>(Events.SetAnimation, AnimationData.Create("mill").UseBlendedTime());
			o.contained.advancedSpotMovement.SetWobbleAmplitude(0);
		}
		else
		{
			Debug.LogException(new Exception("Cave object does not exist"));
		}
		
	}

	private void SitInCave(int i)
	{
		SetInCaveVisual();
		// The sitting timer is set to 5000 ticks, and movement is paused for 4400.
		currentlyInCave = 5000;
		o.contained.advancedSpotMovement.GetData(i).SetPaused(4400);
	}
}

public class EelMovementSpec : AbstractObjectSpec
{
	public SerializableVector3 caveOffset;
	public override void Load(ObjectSpec spec)
	{
		
	}

	public override void CreateData(ObjectData o)
	{
		if(o.contained.eelMovement == null)
		{
			o.contained.eelMovement=  new EelMovementData();
		}
	}
}
