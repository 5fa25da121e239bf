/*
 * Builds a centred text label flanked by two one-pixel lines that stretch across the rest of the
 * row. Text and Margin act on the label built in CreateUI, so they only work after it, and return
 * this for chaining.
 */
using UnityEngine;

public class MiniTitle : Layout {
	private TextWrapper title;

	public override void CreateUI() {
		base.CreateUI();
		Horizontal()
			.DisableChildForceExpandWidth()
			.DisableChildForceExpandHeight()
			.ChildAlignment(TextAnchor.MiddleCenter)
			.Height(0);
		// The label's flexible width of 0.01 against 1 for each line sends nearly all spare width
		// to the lines, keeping the label near its preferred width in the middle.
		OpenStyle(StyleSheet.MiniTitle)
		.Add<BackgroundImage>()
			.FixedHeight(1)
			.FlexibleWidth()
			.Finish()
		.Add(out title)
			.Alignment(TMPro.TextAlignmentOptions.Midline)
			.FlexibleWidth(0.01f)
			.Height(0)
			.Finish()
		.Add<BackgroundImage>()
			.FixedHeight(1)
			.FlexibleWidth()
			.Finish()
		.CloseStyle();
	}

	public override void Style() {
		base.Style();
	}

	public MiniTitle Text(string t) {
		title.Text(t);
		return this;
	}
	
	public MiniTitle Margin(int left, int right, int top, int bottom) {
		title.Margin(left,right,top,bottom);
		return this;
	}
}
