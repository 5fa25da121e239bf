/*
 * Shows one staff member as a row: a portrait button, a text of what they are doing now, a zone
 * button, two columns of skill bars and, when accessories are present, an accessory panel.
 * Assigning a staff object on the render thread hides the row and moves to the model thread. There
 * the skills, priorities, tooltips and talents are copied into local dictionaries. A render-thread
 * step then shows the row and pushes those copies into the widgets. Left-clicking the portrait
 * opens the staff's window, and right-clicking also sends the advanced event to it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StaffRow : LayoutPanel
{
	ObjectButton objectButton;
	Layout skillBarContainer1;
	Layout skillBarContainer2;
	TextWrapper current;
	ZoneButton zoneButton;
	FlatTextToggleButton editZoneButton;
	AccessoryPanel accessoryPanel;
	ObjectData currentStaff;
	/// <summary>
	/// Both skill bar containers share this width, so the two columns line up.
	/// </summary>
	float SkillBarWidth = 140+3;
	/// <summary>
	/// Holds one bar per entry of StaffDesign.OrderOfSkills, in that order; UpdateValuesModelThread
	/// relies on bar i matching SkillsInOrder[i].
	/// </summary>
	List<ToggleSkillBar> skillBars = new List<ToggleSkillBar>();
	public override void CreateUI ()
	{
		base.CreateUI();
		Horizontal().Height(75f);
		OpenStyle(StyleSheet.ContentsGridButtons)
			.Add(out objectButton)
				.SetMaskable(true)
				.Tooltip("staffRowPortraitTooltip")
				.OnClick(OpenObjectWindow)
				.OnRightClick(OpenStaffWindowAdvanced)
				.Width(75f)
				.Height(75f)
				.Finish()
			.CloseStyle()
			.OpenStyle(StyleSheet.BestFit)
			.Add(out current)
				.Margin(6f, 6f, 6f, 6f)
				.FlexibleWidth(100000000f)
				.Height(75f)
				.Finish()
			.CloseStyle()
			.OpenStyle(StyleSheet.ZoneButton)
				.Add(out zoneButton)
					.Margin(8)
					.Width(90)
					.Finish()
			.CloseStyle()
			.Add<Spacer>()
				.Width(6f)
				.Finish()
			.Add(out skillBarContainer1)
				.Vertical()
				.DisableChildForceExpandHeight()
				.DisableChildForceExpandWidth()
				.Padding(0, 0, 3, 3)
				.Spacing(2)
				.Width(SkillBarWidth)
				.Height(75f)
				.Finish()
			.Add(out skillBarContainer2)
				.Vertical()
				.DisableChildForceExpandHeight()
				.DisableChildForceExpandWidth()
				.Padding(0, 0, 3, 3)
				.Spacing(2)
				.Width(SkillBarWidth)
				.Height(75f)
				.Finish();
		// UpdateValuesModelThread checks the same condition before touching accessoryPanel, which
		// is never assigned otherwise. The else branch adds only the 18-wide spacer, keeping the
		// trailing gap.
		if (ModelThread.model.IsAccessoriesPresent()) {
			OpenStyle(StyleSheet.ContentsGridButtons);
			Add(out accessoryPanel)
				.SetMaskable(true)
				.Width(75f)
				.Height(75f)
				.Finish();
			Add<BackgroundImage>().Width(18f).Finish();
			CloseStyle();
		} else {
			Add<Spacer>().Width(18f).Finish();
		}

		// The Count check skips bars that already exist, so running this again adds no duplicates.
		// Indices 0 to 2 go into the first column and the rest into the second; with six skills,
		// each column holds three. Three styles are opened per bar, and the three CloseStyle calls
		// pop them.
		for (int i = 0; i < StaffDesign.OrderOfSkills.Count; i++) {
			if (skillBars.Count <= i) {
				OpenStyle(StyleSheet.Global)
				.OpenStyle(StyleSheet.GameUI);
				OpenStyle(StyleSheet.SkillBar);
				ToggleSkillBar skillBar;
				if (i < 3) {
					skillBarContainer1.Add(out skillBar)
						.Max(10)
						.HideBar()
						.Finish();
				} else {
					skillBarContainer2.Add(out skillBar)
						.Max(10)
						.HideBar()
						.Finish();
				}
				skillBars.Add(skillBar);
				CloseStyle();
				CloseStyle();
				CloseStyle();
			}
		}
	}

	public override void Style ()
	{
		base.Style();
	}

	public void SetStaffObjectRenderThread(ObjectData o)
	{
		// Passing the same object again does nothing. The row stays hidden until the model-thread
		// pass turns it back on, so values from the previous staff are never shown.
		if (currentStaff != o) {
			currentStaff = o;
			gameObject.SetActive(false);
			UpdateValuesRenderThread();
		}
	}

	// Do thread again to give model time to update if needed
	internal void UpdateValuesRenderThread()
	{
		ModelThread.Do(() => {
			UpdateValuesModelThread();
		});
	}

	// Do update on model thread
	void UpdateValuesModelThread()
	{
		// This runs on the model thread, so hiding the row is posted back to the render thread.
		if (currentStaff == null) {
			RenderThread.Do(() => {
				gameObject.SetActive(false);
			});
			return;
		}
		// Everything read from currentStaff.staff is copied here on the model thread; the render
		// closure below uses these copies.
		ObjectButton.Data data = new ObjectButton.Data(currentStaff);

		var talents = new Dictionary<string, int>();
		var talentBonuses = new Dictionary<string, int>();
		foreach(string key in currentStaff.staff.talents.Keys) {
			talents[key] = currentStaff.staff.talents[key];
			talentBonuses[key] = currentStaff.staff.GetTalentBonus(key);
		}
		var skillValues = new Dictionary<string, int>();
		var skillPriorities = new Dictionary<string, int>();
		var skillTooltips = new Dictionary<string, string>();
		float experience = currentStaff.staff.experience;
		// Skills come from the priorities keys, so a skill without a priority gets no bar. Each of
		// those keys is also looked up in skills.
		foreach(string skill in currentStaff.staff.priorities.Keys) {
			skillValues[skill] = currentStaff.staff.skills[skill];
			skillPriorities[skill] = currentStaff.staff.priorities[skill];
			skillTooltips[skill] = StaffDesign.GetSkillTooltip(skill, skillValues, talents, talentBonuses, currentStaff);
		}
		// The zone button and accessory panel are updated here on the model thread, not in the
		// render block.
		zoneButton.SetStaffObject(currentStaff);
		string itemString = currentStaff.staff.GetCurrentlyString();
		if (ModelThread.model.IsAccessoriesPresent()) {
			accessoryPanel.SetStaff(currentStaff);
		}

		RenderThread.Do(() => {
			gameObject.SetActive(true);
			objectButton.SetData(data);
			for (int i = 0; i < StaffDesign.OrderOfSkills.Count; i++) {
				string skillName = StaffDesign.SkillsInOrder[i];
				// A skill this staff lacks sets its bar's alpha to 0 instead of removing it, so
				// every row keeps the same bar slots.
				if (skillValues.ContainsKey(skillName)) {
					// Turn on alpha of the skillBars
					skillBars[i].canvasGroup.alpha = 1f;
					skillBars[i].Value(skillValues[skillName])
						.Label(SS.Get(skillName))
						.SetupToggle(currentStaff, skillPriorities[skillName], skillName)
						.Tooltip(skillTooltips[skillName]);
				} else {
					skillBars[i].canvasGroup.alpha = 0f;
				}
			}
			current.Text(itemString);
		});
	}

	void OpenObjectWindow()
	{
		if (currentStaff != null) {
			Backbone.instance.gameUI.windowManager.OpenWindow(currentStaff);
		}
	}

	void OpenStaffWindowAdvanced()
	{
		if (currentStaff != null) {
			// Opens the same window as a left click. The advanced event is only sent when
			// OpenWindow returns a window.
			var win = Backbone.instance.gameUI.windowManager.OpenWindow(currentStaff);
			if (win != null) {
				win.Do(Events.OpenOnAdvanced);
			}
		}
	}
}
