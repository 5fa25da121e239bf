/*
 * Confirmation box built by chained calls after CreateUI: Title, Text and FlatTextButton add its
 * content. Escape or a right-click close it without a callback. Enter runs the button marked as
 * the enter callback, then closes. Closing fades the box out and destroys it, and the dismissed
 * flag stops a second close or callback during the fade.
 */
using UnityEngine;
using UnityEngine.Events;

using System;

using TMPro;

public class ConfirmationDialog : BackgroundImage {

	private TextAlignmentOptions alignment = TextAlignmentOptions.Midline;
	private float buttonWidth = 125f;
	private float buttonHeight = 50f;
	TitleBar titleBar;
	Layout buttonLayout;
	LayoutPanel mainPanelLayout;

	Action enterCallback;
	bool dismissed;

	public override void CreateUI(){
		base.CreateUI();
		ScaleBy(UIKit.ScaleType.ScreenHeight);
		Anchor(UIAnchor.TopRight).Pivot(UIAnchor.BottomLeft);
		OpenStyle(StyleSheet.ConfirmationDialogMainBackground)
			.Add(out mainPanelLayout)
				.Vertical()
				.DisableChildForceExpandHeight()
				.DisableChildForceExpandWidth()
				.ChildAlignment(TextAnchor.MiddleCenter)
				.Anchor(UIAnchor.BottomLeft)
				.Pivot(UIAnchor.BottomLeft)
				.Width(400)
				.Height(300)
				.Z(-850)
				.OpenStyle(StyleSheet.WindowTopLine)
					.Add<BackgroundImage>()
						.FixedHeight(2)
						.Anchor(UIAnchor.Left)
						.Finish()
					.CloseStyle()
				.OpenStyle(StyleSheet.TitleBar)
				.Add(out titleBar)
					.ShowDismiss(false)
					.Height(73)
					.Finish()
				.CloseStyle()
			.Add(out buttonLayout)
				.Horizontal()
				.ChildAlignment(TextAnchor.MiddleCenter)
				.DisableChildForceExpandWidth()
				.DisableChildForceExpandHeight()
				.ScaledSpacing(33)
				.Padding(0, 0, 0, 22)
				.FlexibleHeight(0)
				.Finish()
			.Finish()
			.CloseStyle();
	}


	public override void Style(){
		base.Style();
	}

	private void Update()
	{
		// Escape is checked first, so pressing it in the same frame as Enter closes without the
		// enter callback.
		if(Input.GetKeyDown(KeyCode.Escape)){
			Dismiss();
		}
		else if(Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)){
			DoEnter();
		}
		else if(Input.GetMouseButtonUp(1)){
			Dismiss();
		}
	}

	public ConfirmationDialog Title(string title)
	{
		titleBar.Text(title);
		return this;
	}

	public ConfirmationDialog Text(string text)
	{
		// The alignment field is read now, so Alignment must be called before Text to affect it.
		OpenStyle(StyleSheet.ConfirmationDialog);
		mainPanelLayout.Add<TextWrapper>()
				.Text(text)
				.Alignment(alignment)
				.Margin(24,24,0,0)
				.Finish();
		CloseStyle();
		// Keeps the buttons below any text added after them.
		buttonLayout.rectTransform.SetAsLastSibling();
		return this;
	}

	public ConfirmationDialog ButtonSizeFromHere(float w, float h)
	{
		// Zero leaves that dimension unchanged. New sizes apply only to buttons added after this
		// call.
		if(w!=0) buttonWidth = w;
		if(h!=0) buttonHeight = h;
		return this;
	}

	public  ConfirmationDialog FlatTextButton(string text, Action callback = null, bool isEnterCallback=false)
	{
		// The last button added with isEnterCallback set wins. A null callback makes Enter just
		// close.
		if (isEnterCallback) enterCallback = callback;
		OpenStyle(StyleSheet.ConfirmationDialog);
		OpenStyle(StyleSheet.ConfirmationDialogButtons);
		buttonLayout.Add<FlatTextButton>()
			.Text(text)
			.Margin(10)
			.OnClick(()=>{
				// Stops a second click during the fade-out from running the callback again.
				if(dismissed) return;
                if(callback!=null)
                    callback();
				Dismiss();
			})
			.Width(buttonWidth)
			.Height(buttonHeight)
			.Anchor(UIAnchor.BottomLeft)
			.Pivot(UIAnchor.BottomLeft)
			.Finish();
		CloseStyle();
		CloseStyle();
		return this;
	}

	public ConfirmationDialog WidthAndHeight(int width, int height)
	{
		// Overrides the 400 by 300 panel size set in CreateUI.
		mainPanelLayout.Width(width)
			.Height(height);
		return this;
	}

	public ConfirmationDialog Alignment(TextAlignmentOptions alignment)
	{
		this.alignment = alignment;
		return this;
	}

	void DoEnter()
	{
		if(dismissed) return;
        if(enterCallback!=null)
            enterCallback();
		Dismiss();
	}

    public override void Dismiss(){
        if(dismissed) return;
        dismissed = true;
        // Destroy runs only once the fade finishes.
        UITransitions.FadeOut(gameObject, delegate{
            Destroy(gameObject);
        });
    }
}
