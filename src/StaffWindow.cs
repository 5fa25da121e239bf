/*
 * Builds the staff window: a title bar plus hire and manage tabs, with hire selected on creation.
 * The window manager drives it through the IWindow members. OnOpen resets the hire tab to its
 * first entry and plays a click sound. UpdateValues and PostDismiss are forwarded only to the
 * manage tab.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class StaffWindow : Layout, IWindow
{
	Tabs tabs;
	Layout overview;
	public ManageStaffTab manage;
	public HireStaffTab hire;

	public override void CreateUI ()
	{
		base.CreateUI();
		Anchor(UIAnchor.UpperLeft).Pivot(UIAnchor.LowerLeft);
		ScaleBy(UIKit.ScaleType.ScreenHeight);
		Vertical()
			.DisableChildForceExpandHeight()
			.DisableChildForceExpandWidth()
			.Width(700f)
			.OpenStyle(StyleSheet.WindowTopLine)
				.Add<BackgroundImage>()
				.FixedHeight(2)
				.Anchor(UIAnchor.UpperStretch)
				.Finish()
			.CloseStyle()
			.OpenStyle(StyleSheet.TitleBar)
				.Add<TitleBar>()
					.Text(SS.Get("staff"))
					.OnDismiss(Dismiss)
					.Height(73)
					.Finish()
			.CloseStyle()
				.Add(out tabs)
					.Horizontal()
					.Spacing(1)
					.Height(43)
					.Finish()
				.Add(out hire)
					.Finish()
				.Add(out manage)
					.Finish()
			.Finish();
		OpenStyle(StyleSheet.WindowTabs);
		tabs.AddTextTab(SS.Get("hire"), hire.rectTransform)
			.AddTextTab(SS.Get("manage"), manage.rectTransform);
		CloseStyle();
		// Index 0 is the hire tab, following the order in which the tabs were added.
		tabs.SelectTab(0);
	}

	public override void Style ()
	{
		base.Style();
	}

	public override void Dismiss()
	{
		Backbone.instance.gameUI.windowManager.DismissSingleWindow(this);
	}

	public bool dismissable { get { return true; } }
	public bool immobile { get { return false; } }
	GameObject IWindow.gameObject { get { return base.gameObject; } }

	public void PostDismiss()
	{
		manage.PostDismiss();
	}

	public void UpdateValues()
	{
		manage.UpdateValues();
	}

	public void OnOpen()
	{
		hire.SetStaff(0);
		Backbone.instance.PlaySound("click_staff_button");
	}

	internal bool IsManageTabOpen()
	{
		// activeInHierarchy also needs every parent to be active, so a hidden window reports false
		// even when the manage tab is the selected one.
		return manage.gameObject.activeInHierarchy;
	}

}
