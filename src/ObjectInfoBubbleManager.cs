/*
 * Coordinates the bubbles of one object under string keys. One dictionary is shared by reference
 * with every component, so the components add and remove bubbles in it. Assign picks the
 * components from the object's specs. Each UpdateValues lets the components decide the needed
 * bubbles inside ModelThread.Do, then refreshes every stored bubble inside RenderThread.Do.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class AbstractInfoBubbleComponent
{
	/// <summary>
	/// Same instance as the owning manager's infoBubbleByKey, so changes made here are what the
	/// manager updates and returns.
	/// </summary>
	public Dictionary<string, InfoBubble> infoBubbleByKey;
	public ObjectInfoBubbleManager manager;

	public AbstractInfoBubbleComponent(Dictionary<string, InfoBubble> infoBubbleByKey, ObjectInfoBubbleManager manager)
	{
		this.infoBubbleByKey = infoBubbleByKey;
		this.manager = manager;
	}

	/// <summary>
	/// Called from ObjectInfoBubbleManager.UpdateValues inside ModelThread.Do, once per update of
	/// that object.
	/// </summary>
	public abstract void EvaluateRequiredBubbles(ObjectData cachedObject);
}

public class ObjectInfoBubbleManager
{
	private Dictionary<string, InfoBubble> infoBubbleByKey = new Dictionary<string, InfoBubble>();

	private ObjectData o;
	private InfoBubbleManager manager;

	private List<AbstractInfoBubbleComponent> components;

	internal static bool RequiresManager(ObjectData potentialObject)
	{
		// Guest passes here even when showGuestMoodlets is off, and Accessible uses
		// CanBeInaccessible rather than the 'c' check in Assign, so a manager can be created with
		// fewer components than these checks suggest.
		return  
			false || 
			potentialObject.HasSpec(InfoBubbleComponents.Tank.specName) ||
			potentialObject.HasSpec(InfoBubbleComponents.PointGenerator.specName) ||
			potentialObject.HasOneOfSpec(InfoBubbleComponents.Pumped.specNames) || 
			(potentialObject.HasSpec(InfoBubbleComponents.ItemBox.specName) && !potentialObject.GetSpec().itemBox.IsNonConsumable()) ||
			potentialObject.HasSpec(InfoBubbleComponents.Guest.specName) ||
			(potentialObject.HasSpec(InfoBubbleComponents.Accessible.specName) && potentialObject.GetSpec().map.CanBeInaccessible());
	}

	public void Assign(ObjectData o, InfoBubbleManager manager)
	{
		this.o = o;
		this.manager = manager;
		this.components = new List<AbstractInfoBubbleComponent>();

		// Tank and PointGenerator exclude each other, and Tank takes precedence when both specs
		// are present.
		if (o.HasSpec(InfoBubbleComponents.Tank.specName)) {
			components.Add(new InfoBubbleComponents.Tank(infoBubbleByKey, this));
		}
		else if (o.HasSpec(InfoBubbleComponents.PointGenerator.specName)) {
			components.Add(new InfoBubbleComponents.PointGenerator(infoBubbleByKey, this));
		}

		if (o.HasOneOfSpec(InfoBubbleComponents.Pumped.specNames)) {
			components.Add(new InfoBubbleComponents.Pumped(infoBubbleByKey, this));
		}
		if (o.HasSpec(InfoBubbleComponents.ItemBox.specName) && !o.GetSpec().itemBox.IsNonConsumable()) {
			components.Add(new InfoBubbleComponents.ItemBox(infoBubbleByKey, this));
		}
		if (o.HasSpec(InfoBubbleComponents.Guest.specName) && SingletonPrefab<Backbone>.instance.store.parameters.showGuestMoodlets) {
			components.Add(new InfoBubbleComponents.Guest(infoBubbleByKey, this));
		}
		if (o.HasSpec(InfoBubbleComponents.Accessible.specName) && o.GetSpec().map.HasAtLeastOne('c')) {
			components.Add(new InfoBubbleComponents.Accessible(infoBubbleByKey, this));
		}
	}

	public void Unassign()
	{
		// Each bubble fades out through the manager before it goes back to the pool, while the
		// dictionary is emptied at once.
		foreach (var bubble in this.infoBubbleByKey.Values) {
			this.manager.Return(bubble);
		}
		this.infoBubbleByKey.Clear();
		this.components.Clear();
	}

	public void UpdateValues()
	{
		ModelThread.Do(() =>
		{
			// Dead objects and objects not assigned to the game UI skip both the component
			// evaluation and the bubble refresh.
			if (!o.isAlive || !o.assignedToGameUI) {
				return;
			}

			foreach (var component in this.components) {
				component.EvaluateRequiredBubbles(this.o);
			}

			RenderThread.Do(() => {
				foreach (var bubble in this.infoBubbleByKey.Values) {
					// Every bubble gets the managed object itself, and a bubble's own substitute
					// callback may show a different one.
					bubble.UpdateValues(o);
				}
			});
		});
	}

	internal InfoBubble GetInfoBubble(string name, bool bubble = true, float scale = 1f)
	{
		// The new bubble is not added to infoBubbleByKey here. Only bubbles a caller stores there
		// get refreshed and returned on Unassign.
		var info = manager.GetInfoBubble(o, bubble, scale);
		info.name = name;
		return info;
	}

	public void RemoveType(string type, float fadeDuration = 0.3f)
	{
		if (this.infoBubbleByKey == null) {
			return;
		}
		InfoBubble bubble;
		// A missing key is a no-op; otherwise the bubble fades over fadeDuration and its key is
		// freed at once for a replacement.
		if (this.infoBubbleByKey.TryGetValue(type, out bubble)) {
			this.manager.Return(bubble, fadeDuration);
			this.infoBubbleByKey.Remove(type);
		}
	}

	internal void SetBubblesInteractable(bool value)
	{
		foreach (var bubble in infoBubbleByKey.Values)
		{
			bubble.SetInteractable(value);
		}
	}
}
