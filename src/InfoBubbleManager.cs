/*
 * Keeps one ObjectInfoBubbleManager per assigned object, hands out InfoBubbles from a pool and
 * takes them back after a fade. Assign and Unassign change the dictionary and the list only inside
 * RenderThread.Do. UpdateValues refreshes a few managers per call in round-robin order over the
 * list. It backs off while its previous batch's ModelThread round trip is still pending.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InfoBubbleManager : UIObject
{
	ObjectPoolContainer pool;
	BubblePositioner bubbleParent;

	internal bool sizeBubblesAlwaysOn = false;
	internal bool pointBubblesAlwaysOn = false;
	internal bool needsAlwaysOff = false;
	internal bool warningsAlwaysOff = false;
	internal bool viewRateOn = false;

	private Dictionary<ObjectData, ObjectInfoBubbleManager> infoBubbleManagerByObject = new Dictionary<ObjectData, ObjectInfoBubbleManager>();
	private List<ObjectInfoBubbleManager> bubbleManagerList = new List<ObjectInfoBubbleManager>();

	/// <summary>
	/// Round-robin index into bubbleManagerList; it is wrapped back to 0 whenever it falls out of
	/// range, including after removals shrink the list.
	/// </summary>
	private int updateCounter;
	public int updatesPerTick;
	/// <summary>
	/// Set after a batch is queued and cleared only once a ModelThread.Do followed by
	/// RenderThread.Do round trip completes.
	/// </summary>
	bool waitingForModelThread = false;

	public override void CreateUI()
	{
		this.Add(out this.pool)
			.SetCreateMethod(this.CreateInfoBubble)
			.Finish();

		this.bubbleParent = SingletonPrefab<Backbone>.instance.worldUI.bubbleParent;

		this.updatesPerTick = Mathf.Clamp(Parameters.values.bubblesToUpdatePerTick, 1, 10);
	}

	public override void Style()
	{
	}

	public void UpdateValues()
	{
		// Adaptive batch size, for example with bubblesToUpdatePerTick = 5 and updatesPerTick = 3:
		// a call made while still waiting drops it to 2 and does nothing else, and a call after
		// the flag clears raises it to 4. It can reach 0 in the waiting branch and returns to at
		// least 1 on the next non-waiting call.
		if (this.waitingForModelThread) {
			this.updatesPerTick = Mathf.Clamp(this.updatesPerTick - 1, 0, Parameters.values.bubblesToUpdatePerTick);
			return;
		}
		else {
			this.updatesPerTick = Mathf.Clamp(this.updatesPerTick + 1, 1, Parameters.values.bubblesToUpdatePerTick);
		}

		try {
			if (this.bubbleManagerList.Count > 0) {
				bool waiting = false;
				for (int j = 0; j < this.updatesPerTick; j++) {
					// With 3 managers and 4 updates per tick, the indices visited are 0, 1, 2, 0,
					// and the counter ends at 1 for the next call.
					if (this.updateCounter >= this.bubbleManagerList.Count) {
						this.updateCounter = 0;
					}
					if (this.updateCounter < 0) {
						this.updateCounter = 0;
					}
					waiting = true;

					this.bubbleManagerList[this.updateCounter].UpdateValues();
					this.updateCounter++;
				}

				if (waiting) {
					this.waitingForModelThread = true;
					ModelThread.Do(() => {
						RenderThread.Do(() => {
							this.waitingForModelThread = false;
						});
					});
				}
			}
		}
		catch (Exception e) {
			UnityEngine.Debug.LogException(new Exception("Error doing InfoBubbleManager.UpdateValues()", e));
			// Restarting the round robin keeps a bad index from failing on every later call.
			this.updateCounter = 0;
		}
	}

	private InfoBubble CreateInfoBubble()
	{
		UIKit.OpenStyle(StyleSheet.Global);
		UIKit.OpenStyle(StyleSheet.GameUI);
		UIKit.OpenStyle(StyleSheet.InfoBubble);

		InfoBubble bubble;
		this.Add(out bubble)
			.Finish();

		UIKit.CloseStyle();
		UIKit.CloseStyle();
		UIKit.CloseStyle();

		return bubble;
	}

	internal InfoBubble GetInfoBubble(ObjectData o, bool hasBubble, float scale)
	{
		var info = this.pool.GetInstance<InfoBubble>();
		info.SetInteractable(SingletonPrefab<Backbone>.instance.worldUI.AreBubblesInteractable());
		// Clears the delegates of whichever owner used this pooled instance before; the new owner
		// sets its own afterwards.
		info.ResetCallbacks();
		info.rectTransform.localScale = Vector3.one * scale * WorldUI.ScaleFactor;
		
		info.cachedObject = o;
		this.bubbleParent.AssignBubble(info);
		info.canvasGroup.alpha = 0f;
		Go.to(info.canvasGroup, 0.3f, new GoTweenConfig()
			.floatProp("alpha", 1f)
			.setEaseType(GoEaseType.QuadInOut));
		return info;
	}

	internal void Return(InfoBubble i, float fadeDuration = 0.3f)
	{
		Go.to(i.canvasGroup, fadeDuration, new GoTweenConfig()
			.floatProp("alpha", 0f)
			.setEaseType(GoEaseType.QuadInOut)
			.onComplete((c) => 
			{
				this.bubbleParent.RemoveBubble(i);
				i.cachedObject = null;
				this.pool.ReturnToPool(i);
			    // Runs after the bubble is back in the pool so that any tooltip pointing at this
			    // bubble is hidden.
			    i.OnPointerExit(null);
			}));
	}

	internal void Assign(ObjectData o)
	{
		RenderThread.Do(() =>
		{
			// Objects that fail RequiresManager are ignored, so no manager or bubbles are created
			// for them.
			if (ObjectInfoBubbleManager.RequiresManager(o))
			{
				ObjectInfoBubbleManager existing;
				if (this.infoBubbleManagerByObject.TryGetValue(o, out existing))
				{
					existing.Unassign();
					this.bubbleManagerList.Remove(existing);
				}
				var manager = new ObjectInfoBubbleManager();
				manager.Assign(o, this);
				// Assigning an object twice replaces the earlier manager in both the dictionary
				// and the list.
				this.infoBubbleManagerByObject[o] = manager;
				this.bubbleManagerList.Add(manager);
			}
		});
	}

	internal void Unassign(ObjectData o)
	{
		RenderThread.Do(() =>
		{
			ObjectInfoBubbleManager manager;
			// An object that was never assigned is a no-op here.
			if (this.infoBubbleManagerByObject.TryGetValue(o, out manager))
			{
				manager.Unassign();
				this.infoBubbleManagerByObject.Remove(o);
				this.bubbleManagerList.Remove(manager);
			}
		});
	}

	internal void SetBubblesInteractable(bool value)
	{
		foreach (var manager in this.bubbleManagerList)
		{
			manager.SetBubblesInteractable(value);
		}
	}
}
