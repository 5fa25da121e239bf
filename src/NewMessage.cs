/*
 * Popup that shows one message in its own MessageArea, set to new-message mode, with a title bar
 * and a close button. Open slides and fades the popup in, sets the title from the message id's
 * title string, renders the message, plays a sound and dismisses the message log window. Close
 * fades the popup out and, 0.21 s later, clears the forced pause on the model thread.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Linq;

public class NewMessage : Layout
{
	TitleBar titleBar;
	public MessageArea messageArea;
	public FlatTextButton button;

	public override void CreateUI()
	{
		base.CreateUI();

		Anchor(UIAnchor.Center);
		Pivot(UIAnchor.Center);
		ScaleBy(UIKit.ScaleType.ScreenHeight);

		Vertical().Width(686);

        OpenStyle(StyleSheet.WindowTopLine)
            .Add<BackgroundImage>().FixedHeight(2f).Anchor(UIAnchor.StretchHorizontal).Finish()
        .CloseStyle();
		OpenStyle(StyleSheet.TitleBar)
			.Add(out titleBar)
				.OnDismiss(Close)
				.Height(73)
				.Finish()
			.CloseStyle()
		.Add(out messageArea)
			.NewMessage()
			.Width(686)
			.Height(525)
			.Finish()
		.OpenStyle(StyleSheet.HireTabBottomBar)
			.OpenStyle(StyleSheet.HireButton)
				.OpenStyle(StyleSheet.MessageCloseButton)
					.Add<BackgroundImage>()
						.Height(62)
						.Add(out button)
							.Text(SS.Get("closeMessage"))
							.OnClick(Close)
							.Width(70)
							.Height(34)
							.Pivot(UIAnchor.Center)
							.Anchor(UIAnchor.Center)
							.SoundId("close_message")
							.Finish()
						.Finish()
					.CloseStyle()
				.CloseStyle()
			.CloseStyle();
	}

	public override void Style()
	{
		base.Style();
	}

	public void Open(MessageData mData)
	{
		// Ignored while the popup is visible, so a second message does not replace the one shown.
		if (gameObject.activeSelf == true)
			return;

		rectTransform.anchoredPosition = Vector2.zero;
		Go.from(rectTransform, 0.4f, new GoTweenConfig()
			.vector2Prop("anchoredPosition", new Vector2(0, -UIKit.ScaleYDimension(300)), true)
			.setEaseType(GoEaseType.QuadOut));
		UITransitions.FadeIn(gameObject, 0.4f);
		if (mData.inserts != null)
		{
			titleBar.Text(SS.Get(mData.id + ".title", mData.inserts.SSAll().ToArray()));
		}
		else
		{
			titleBar.Text(SS.Get(mData.id + ".title"));
		}
		messageArea.SetMessage(mData);
		Backbone.instance.PlaySound(SoundData.Create("new_message_open"));

		Backbone.instance.gameUI.messageWindow.Dismiss();
	}

	public void Close()
	{
		UITransitions.FadeOut(gameObject);
		Backbone.instance.StartCoroutine(Utility.DoWithDelay(0.21f, () =>
		{
			ModelThread.Do(() => {
				ModelThread.model.dateAndTimeData.ClearForcedPause();
			});
		}));
	}
	internal void Reload()
	{
		// Passing -1 rebuilds the cached message regardless of the list's selection.
		messageArea.Reload(-1);
	}

	internal void ReloadContentsGrid()
	{
		// Refreshes the grid only while the popup is visible.
		if (gameObject.activeSelf)
		{
			messageArea.ReloadContentsGrid();
		}
	}
}
