/*
 * Model button with two corner triangle badges: a count at the bottom right and a plus-prefixed
 * order count at the bottom left. Passing zero to SetCount or SetOrders hides that badge; any
 * other value shows it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using TMPro;

public class ItemCountButton : FlatModelButton {

	private BackgroundImage countBack;
	private TextWrapper countText;
	private BackgroundImage orderBack;
	private TextWrapper orderText;

	public override void CreateUI(){
		base.CreateUI();
		// The order triangle is turned 90 degrees and its text turned back by -90 so the label
		// reads upright.
		OpenStyle(StyleSheet.ItemCountButton)
			.Add(out countBack)
				.Image("triangle")
				.Width(42)
				.Height(42)
				.Anchor(UIAnchor.BottomRight)
				.Pivot(UIAnchor.BottomRight)
				.Add(out countText)
					.Alignment(TextAlignmentOptions.Midline)
					.Anchor(new Vector2(0.4f,0), new Vector2(0.97f,0.6f))
					.Finish()
				.Finish()
			.OpenStyle(StyleSheet.ItemOrder)
			.Add(out orderBack)
				.Image("triangle")
				.Width(42)
				.Height(42)
				.Anchor(UIAnchor.BottomLeft)
				.Pivot(UIAnchor.TopLeft)
				.X(-21)
				.Y(-21)
				.Rotate(90)
				.Add(out orderText)
					.Alignment(TextAlignmentOptions.Midline)
					.Anchor(new Vector2(0.4f,0), new Vector2(0.97f,0.6f))
					.Pivot(UIAnchor.TopLeft)
					.Rotate(-90)
					.Finish()
				.Finish()
					.CloseStyle()
				.CloseStyle()
			;
	}

	public override void Style(){
		base.Style();
	}

	public void SetCount(int count){
		// Negative counts are still shown.
		if(count==0){
			HideCount();
			return;
		}
		countBack.gameObject.SetActive(true);
		countText.Text(count.ToString());
	}

	public void SetOrders(int count){
		if(count==0){
			HideOrders();
			return;
		}
		orderBack.gameObject.SetActive(true);
		// The text comes from the plusX string filled with the count.
		orderText.Text((SS.Get("plusX",count.ToString())));
	}


	internal void HideCount()
	{
		countBack.gameObject.SetActive(false);
	}

	internal void HideOrders()
	{
		orderBack.gameObject.SetActive(false);
	}
}
