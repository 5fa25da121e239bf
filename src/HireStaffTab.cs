/*
 * Shows one hireable staff member at a time, with name, salary, description, model, talent bars
 * and skill bars, plus arrows to cycle and a hire button. SetStaffModelThread reads the data on
 * the model thread, copies it into locals, and hands it to a render-thread closure. That closure
 * updates the widgets and grows or hides the bar lists as needed. currentStaffNumber is the shared
 * index that the arrows, RefreshFromModel and Hire all start from.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections.Generic;
using System.Linq;

public class HireStaffTab : Layout {

	private ModelWrapper model;
	private TextWrapper
		nameText,
		salaryText,
		desc
		;

	private TextWrapper staffCount;

	private Layout 
		staffDetails,
		staffDetails2,
		talentsContainer,
		skillBarContainer;

	/// <summary>
	/// Bars are created lazily when a staff member needs more than exist, and they are reused for
	/// later staff, hidden when surplus.
	/// </summary>
	private List<SkillBar> talentBars;
	private List<SkillBar> skillBars;

	/// <summary>
	/// Index into the available-staff list, set on the model thread by SetStaffModelThread.
	/// </summary>
	private int currentStaffNumber;


	public override void CreateUI() {
		base.CreateUI();
		Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth().FlexibleHeight(0).OpenStyle(StyleSheet.StaffContentBackground)
		.Add<LayoutPanel>().Horizontal().DisableChildForceExpandHeight().DisableChildForceExpandWidth().ChildAlignment(TextAnchor.MiddleCenter).Padding(55,55,55,55).Height(539)
		.Add(out staffDetails2).Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth().Padding(0,22,22,0).ChildAlignment(TextAnchor.UpperCenter).Height(539).Width(256)
		.Add<Layout>().Horizontal().ChildAlignment(TextAnchor.MiddleLeft).DisableChildForceExpandHeight().DisableChildForceExpandWidth().Height(49).OpenStyle(StyleSheet.StaffTitle)
        .Add(out nameText).Alignment(TextAlignmentOptions.MidlineLeft).FlexibleHeight(0).Finish().CloseStyle()
		.OpenStyle(StyleSheet.StaffSalary)
		.Add(out salaryText).Alignment(TextAlignmentOptions.MidlineRight).FlexibleHeight(0).Finish().CloseStyle().Finish()
        .OpenStyle(StyleSheet.MiniTitle).Add<BackgroundImage>().FixedHeight(1).Finish().CloseStyle()
		.OpenStyle(StyleSheet.StaffDesc)
		.Add(out desc).Alignment(TextAlignmentOptions.TopJustified).Margin(0, 0, 21, 0).Height(116).Finish().CloseStyle()
		.Add(out model).SetEulerAngles(Vector3.zero).Width(299).Height(321).Finish().Finish()

		.Add(out staffDetails).Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth().ChildAlignment(TextAnchor.UpperCenter).Padding(22,0,22,0).Height(539).Width(256)
		.OpenStyle(StyleSheet.StaffTitle).OpenStyle(StyleSheet.StaffSubTitle)
		.Add<TextWrapper>().Text(SS.Get("talents")).Alignment(TextAlignmentOptions.Bottom).Margin(0, 0, 0, 2).Height(49).Finish().CloseStyle().CloseStyle()
		.OpenStyle(StyleSheet.MiniTitle).Add<BackgroundImage>().FixedHeight(1).Finish().CloseStyle()
		.Add(out talentsContainer).Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth().Padding(0, 0, 11, 0).FlexibleHeight(0).Finish()
		.OpenStyle(StyleSheet.StaffTitle).OpenStyle(StyleSheet.StaffSubTitle)
		.Add<TextWrapper>().Text(SS.Get("skills")).Alignment(TextAlignmentOptions.Midline).Margin(0, 0, 22, 2).FlexibleHeight(0).Finish().CloseStyle().CloseStyle()
		.OpenStyle(StyleSheet.MiniTitle).Add<BackgroundImage>().FixedHeight(1).Finish().CloseStyle()
		.Add(out skillBarContainer).Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth().Padding(0, 0, 11, 22).Height(185).Finish()
		.OpenStyle(StyleSheet.HireButton)
		.Add<FlatTextButton>().Text(SS.Get("hire")).OnClick(Hire).Height(50).Finish().CloseStyle().Finish().Finish()
		.CloseStyle().OpenStyle(StyleSheet.HireTabBottomBar)
		.Add<LayoutPanel>().Horizontal().DisableChildForceExpandWidth().DisableChildForceExpandHeight().ChildAlignment(TextAnchor.MiddleCenter).Height(62)
		.Add<FlatImageButton>().Image("arrow_button", 0.5f).Rotate(180).OnClick(PreviousStaff).Width(30).SoundId("cycle_staff").Finish()
		.Add(out staffCount).Alignment(TextAlignmentOptions.Midline).Width(110).Height(30).Finish()
		.Add<FlatImageButton>().Image("arrow_button", 0.5f).OnClick(NextStaff).Width(30).SoundId("cycle_staff").Finish().Finish()
		.CloseStyle().Finish();

		talentBars = new List<SkillBar>();
		skillBars = new List<SkillBar>();
	}

    public override void Style() {
		base.Style();
    }

	void PreviousStaff() {
		SetStaff(currentStaffNumber - 1);
	}

	void NextStaff() {
		SetStaff(currentStaffNumber + 1);
	}

	/// <summary>
	/// Calls the model-thread method directly, so this must already run on the model thread, unlike
	/// SetStaff, which queues the work there.
	/// </summary>
	public void RefreshFromModel() {
		SetStaffModelThread(currentStaffNumber);
	}

	public void SetStaff(int i) {
		ModelThread.Do(() => SetStaffModelThread(i));
	}

	void SetStaffModelThread(int i) {
		var availableStaff = ModelThread.model.staffManager.GetAvailableStaff();

		var availableCount = availableStaff.Count;

		if (availableCount > 0) {
			// The requested index is passed through Utility.Mod with the count before indexing.
			// The copy pins the value for the render closure, since currentStaffNumber can change
			// again before that closure runs.
			currentStaffNumber = Utility.Mod(i, availableCount);
			var cachedCurrentStaffNumber = currentStaffNumber;
			var cachedCurrentStaff = availableStaff[cachedCurrentStaffNumber];

			// Talent and skill values are copied into local dictionaries so the render-thread bar
			// loops read these snapshots rather than the staff's own collections.
			var talentValues = new Dictionary<string, int>();
			foreach (var talentName in cachedCurrentStaff.staff.talents.Keys) {
				talentValues[talentName] = cachedCurrentStaff.staff.talents[talentName];
			}
			var talentNamesSorted = new List<string>(talentValues.Keys);
			// Sorting looks up every name in StaffDesign.OrderOfTalents, so each talent a staff
			// member has needs an entry there or the indexer throws.
			talentNamesSorted.Sort((a, b) => {return StaffDesign.OrderOfTalents[a].CompareTo(StaffDesign.OrderOfTalents[b]);});



			var skillValues = new Dictionary<string, int>();
			foreach (var skillName in cachedCurrentStaff.staff.skills.Keys) {
				skillValues[skillName] = cachedCurrentStaff.staff.skills[skillName];
			}
			var skillNamesSorted = new List<string>(skillValues.Keys);
			skillNamesSorted.Sort((a, b) => {return StaffDesign.OrderOfSkills[a].CompareTo(StaffDesign.OrderOfSkills[b]);});

			var staffName = cachedCurrentStaff.name;

			RenderThread.Do(() => {
				staffDetails.canvasGroup.alpha = 1;
				staffDetails2.canvasGroup.alpha = 1;
				model.gameObject.SetActive(true);
				model.Model(cachedCurrentStaff);
				nameText.Text(cachedCurrentStaff.name);
				salaryText.Text("{0}{1}".Insert(Utility.GetMoneyString(cachedCurrentStaff.staff.salary), SS.Get("perDay")));
				desc.Text(SS.Get(cachedCurrentStaff.staff.staffDesc, cachedCurrentStaff.name));

				// Runs to the larger of the needed and existing bar counts. With 3 talents and 5
				// bars, bars 0 to 2 are filled and bars 3 and 4 are hidden; with 6 talents, a
				// sixth bar is added.
				for (int n = 0; n < Mathf.Max(talentNamesSorted.Count, talentBars.Count); n++) {
					if (talentNamesSorted.Count > n) {
						if (talentBars.Count <= n) {
							// New bars are built inside the Global, GameUI and TalentBar styles,
							// and the three CloseStyle calls restore the style stack afterwards.
							OpenStyle(StyleSheet.Global);
							OpenStyle(StyleSheet.GameUI);
							OpenStyle(StyleSheet.TalentBar);
							SkillBar talentBar;
							talentsContainer.Add(out talentBar).Max(10).Finish();
							talentBars.Add(talentBar);
							CloseStyle(); CloseStyle(); CloseStyle();
						}
						talentBars[n].gameObject.SetActive(true);
						string talentName = talentNamesSorted[n];
						// The tooltip reads talentValues["fitness"] for every talent, so a staff
						// member without a fitness talent makes this throw.
						talentBars[n].Value(talentValues[talentName]).Label(SS.Get(talentName)).Tooltip(SS.Get(talentName + ".tooltip", staffName, StaffDesign.CalculateFitnessSpeed(talentValues["fitness"]).ToPercent()));
					} else {
						talentBars[n].gameObject.SetActive(false);
					}
				}

				for (int n = 0; n < Mathf.Max(skillNamesSorted.Count, skillBars.Count); n++) {
					if (skillNamesSorted.Count > n) {
						if (skillBars.Count <= n) {
							OpenStyle(StyleSheet.Global);
							OpenStyle(StyleSheet.GameUI);
							OpenStyle(StyleSheet.SkillBar);
							SkillBar skillBar;
							skillBarContainer.Add(out skillBar).Max(10).Finish();
							skillBars.Add(skillBar);
							CloseStyle(); CloseStyle(); CloseStyle();
						}
						skillBars[n].gameObject.SetActive(true);
						string skillName = skillNamesSorted[n];
						skillBars[n].Value(skillValues[skillName]).Label(SS.Get(skillName)).Tooltip(StaffDesign.GetSkillTooltip(skillName, skillValues, talentValues));
					} else {
						skillBars[n].gameObject.SetActive(false);
					}
				}

				// The count is shown one-based, so index 0 of 4 available reads 1/4. The width
				// goes back to 110 after the wider 180 used for the empty message.
				staffCount.Text("{0}/{1}".Insert(cachedCurrentStaffNumber + 1, availableCount));
				staffCount.Width(110);
			});
		} else {
			RenderThread.Do(() => {
				staffCount.Text(SS.Get("noStaffAvailable"));
				staffCount.Width(180);
				// With nobody available, the details are faded out through their canvas groups and
				// the model is hidden, leaving only the message.
				staffDetails.canvasGroup.alpha = 0;
				staffDetails2.canvasGroup.alpha = 0;
				model.gameObject.SetActive(false);
			});
		}
	}

	void Hire() {
		ModelThread.Do(() => {
			var availableStaff = ModelThread.model.staffManager.GetAvailableStaff();
			// The bound check guards an index left from an earlier, longer list. After hiring, the
			// view is rebuilt at the same index from the refreshed list.
			if (currentStaffNumber < availableStaff.Count) {
				ModelThread.model.staffManager.HireStaff(availableStaff[currentStaffNumber]);
				SetStaffModelThread(currentStaffNumber);
			}
		});
	}
}
