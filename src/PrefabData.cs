/*
 * Binds the object to a VisualObject in the game scene. All scene work is queued through
 * RenderThread.Do, and VOLock guards assigning, recycling and the null-checked transform updates
 * of the shared vo field. Updates that arrive while no visual is assigned are ignored.
 */
using UnityEngine;

public class PrefabData : ObjectDataChild
{
	PrefabSpec spec;
	object VOLock = new object();
	VisualObject vo;

	public override void RegisterCallbacks()
	{
		o.RegisterDo(this, Events.Init, Init);
		o.RegisterDo(this, Events.AssignToGameScene, AssignToGameScene);
		o.RegisterDo<Vector3, int>(this, Events.ViewPositionAngleUpdated, ViewPositionAngleUpdated);
		o.RegisterDo<Vector3>(this, Events.ViewPositionUpdated, ViewPositionUpdated);
		o.RegisterDo<int>(this, Events.ViewAngleUpdated, ViewAngleUpdated);
		o.RegisterDo(this, Events.UnassignToGameScene, UnassignToGameScene);
		o.RegisterGet(this, Events.GetVisualObject, GetVisualObject);
		o.RegisterDo<VisualObject>(this, Events.AssignVisualObject, AssignVisualObject);
		o.RegisterGet(this, Events.GetCenter, GetCenter);
		o.RegisterDo<SoundData>(this, Events.PlaySoundInternal, PlaySound);
	}

	void Init()
	{
		spec = o.GetSpec().prefab;
	}

	void AssignVisualObject(VisualObject vo)
	{
		lock(VOLock)
		{
			this.vo = vo;
			vo.AssignObjectData(o);
		}
		// Collider bounds and audio setup run on the render thread once vo is assigned.
		RenderThread.Do(delegate
		{
			vo.UpdateColliderBounds();
			o.Do<VisualObject>(Events.SetupAudio, vo);
		});
	}
	
	void AssignToGameScene()
	{
		RenderThread.Do(delegate
		{
			lock(VOLock)
			{
				vo = Backbone.instance.gameScene.GetInstance(o.GetSpec());
				vo.AssignObjectData(o);
			}
			vo.UpdateColliderBounds();
			o.Do<VisualObject>(Events.SetupAudio, vo);
		});
	}
	
	void ViewPositionAngleUpdated(Vector3 position, int angle)
	{
		RenderThread.Do(delegate
		{
			// The null check drops updates queued before assignment or after recycling.
			lock(VOLock) if(vo != null)
				vo.SetPositionAndAngles(position, new Vector3(0, angle, 0), true);
		});
	}
	
	void ViewPositionUpdated(Vector3 position)
	{
		RenderThread.Do(delegate
		{
			lock(VOLock) if(vo != null)
				vo.SetPosition(position, true);
		});
	}
	
	void ViewAngleUpdated(int angle)
	{
		RenderThread.Do(delegate
		{
			lock(VOLock) if(vo != null)
				vo.SetEulerAngles(new Vector3(0, angle, 0), true);
		});
	}

	void UnassignToGameScene()
	{
		RenderThread.Do(delegate
		{
			lock(VOLock)
			{
				// The instance goes back to the scene, and clearing vo makes later queued updates
				// skip.
				Backbone.instance.gameScene.RecycleMono(vo);
				vo = null;
			}
		});
	}
	
	/// <summary>
	/// Read without the lock, so the result may be null.
	/// </summary>
	VisualObject GetVisualObject()
	{
		return vo;
	}

	Vector3 GetCenter()
	{
		// The spec's center is rotated by the object's yaw, e.g. (1,0,0) at angle 90 becomes
		// (0,0,-1).
		return Quaternion.Euler(0, o.Get<int>(Events.GetAngle), 0) * spec.GetCenter();
	}

	void PlaySound(SoundData data)
	{
		RenderThread.Do(delegate
		{
			if(vo != null)
				vo.PlaySound(data);
		});
	}
}
