/*
 * Shows short messages in a fixed-width box that grows vertically to fit the text. Each new
 * message fades the box in, then fades it out, then clears the remembered text and runs the
 * caller's callback.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NotificationBox : LayoutPanel {
	private TextWrapper textWrapper;
	private string currentText;
	public override void CreateUI() {
		this.OpenStyle(StyleSheet.NotificationStyle);
		base.CreateUI();
		Pivot(UIAnchor.BottomCenter)
			.Width(250)
			.Y(510);

		Vertical().ChildAlignment(TextAnchor.MiddleCenter);
		Add(out textWrapper)
			.Alignment(TextAlignmentOptions.Midline)
			.Margin(9,9,9,9)
			.Finish();
		this.contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
		this.CloseStyle();
	}

	public override void Style() {
		this.OpenStyle(StyleSheet.NotificationStyle);
		base.Style();
		this.CloseStyle();
	}

	public void SetNotification(string text, System.Action callback = null) {
		// A call repeating the message still on screen does nothing, and its callback is dropped;
		// after the fade-out clears currentText, the same text can be shown again.
		if (currentText != text) {
			currentText = text;
			textWrapper.Text(text);
			UITransitions.FadeIn(this.gameObject, 0.2f, ()=>UITransitions.FadeOut(this.gameObject, 0.2f, ()=>{currentText = null; if (callback != null) callback();},3, true), 0, true);
		}
	}
}
