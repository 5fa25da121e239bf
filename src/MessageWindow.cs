/*
 * Builds the message log window: a title bar with an important-only toggle, above a 614-high body
 * split between the message list (left 31.4%) and the message area (the rest). Open either slides
 * an already visible window back into place or brings it in from below, fading in and reloading.
 * Reload updates the list on the model thread, then reloads the area on the render thread using
 * the selection read there.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using DigitalRuby.PyroParticles;

public class MessageWindow : Layout
{
	public static string UpdateValuesId = "UpdateValuesId";

	public MessageList messageList;
	public MessageArea messageArea;

	FlatImageToggleButton importantMessagesOnlyToggle;

	public override void CreateUI()
	{
		base.CreateUI();

		Anchor(UIAnchor.Center);
		Pivot(UIAnchor.Center);

		ScaleBy(UIKit.ScaleType.ScreenHeight);

		Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth().Width(1000f);
        OpenStyle(StyleSheet.WindowTopLine)
            .Add<BackgroundImage>().FixedHeight(2f).Anchor(UIAnchor.StretchHorizontal).Finish()
        .CloseStyle();
		OpenStyle(StyleSheet.TitleBar)
        .Add<TitleBar>().Text(SS.Get("messageLogTitle"))
            .OnDismiss(Dismiss)
            .Height(73)
            
            // buttons
            .OpenStyle(StyleSheet.MessageListToggleButtons)
                .Add(out importantMessagesOnlyToggle).Image("important_messages", 0.42f).OnValueChanged(ToggleImportantMessages).Tooltip("importantMessagesTooltip")
                .Anchor(.04f, .04f, .5f, .5f).Pivot(.5f, .5f)
                .Width(50).Height(50)
            .Finish()
            .CloseStyle()
        .Finish()
        .CloseStyle();

		OpenStyle(StyleSheet.ResearchWindowBackground)
			.Add<Spacer>().Height(614, false)
		.Add(out messageList).Anchor(0f, 0.314f, 0f, 1f)
			.Finish()
		.Add(out messageArea).Anchor(0.314f, 1f, 0f, 1f)
			.Finish()
		.Finish()
		.CloseStyle();
	}

	public override void Style()
	{
		base.Style();
	}

	public void Open()
	{
		if (gameObject.activeSelf == true)
		{
			Go.to(rectTransform, 0.4f, new GoTweenConfig()
				.vector2Prop("anchoredPosition", new Vector2(0, 0))
				.setEaseType(GoEaseType.QuadOut));
		}
		else
		{
			// Opening from hidden deselects any build tool first.
			Backbone.instance.gameUI.buildWindow.DeselectAllTools();
			rectTransform.anchoredPosition = Vector2.zero;
			// Animates from 300 scaled units below up to the zero position set on the line above.
			Go.from(rectTransform, 0.4f, new GoTweenConfig()
				.vector2Prop("anchoredPosition", new Vector2(0, -UIKit.ScaleYDimension(300)), true)
				.setEaseType(GoEaseType.QuadOut));
			UITransitions.FadeIn(gameObject, 0.4f);
			Reload();
		}
	}

	public override void Dismiss()
	{
		UITransitions.FadeOut(gameObject);
		// Resetting the list cache makes the next open redraw all rows.
		messageList.OnDismiss();
	}

	public void PostDismiss()
	{
		messageList.OnDismiss();
	}

	/// <summary>
	/// Does nothing while the window is hidden. lastSelected is copied on the model thread, so the
	/// render step uses the value the list update settled on, which may have been reset to 0.
	/// </summary>
	internal void Reload()
	{
		if (!gameObject.activeSelf)
			return;

		ModelThread.Do(() =>
		{
			messageList.UpdateValuesModelThread();
			int lastSelected = messageList.lastSelected;
			RenderThread.Do(() =>
			{
				messageArea.Reload(lastSelected);
			});
		});
	}

	void ToggleImportantMessages(bool v)
	{
		// The filter change and the list rebuild run together on the model thread.
		ModelThread.Do(() =>
		{
			messageList.importantMessagesOnly = v;
			messageList.UpdateValuesModelThread();
		});
	}

	internal void ReloadContentsGrid()
	{
		messageArea.ReloadContentsGrid();
	}
}
