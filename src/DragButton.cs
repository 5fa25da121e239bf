/*
 * A draggable image button that reports pointer drag deltas and double clicks through registered
 * callbacks and tints itself from the style's button colour block. The entered and dragging flags
 * together pick the tint. During a drag the button stays in the pressed colour when the pointer
 * leaves or comes back, and at drag end it falls back to highlighted or normal depending on
 * whether the pointer is still over it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

public class DragButton : ImageWrapper, IPointerClickHandler, IPointerDownHandler, IDragHandler, IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler, IEndDragHandler
{
	private ColorBlock colorBlock;
	private bool entered;
	private bool dragging;

	private Action<Vector2> DoOnDrag;
	private Action DoOnDoubleClick;

	public override void Style()
	{
		colorBlock = style.buttonColorBlock;
		image.color = colorBlock.normalColor;
	}
	
	public DragButton Drag(Action<Vector2> action)
	{
		// Handlers are combined with +=, so every call to Drag adds another listener.
		DoOnDrag += action;
		return this;
	}

	internal DragButton OnDoubleClick(Action action) {
		DoOnDoubleClick += action;
		return this;
	}

	public void OnDrag(PointerEventData eventData)
	{
		// There is no null check here, so at least one Drag handler has to be registered before
		// the first drag event arrives.
		DoOnDrag(eventData.delta);
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		entered = true;
		if (!dragging)
		{
			image.color = colorBlock.highlightedColor;
		}
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		entered = false;
		if (!dragging)
		{
			image.color = colorBlock.normalColor;
		}
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		dragging = true;
		image.color = colorBlock.pressedColor;
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		dragging = false;
		if (entered)
		{
			image.color = colorBlock.highlightedColor;
		}
		else
		{
			image.color = colorBlock.normalColor;
		}
	}

	public void OnPointerClick(PointerEventData eventData) {
		// Only a click count of exactly 2 fires the callback, so a third rapid click does not fire
		// it again.
		if (eventData.clickCount == 2 && DoOnDoubleClick != null) {
			DoOnDoubleClick();
		}
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		// Because this object handles pointer-down itself, Unity would not pass the event on to
		// its parents, so it is re-sent up from the parent; the button therefore needs a parent
		// transform.
		ExecuteEvents.ExecuteHierarchy(gameObject.transform.parent.gameObject, eventData, ExecuteEvents.pointerDownHandler);
	}
}
