/*
 * Adds a hover tooltip to a stat column: the text is made a raycast target so it receives pointer
 * events. Entering computes the tooltip on the model thread and shows it on the render thread.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

public class HoverStatColumn : StatColumn, IPointerEnterHandler, IPointerExitHandler {
	private Func<string> GetTooltip;

	public override void CreateUI() {
		base.CreateUI();
		text.raycastTarget = true;
	}

	public HoverStatColumn SetTooltip(Func<string> getTooltip) {
		// Uses += so repeated calls combine delegates, and invoking a multicast Func returns only
		// the last delegate's result.
		GetTooltip += getTooltip;
		return this;
		
	}



	#region IPointerEnterHandler implementation

	public void OnPointerEnter (PointerEventData eventData){
		if (GetTooltip != null) {
			SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetPreReference(this);
            ModelThread.Do(() => {
                string text = GetTooltip();
				RenderThread.Do(() => {
				    SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetTooltipLater(text, this);
				});
			});
		}
	}
	#endregion

	#region IPointerExitHandler implementation

	public void OnPointerExit (PointerEventData eventData){
		SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltip(this);
	}
	#endregion
}
