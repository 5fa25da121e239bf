/*
 * Window that stacks a top line, a dismissable title bar and a CashflowContent panel, 800 units
 * wide and scaled by screen height. UpdateValues and PostDismiss pass straight to the content
 * panel.
 */
using UnityEngine;

public class CashflowWindow : Layout,IWindow {

	CashflowContent cashflow;

	GameObject IWindow.gameObject{get{ return gameObject; }}
	public bool dismissable { get { return true; } }
	public bool immobile{get{return false;}}

	public override void CreateUI(){
		base.CreateUI();
		Anchor(UIAnchor.Center).Pivot(UIAnchor.BottomLeft);
		ScaleBy(UIKit.ScaleType.ScreenHeight);
		Vertical()
			.Width(800)
			.OpenStyle(StyleSheet.WindowTopLine)
				.Add<BackgroundImage>()
					.FixedHeight(2)
					.Anchor(UIAnchor.Left)
					.Finish()
				.CloseStyle()
			.OpenStyle(StyleSheet.TitleBar)
				.Add<TitleBar>()
					.Text(SS.Get("cashflow"))
					.OnDismiss(Dismiss)
					.Height(73)
					.Finish()
				.CloseStyle()
			.Add(out cashflow)
				.Finish()
			.Finish();
	}

	public override void Style(){
		base.Style();
	}

	/// <summary>
	/// The title bar's dismiss control calls this, which hands the window to the window manager to
	/// close.
	/// </summary>
	public override void Dismiss(){
		SingletonPrefab<Backbone>.instance.gameUI.windowManager.DismissSingleWindow(this);
	}

	public void PostDismiss()
	{
		cashflow.PostDismiss();
	}

	public void UpdateValues()
	{
		cashflow.UpdateValues();
	}

    public void OnOpen() {
        SingletonPrefab<Backbone>.instance.PlaySound("click_messages");
    }
}
