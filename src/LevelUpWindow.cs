/*
 * A level-up window lists a staff member's talents and skills, and the player picks one skill to
 * raise. SetStaffModelThread slides and fades the window in. It copies the staff data on the model
 * thread, then builds or reuses the bar rows on the render thread. Clicking a skill bar calls
 * LevelUpSkill, which raises the skill on the model thread and animates the changed bar and
 * salary. It then clears the forced pause and fades the window out. A final "nothing" row clears
 * the pause and closes without levelling. levelUpChosen allows one accepted pick per opening.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LevelUpWindow : Layout
{
    private TitleBar titleBar;
    private ModelWrapper model;
    private TextWrapper nameText;
    private TextWrapper salaryText;
    private TextWrapper staffCount;
    private Layout staffDetails;
    private Layout staffDetails2;

    private Layout talentsContainer;

    private Layout skillBarContainer;

    /// <summary>
    /// Both bar lists persist across openings. Rows are reused by index, and surplus rows are
    /// hidden rather than destroyed.
    /// </summary>
    private List<SkillBar> talentBars;
    private List<ToggleSkillBarButton> skillBars;

    private bool initialised = false;

    /// <summary>
    /// Reset on each SetStaffModelThread call, and set by the first accepted pick so later clicks
    /// are ignored.
    /// </summary>
    private bool levelUpChosen;

    /// <summary>
    /// Read by the model-thread, render-thread and click closures, so it must be set before any of
    /// them run.
    /// </summary>
    private ObjectData cachedStaffObject;

    public override void CreateUI()
    {
        base.CreateUI();
        this.Anchor(UIAnchor.TopCentre, false);
        this.Pivot(UIAnchor.TopCentre);
        this.ScaleBy(UIKit.ScaleType.ScreenHeight);
        this.Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth()
            .Width(752).OpenStyle(StyleSheet.WindowTopLine)
            .Add<BackgroundImage>().FixedHeight(2).Anchor(UIAnchor.BottomCentre).Finish().CloseStyle()
        .OpenStyle(StyleSheet.TitleBar)
            .Add<TitleBar>(out titleBar)
            .OnDismiss(DismissClicked)
            .Height(73, false)
        .Finish().CloseStyle()
        .OpenStyle(StyleSheet.StaffContentBackground)
            .Add<LayoutPanel>().Horizontal().DisableChildForceExpandHeight().DisableChildForceExpandWidth().ChildAlignment(TextAnchor.MiddleCenter)
                .Padding(55, 55, 55, 55)
                .Height(509, false)
                .Add<Layout>(out staffDetails2).Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth()
                    .Padding(0, 22, 22, 0).ChildAlignment(TextAnchor.UpperCenter)
                    .Height(509, false)
                    .Width(256)
                    .Add<Layout>().Horizontal().ChildAlignment(TextAnchor.MiddleLeft).DisableChildForceExpandHeight().DisableChildForceExpandWidth()
                        .Height(49, false)
                        .OpenStyle(StyleSheet.StaffTitle)
                        .Add<TextWrapper>(out nameText).Alignment(TMPro.TextAlignmentOptions.MidlineLeft).FlexibleHeight()
                        .Finish().CloseStyle()
                        .OpenStyle(StyleSheet.StaffSalary)
                        .Add<TextWrapper>(out salaryText).Alignment(TMPro.TextAlignmentOptions.MidlineRight).FlexibleHeight()
                        .Finish().CloseStyle()
                    .Finish()
                    .OpenStyle(StyleSheet.MiniTitle).Add<BackgroundImage>().FixedHeight(1).Finish().CloseStyle()
                    .Add<ModelWrapper>(out model).SetEulerAngles(Vector3.zero).Width(299).Height(225, false).Finish()
                    .OpenStyle(StyleSheet.StaffTitle).OpenStyle(StyleSheet.StaffSubTitle).Add<TextWrapper>().Text(SS.Get("talents")).Alignment(TMPro.TextAlignmentOptions.Bottom)
                        .Margin(0, 0, 0, 2)
                        .Height(49, false)
                    .Finish().CloseStyle().CloseStyle()
                    .OpenStyle(StyleSheet.MiniTitle).Add<BackgroundImage>().FixedHeight(1).Finish().CloseStyle()
                    .Add<Layout>(out talentsContainer).Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth()
                        .Padding(0, 0, 11, 0)
                        .FlexibleHeight()
                    .Finish()
                .Finish()
                .Add<Layout>(out staffDetails).Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth()
                    .ChildAlignment(TextAnchor.UpperCenter).Padding(22, 0, 22, 0)
                    .Height(509, false)
                    .Width(256)
                    .OpenStyle(StyleSheet.LevelUpText)
                    .Add<TextWrapper>().Text(SS.Get("chooseASkillToLevel")).Alignment(TMPro.TextAlignmentOptions.Midline)
                        .Margin(0, 0, 11, 3).FlexibleHeight()
                    .Finish().CloseStyle()
                    .OpenStyle(StyleSheet.StaffTitle).OpenStyle(StyleSheet.StaffSubTitle).Add<TextWrapper>().Text(SS.Get("skills")).Alignment(TMPro.TextAlignmentOptions.Midline)
                        .Margin(0, 0, 22, 2)
                        .FlexibleHeight()
                    .Finish().CloseStyle().CloseStyle()
                    .OpenStyle(StyleSheet.MiniTitle).Add<BackgroundImage>().FixedHeight(1).Finish().CloseStyle()
                    .Add<Layout>(out skillBarContainer).Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth()
                        .Padding(0, 0, 11, 22)
                        .Spacing(2)
                        .Height(185, false)
                    .Finish()
                .Finish()
            .Finish().CloseStyle()
            .Finish();
        // The lists start empty; SetStaffModelThread appends bars lazily as it needs more rows.
        talentBars = new List<SkillBar>();
        skillBars = new List<ToggleSkillBarButton>();
    }

    public override void Style()
    {
        base.Style();
    }

    public void SetStaffModelThread(ObjectData staffObject)
    {
        this.cachedStaffObject = staffObject;
        // The position is reset to zero first, so Go.from tweens from a point 300 scaled units
        // lower back up to the anchor.
        this.rectTransform.anchoredPosition = Vector2.zero;
        Go.from(this.rectTransform, 0.4f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(0, -UIKit.ScaleYDimension(300)), true).setEaseType(GoEaseType.QuadOut));
        UITransitions.FadeIn(this.gameObject, 0.4f);

        SingletonPrefab<Backbone>.instance.gameUI.buildWindow.DeselectAllTools();
        this.levelUpChosen = false;
        ModelThread.Do(() =>
        {
            // Values are copied into local dictionaries on the model thread, and only these copies
            // are handed to the render closure.
            Dictionary<string, int> talentValues = new Dictionary<string, int>();
            foreach (string key in cachedStaffObject.staff.talents.Keys)
            {
                talentValues[key] = cachedStaffObject.staff.talents[key];
            }
            List<string> talentNamesSorted = new List<string>(talentValues.Keys);
            talentNamesSorted.Sort((a, b) => StaffDesign.OrderOfTalents[a].CompareTo(StaffDesign.OrderOfTalents[b]));

            Dictionary<string, int> skillValues = new Dictionary<string, int>();
            foreach (string key in cachedStaffObject.staff.skills.Keys)
            {
                skillValues[key] = cachedStaffObject.staff.skills[key];
            }
            // The skill list comes from OrderOfSkills rather than the staff's own skills. Skills
            // the staff lacks therefore still get a "learn new skill" row.
            List<string> skillNamesSorted = new List<string>(StaffDesign.OrderOfSkills.Keys);
            skillNamesSorted.Sort((a, b) => StaffDesign.OrderOfSkills[a].CompareTo(StaffDesign.OrderOfSkills[b]));
            if(ModelThread.model.gameParameters.disabledSkills != null)
            {
                foreach (string key in ModelThread.model.gameParameters.disabledSkills)
                {
                    // Remove disabled skills from the list
                    skillNamesSorted.Remove(key);
                }
            }
            // Appended after sorting and filtering, so the skip option is always the last row.
            // LevelUpSkill treats this name as "close without levelling".
            skillNamesSorted.Add("nothing");

            Dictionary<string, int> skillPriorities = new Dictionary<string, int>();
            foreach (string key in cachedStaffObject.staff.priorities.Keys)
            {
                skillPriorities[key] = cachedStaffObject.staff.priorities[key];
            }

            // Copied here so the render closure and the tooltip formatting use the value read on
            // the model thread.
            string name = cachedStaffObject.name;
            RenderThread.Do(() =>
            {
                titleBar.Text(SS.Get("levelUpStaffTitle", name));
                model.Model(cachedStaffObject);
                nameText.Text(name);
                salaryText.Text(Utility.GetMoneyString(cachedStaffObject.staff.salary, 1.0f) + SS.Get("perDay"));

                // The loop runs to the larger of the two counts, so it can create missing bars and
                // hide extra ones. Example: with 3 talents and 5 existing bars, indices 3 and 4
                // are deactivated.
                for (int i = 0; i < Mathf.Max(talentNamesSorted.Count, talentBars.Count); i++)
                {
                    if (talentNamesSorted.Count > i)
                    {
                        if (talentBars.Count <= i)
                        {
                            // New bars are added at runtime, outside CreateUI's style stack. The
                            // three styles are opened so the bar gets the same styling, then
                            // closed in reverse order.
                            OpenStyle(StyleSheet.Global);
                            OpenStyle(StyleSheet.GameUI);
                            OpenStyle(StyleSheet.TalentBar);
                            SkillBar bar;
                            this.talentsContainer.Add<SkillBar>(out bar).Max(10).Finish();
                            talentBars.Add(bar);
                            CloseStyle();
                            CloseStyle();
                            CloseStyle();
                        }
                        talentBars[i].gameObject.SetActive(true);
                        string talentName = talentNamesSorted[i];
                        // Every talent tooltip is formatted with the fitness speed, so this line
                        // needs a "fitness" entry in the talents.
                        talentBars[i].Value(talentValues[talentName]).Label(SS.Get(talentName)).Tooltip(SS.Get(talentName + ".tooltip", name, StaffDesign.CalculateFitnessSpeed(talentValues["fitness"]).ToPercent()));
                    }
                    else
                    {
                        talentBars[i].gameObject.SetActive(false);
                    }
                }

                for (int i = 0; i < Mathf.Max(skillNamesSorted.Count, skillBars.Count); i++)
                {
                    if (skillNamesSorted.Count > i)
                    {
                        string skillName = skillNamesSorted[i];
                        if (skillBars.Count <= i)
                        {
                            OpenStyle(StyleSheet.Global);
                            OpenStyle(StyleSheet.GameUI);
                            OpenStyle(StyleSheet.SkillBar);
                            ToggleSkillBarButton bar;
                            this.skillBarContainer.Add<ToggleSkillBarButton>(out bar).Max(10).Finish();
                            // A C# for-loop variable is shared by all closures, so i is copied.
                            // Without the copy, every handler would see the final value of i. The
                            // handler also keeps the skill name given when the bar was first
                            // created.
                            int cachedIndex = i;
                            bar.OnClick(()=>
                            {
                                LevelUpSkill(skillName, cachedIndex);
                            });
                            
                            skillBars.Add(bar);
                            CloseStyle();
                            CloseStyle();
                            CloseStyle();
                        }
                        skillBars[i].gameObject.SetActive(true);
                        if (skillValues.ContainsKey(skillName))
                        {
                            // 10 is the top level checked here and in LevelUpSkill, so a maxed
                            // skill gets no level-up tooltip.
                            if(skillValues[skillName] == 10)
                            {
                                // This indexes skillPriorities by the skill name, so every skill
                                // the staff has needs a priority entry.
                                skillBars[i].Tooltip(null).ShowBar(true).Value(skillValues[skillName]).Label(SS.Get(skillName)).SetupToggle(cachedStaffObject, skillPriorities[skillName], skillName);
                            }
                            else
                            {
                                skillBars[i].Tooltip(StaffDesign.GetLevelUpTooltip(skillName, skillValues[skillName], talentValues)).ShowBar(true).Value(skillValues[skillName]).Label(SS.Get(skillName)).SetupToggle(cachedStaffObject, skillPriorities[skillName], skillName);
                            }
                        }
                        else
                        {
                            // An unlearned skill shows no bar, and its tooltip is computed from
                            // level 0. SetupToggle is not called on this path. The "nothing" row
                            // also lands here unless the staff's skills contain that key.
                            skillBars[i].Tooltip(StaffDesign.GetLevelUpTooltip(skillName, 0, talentValues)).ShowBar(false).Label(SS.Get("learnNewSkill", SS.Get(skillName)));
                        }
                    }
                    else
                    {
                        skillBars[i].gameObject.SetActive(false);
                    }
                }

            });
        });
    }

    /// <summary>
    /// The n argument is the bar index captured at creation, and it chooses which row is animated
    /// after the level-up.
    /// </summary>
    internal void LevelUpSkill(string skillName, int n)
    {
        // The skip path ignores levelUpChosen: it clears the forced pause on the model thread and
        // fades the window out straight away.
        if(skillName == "nothing")
        {
            ModelThread.Do(() =>
            {
                ModelThread.model.dateAndTimeData.ClearForcedPause();
            });
            Close();
            return;
        }
        if (!this.levelUpChosen)
        {
            // A maxed skill is refused without setting levelUpChosen, so the player can still
            // choose another row.
            if (!cachedStaffObject.staff.skills.ContainsKey(skillName) || cachedStaffObject.staff.skills[skillName] < 10)
            {
                this.levelUpChosen = true;
                ModelThread.Do(()=>
                {
                    // The new level, salary and priority are read after LevelUpSkill on the model
                    // thread. They are then passed by value to the render closure that updates the
                    // row.
                    ObjectData tempCache = this.cachedStaffObject;
                    tempCache.staff.LevelUpSkill(skillName);
                    int newSkillValue = tempCache.staff.skills[skillName];
                    int salary = tempCache.staff.salary;
                    int priority = tempCache.staff.priorities[skillName];
                    RenderThread.Do(() =>
                    {
                        SingletonPrefab<Backbone>.instance.PlaySound("staff_level_up");
                        UITransitions.FadeOut(this.salaryText.gameObject, 0.5f);
                        // The sequence is: fade out the salary and the row (0.5 s), rewrite both,
                        // and fade them back in (0.5 s). After a further 0.5 s delay the pause is
                        // cleared and the window closed, about 1.5 s in total.
                        UITransitions.FadeOut(this.skillBars[n].gameObject, 0.5f, () =>
                        {

                            // SetupToggle is given the new priority, so the toggle matches the
                            // levelled skill.
                            this.skillBars[n].ShowBar(true).Value(newSkillValue).Label(SS.Get(skillName)).SetupToggle(tempCache, priority, skillName);
                            this.salaryText.Text(Utility.GetMoneyString(salary, 1.0f) + SS.Get("perDay"));
                            this.salaryText.Color(Utility.ColorFromHex(0x7eb55eff));
                            UITransitions.FadeIn(this.salaryText.gameObject, 0.5f);
                            UITransitions.FadeIn(this.skillBars[n].gameObject, 0.5f, ()=>
                            {
                                // The delay runs as a coroutine on the Backbone instance instead
                                // of this window, which is already set to fade out.
                                SingletonPrefab<Backbone>.instance.StartCoroutine(Utility.DoWithDelay(0.5f, () =>
                                {
                                    ModelThread.Do(()=>
                                    {
                                        ModelThread.model.dateAndTimeData.ClearForcedPause();
                                    });
                                    this.Close();
                                }));
                            }, 0, true);
                        }, 0, true);
                    });
                });
            }
        }
    }

    /// <summary>
    /// Unlike the skip and level-up paths, dismissing only fades the window out and does not clear
    /// the forced pause.
    /// </summary>
    internal void DismissClicked()
    {
        Close();
    }

    internal void Close()
    {
        // The window is only faded out here; the bars stay in their lists for the next
        // SetStaffModelThread call.
        UITransitions.FadeOut(gameObject);
    }
}
