/*
 * Pop-up that announces a new day. It slides in and fades in over 0.4 seconds, shows a mail icon
 * when messages are waiting, then slides up and fades out 1.5 seconds after the fade-in ends. The
 * mail icon, if shown, leaves after 0.8 seconds, sliding half a screen left and down while fading.
 */
using UnityEngine;


using TMPro;

public class DayAnnouncer : UIObject {
	TextWrapper textPanel;
	ImageWrapper mailIcon;

	public override void CreateUI(){
		Anchor(UIAnchor.BottomLeft);
		Pivot(UIAnchor.BottomLeft);
		ScaleBy(UIKit.ScaleType.ScreenHeight);
		Width(500)
			.Height(267);

		OpenStyle(StyleSheet.DayAnnouncerText)
			.Add(out textPanel)
			.Alignment(TextAlignmentOptions.Midline)
			.Anchor(UIAnchor.TopLeft)
			.Finish()
			.Add(out mailIcon)
				.Image("message_popup")
				.Width(150)
				.Height(150)
				.Finish()
			.CloseStyle();
	}

	public override void Style(){
		
	}

	public void SetDay(int d, int messages) {
		textPanel.Text(SS.Get("newDay", d));
		if(messages>0) {
			mailIcon.gameObject.SetActive(true);
			// Resets position and opacity, since the previous announcement moved and faded the
			// icon.
			mailIcon.X(0).Y(-100);
			mailIcon.canvasGroup.alpha = 1;
		}
		else {
			mailIcon.gameObject.SetActive(false);
		}
		X(0).Y(100);
		// The tween runs from 300 scaled units below the current spot back to it.
		Go.from(rectTransform, 0.4f, new GoTweenConfig()
			.vector2Prop("anchoredPosition", new Vector2(0, -UIKit.ScaleYDimension(300)), true)
			.setEaseType(GoEaseType.QuadOut));
		UITransitions.FadeIn(gameObject,0.4f,()=>{
			if(mailIcon.gameObject.activeSelf){
				SingletonPrefab<Backbone>.instance.StartCoroutine(Utility.DoWithDelay(0.8f,()=>{
					Go.to(mailIcon.rectTransform, 0.5f, new GoTweenConfig()
						.vector2Prop("anchoredPosition", new Vector2(-(UIKit.screenWidth/2f), -(UIKit.screenHeight/2f)), true)
						.setEaseType(GoEaseType.QuadInOut));
					UITransitions.FadeOut(mailIcon.gameObject, 0.5f);
				}));
			}
			SingletonPrefab<Backbone>.instance.StartCoroutine(Utility.DoWithDelay(1.5f,()=>{
				Go.to(rectTransform, 0.4f, new GoTweenConfig()
					.vector2Prop("anchoredPosition", new Vector2(0, UIKit.ScaleYDimension(300)), true)
					.setEaseType(GoEaseType.QuadIn));
				UITransitions.FadeOut(gameObject, 0.4f);
		}));
		}, 0f, true);
		SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("new_day"));
	}

}
