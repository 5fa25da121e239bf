/*
 * A Unity panel that shows one staff member and lets the player pick a single skill to level up,
 * tied to a log message by its UID. CreateUI builds the fixed layout once. SetStaffRenderThread
 * copies the staff data on the model thread, then fills the layout on the render thread, reusing
 * or creating talent and skill bars. Clicking a skill bar runs LevelUpSkill, which levels the
 * skill on the model thread, animates the bar and salary, and finally calls RemoveMessageFromLog
 * to delete the message and close or reload the message UI. SetStaffRenderThread must run first,
 * because it sets the message UID, staff object and flags that the later steps read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LevelUp : Layout
{
    ModelWrapper model;
    TextWrapper nameText;
    TextWrapper salaryText;
    TextWrapper staffCount;
    Layout staffDetails;
    Layout staffDetails2;
    Layout talentsContainer;
    Layout skillBarContainer;

    /// <summary>
    /// Talent bars are pooled across fills: they are created on demand and hidden when unused,
    /// never destroyed.
    /// </summary>
    List<SkillBar> talentBars;
    /// <summary>
    /// Skill bars are pooled the same way; each one's click handler is attached once, when that bar
    /// is created.
    /// </summary>
    List<ToggleSkillBarButton> skillBars;

    bool initialised = false;
    bool forcedPause = false;
    /// <summary>
    /// Set by the first accepted click and cleared only by SetStaffRenderThread, so each fill of
    /// the panel allows one pick.
    /// </summary>
    bool levelUpChosen = false;
    /// <summary>
    /// True while the level-up animation runs. SetStaffRenderThread clears it, and the fade
    /// callbacks then take their short path of restoring alpha and removing the message.
    /// </summary>
    bool animating = false;
    /// <summary>
    /// Read when the message is removed: true closes the new-message popup, false reloads the
    /// message window.
    /// </summary>
    bool newMessage = false;

    int messageUID;
    ObjectData cachedStaffObject;

    public override void CreateUI()
    {
        base.CreateUI();

        // The root is a row of two columns. The left column holds the name and salary header, the
        // 3D model and the talents. The right column holds the prompt, the skills header and the
        // skill bar container. The trailing CloseStyle pops the StaffContentBackground style
        // opened just below.
        Horizontal().DisableChildForceExpandHeight().DisableChildForceExpandWidth().ChildAlignment(TextAnchor.MiddleCenter)
            .Padding(22f, 22f, 0f, 0f).Width(686f).Height(475f);

            OpenStyle(StyleSheet.StaffContentBackground);
            Add<Layout>(out staffDetails2).Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth()
                .Padding(0f, 22f, 0f, 0f).ChildAlignment(TextAnchor.UpperCenter).Height(475f).Width(256f).Add<Layout>()
                .Horizontal().ChildAlignment(TextAnchor.MiddleLeft).DisableChildForceExpandHeight().DisableChildForceExpandWidth()
                .Height(49f)
                .OpenStyle(StyleSheet.StaffTitle)
                    .Add<TextWrapper>(out nameText).Alignment(TextAlignmentOptions.MidlineLeft).FlexibleHeight(0f).Finish().CloseStyle()
                .OpenStyle(StyleSheet.StaffSalary)
                    .Add<TextWrapper>(out salaryText).Alignment(TextAlignmentOptions.MidlineRight).FlexibleHeight(0f).Finish().CloseStyle().Finish()
                .OpenStyle(StyleSheet.MiniTitle).Add<BackgroundImage>().FixedHeight(1f).Finish().CloseStyle()
                .Add<ModelWrapper>(out model).SetEulerAngles(Vector3.zero).Width(299f).Height(225f).Finish()
                .OpenStyle(StyleSheet.StaffTitle)
                    .OpenStyle(StyleSheet.StaffSubTitle)
                        .Add<TextWrapper>().Text(SS.Get("talents")).Alignment(TextAlignmentOptions.Bottom).Margin(0f, 0f, 0f, 2f).Height(49f).Finish().CloseStyle().CloseStyle()
                .OpenStyle(StyleSheet.MiniTitle).Add<BackgroundImage>().FixedHeight(1f).Finish().CloseStyle()
                .Add<Layout>(out talentsContainer).Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth()
                    .Padding(0f, 0f, 11f, 0f).FlexibleHeight(0f).Finish()
                .Finish()
                .Add<Layout>(out staffDetails).Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth()
                .ChildAlignment(TextAnchor.UpperCenter).Padding(22f, 0f, 0f, 0f).Height(475f).Width(256f)
                .OpenStyle(StyleSheet.LevelUpText)
                    .Add<TextWrapper>().Text(SS.Get("chooseASkillToLevel")).Alignment(TextAlignmentOptions.Midline).Margin(0f, 0f, 11f, 3f).FlexibleHeight(0f).Finish().CloseStyle()
                .OpenStyle(StyleSheet.StaffTitle)
                    .OpenStyle(StyleSheet.StaffSubTitle)
                        .Add<TextWrapper>().Text(SS.Get("skills")).Alignment(TextAlignmentOptions.Midline).Margin(0f, 0f, 22f, 2f).FlexibleHeight(0f).Finish().CloseStyle().CloseStyle()
                .OpenStyle(StyleSheet.MiniTitle).Add<BackgroundImage>().FixedHeight(1f).Finish().CloseStyle()
                .Add<Layout>(out skillBarContainer).Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth()
                    .Padding(0f, 0f, 11f, 22f).Spacing(2).Height(185f).Finish()
            .Finish().CloseStyle();

        // Both lists start empty; SetStaffRenderThread adds bars the first time more are needed.
        this.talentBars = new List<SkillBar>();
        this.skillBars = new List<ToggleSkillBarButton>();
    }

    public override void Style()
    {
        // The panel's own styling runs inside StaffContentBackground, the style CreateUI uses for
        // its contents.
        OpenStyle(StyleSheet.StaffContentBackground);
        base.Style();
        CloseStyle();
    }

    public void SetStaffRenderThread(ObjectData staffObject, int messageUID, bool newMessage)
    {
        // State and flags are set before the asynchronous work, so a click arriving during the
        // refill is judged against the new message.
        this.messageUID = messageUID;
        this.cachedStaffObject = staffObject;
        this.newMessage = newMessage;
        this.levelUpChosen = false;
        this.animating = false;

        ModelThread.Do(() =>
        {
            // Talents, bonuses and notes are copied into local dictionaries on the model thread,
            // so the render-thread closure reads snapshots rather than the live staff object.
            Dictionary<string, int> talentValues = new Dictionary<string, int>();
            Dictionary<string, int> talentBonuses = new Dictionary<string, int>();
            Dictionary<string, string> bonusNotes = new Dictionary<string, string>();
            foreach (string key in this.cachedStaffObject.staff.talents.Keys)
            {
                talentValues[key] = this.cachedStaffObject.staff.talents[key];
                talentBonuses[key] = this.cachedStaffObject.staff.GetTalentBonus(key);
                bonusNotes[key] = this.cachedStaffObject.staff.GetTalentBonusNotes(key);
            }

            List<string> talentNamesSorted = new List<string>(talentValues.Keys);
            // Every talent key must exist in StaffDesign.OrderOfTalents, or the dictionary lookup
            // throws during the sort.
            talentNamesSorted.Sort((string a, string b) =>
            {
                return StaffDesign.OrderOfTalents[a].CompareTo(StaffDesign.OrderOfTalents[b]);
            });


            Dictionary<string, int>  skillValues = new Dictionary<string, int>();
            Dictionary<string, string> skillTooltips = new Dictionary<string, string>();
            foreach (string key in this.cachedStaffObject.staff.skills.Keys)
            {
                skillValues[key] = this.cachedStaffObject.staff.skills[key];
                
                skillTooltips[key] = StaffDesign.GetLevelUpTooltip(key, skillValues[key], talentValues, talentBonuses, this.cachedStaffObject);
            }
            

            // The skill list comes from StaffDesign.OrderOfSkills, not from the staff's own
            // skills. Skills the staff lacks are therefore listed too, and shown as skills that
            // can be learned.
            List<string> skillNamesSorted = new List<string>(StaffDesign.OrderOfSkills.Keys);
            skillNamesSorted.Sort((string a, string b) =>
            {
                return StaffDesign.OrderOfSkills[a].CompareTo(StaffDesign.OrderOfSkills[b]);
            });

            // Skills in the game's disabledSkills list are dropped before any bar is assigned, so
            // they get no bar at all.
            if(ModelThread.model.gameParameters.disabledSkills != null)
            {
                foreach (var s in ModelThread.model.gameParameters.disabledSkills)
                {
                    skillNamesSorted.Remove(s);
                }
            }

            foreach (string skillName in skillNamesSorted)
            {
                // Skills the staff doesn't own get a tooltip computed as if at level 0.
                if (!skillValues.ContainsKey(skillName))
                {
                    skillTooltips[skillName] = StaffDesign.GetLevelUpTooltip(skillName, 0, talentValues, talentBonuses, this.cachedStaffObject);
                }
            }

            Dictionary<string, int> skillPriorities = new Dictionary<string, int>();
            foreach (string key in this.cachedStaffObject.staff.priorities.Keys)
            {
                skillPriorities[key] = this.cachedStaffObject.staff.priorities[key];
            }

            // The name is read on the model thread so the render closure doesn't touch the staff
            // object for it.
            string name = this.cachedStaffObject.name;

            RenderThread.Do(() =>
            {
                this.gameObject.SetActive(true);
                model.Model(cachedStaffObject);
                nameText.Text(name);
                salaryText.Text("{0}{1}".Insert(Utility.GetMoneyString(cachedStaffObject.staff.salary), SS.Get("perDay")));

                // The loop runs over the larger of the needed count and the pool size. For
                // example, with 4 talents and 6 pooled bars, bars 0 to 3 are filled and bars 4 and
                // 5 are hidden. With 6 talents and 4 bars, bars 4 and 5 are created first.
                int count = Mathf.Max(talentNamesSorted.Count, this.talentBars.Count);
                for (int i = 0; i < count; i++)
                {
                    if (talentNamesSorted.Count > i)
                    {
                        if (this.talentBars.Count <= i)
                        {
                            // Global, GameUI and TalentBar are pushed so a new bar is styled like
                            // the rest of the game UI, then popped in reverse order.
                            OpenStyle(StyleSheet.Global);
                            OpenStyle(StyleSheet.GameUI);
                            OpenStyle(StyleSheet.TalentBar);
                            talentsContainer.Add(out SkillBar sb).Max(10).Finish();
                            this.talentBars.Add(sb);
                            CloseStyle();
                            CloseStyle();
                            CloseStyle();
                        }

                        this.talentBars[i].gameObject.SetActive(true);

                        string talentName = talentNamesSorted[i];

                        // The bar gets the total including the bonus, plus the bonus on its own.
                        // Every talent's tooltip is formatted with the staff name and the fitness
                        // speed percent, so a "fitness" talent must be present, or the lookup
                        // throws.
                        this.talentBars[i].Value(talentValues[talentName] + talentBonuses[talentName], talentBonuses[talentName])
                            .Label(SS.Get(talentName))
                            .Tooltip(SS.Get(talentName + ".tooltip", name, StaffDesign.CalculateFitnessSpeed(talentValues["fitness"] + talentBonuses["fitness"]).ToPercent()) + bonusNotes[talentName]);
                    }
                    else
                    {
                        this.talentBars[i].gameObject.SetActive(false);
                    }
                }


                int count2 = Mathf.Max(skillNamesSorted.Count, this.skillBars.Count);
                for (int i = 0; i < count2; i++)
                {
                    if (skillNamesSorted.Count > i)
                    {
                        string skillName = skillNamesSorted[i];

                        if (this.skillBars.Count <= i)
                        {
                            OpenStyle(StyleSheet.Global);
                            OpenStyle(StyleSheet.GameUI);
                            OpenStyle(StyleSheet.SkillBar);
                            skillBarContainer.Add(out ToggleSkillBarButton sb).Max(10).Finish();

                            // The index is copied into a local, and the handler keeps that index
                            // and the skill name from this first fill. Later fills relabel the bar
                            // but don't rebind the handler.
                            int cachedN = i;
                            sb.OnClick(() =>
                            {
                                LevelUpSkill(skillName, cachedN);
                            });

                            this.skillBars.Add(sb);
                            CloseStyle();
                            CloseStyle();
                            CloseStyle();
                        }
                        
                        this.skillBars[i].gameObject.SetActive(true);

                        

                        if (skillValues.ContainsKey(skillName))
                        {
                            // A skill at 10 shows no tooltip, matching the cap of 10 that
                            // LevelUpSkill enforces. SetupToggle reads skillPriorities[skillName],
                            // so every owned skill needs a priority entry.
                            this.skillBars[i].Tooltip(skillValues[skillName] == 10? null : skillTooltips[skillName])
                                .ShowBar(true)
                                .Value(skillValues[skillName])
                                .Label(SS.Get(skillName))
                                .SetupToggle(cachedStaffObject, skillPriorities[skillName], skillName);
                        }
                        else
                        {
                            // For a skill not yet owned, the bar is hidden and only the "learn new
                            // skill" label is shown.
                            this.skillBars[i].Tooltip(skillTooltips[skillName])
                                .ShowBar(false)
                                .Label(SS.Get("learnNewSkill", SS.Get(skillName)));
                        }

                    }
                    else
                    {
                        this.skillBars[i].gameObject.SetActive(false);
                    }
                }

                    

            });

        });
    }

    /// <summary>
    /// Runs when a skill bar is clicked. It proceeds only if no pick was made in this fill and the
    /// message's level-up isn't consumed. A null message, meaning it is no longer found in the log,
    /// doesn't block the pick.
    /// </summary>
    internal void LevelUpSkill(string skillName, int n)
    {
        var messageData = ModelThread.model.playerData.logManager.GetMessage(this.messageUID);

        int cachedMessageUID = this.messageUID;
        if (!this.levelUpChosen &&
            (messageData == null ||
            !messageData.consumedLevelUp))
        {

            // Only unowned skills or skills below 10 can be picked; a click on a capped skill does
            // nothing and leaves the pick open.
            if (!cachedStaffObject.staff.skills.ContainsKey(skillName) || cachedStaffObject.staff.skills[skillName] < 10)
            {
                this.levelUpChosen = true;
                this.animating = true;
                if( messageData != null)
                {
                    // Marking the message consumed stops a pick from being offered again for it,
                    // even if the panel is refilled for the same message.
                    messageData.consumedLevelUp = true;
                }

                // The staff object is captured at the click, so a later SetStaffRenderThread call
                // that replaces cachedStaffObject doesn't change which staff levels up.
                var tempCache = cachedStaffObject;
                // The skill is leveled on the model thread. The new value, salary and priority are
                // read there before the hop back to rendering.
                ModelThread.Do(() =>
                {
                    tempCache.staff.LevelUpSkill(skillName);
                    int newSkillValue = tempCache.staff.skills[skillName];
                    int salary = tempCache.staff.salary;
                    int priority = tempCache.staff.priorities[skillName];
                    RenderThread.Do(() =>
                    {
                        SingletonPrefab<Backbone>.instance.PlaySound("staff_level_up");
                        UITransitions.FadeOut(salaryText.gameObject, 0.5f);
                        SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltipAlways();

                        // The bar and the salary fade out over 0.5s; the new values are applied
                        // only once they are invisible.
                        UITransitions.FadeOut(skillBars[n].gameObject, 0.5f, () =>
                        {
                            // If animating is still true, the panel wasn't refilled during the
                            // fade, so bar n still belongs to this pick and can show the new
                            // value.
                            if (this.animating)
                            {
                                this.skillBars[n].ShowBar(true)
                                    .Value(newSkillValue)
                                    .Label(SS.Get(skillName))
                                    .SetupToggle(tempCache, priority, skillName);
                                salaryText.Text("{0}{1}".Insert(Utility.GetMoneyString(salary), SS.Get("perDay")));
                                salaryText.Color(Utility.ColorFromHex(2125815551));
                                UITransitions.FadeIn(salaryText.gameObject, 0.5f);
                                // The bar fades back in; only after that does message removal
                                // start.
                                UITransitions.FadeIn(skillBars[n].gameObject, 0.5f, () =>
                                {
                                    if (this.animating)
                                    {
                                        // The extra 0.5s delay, run as a coroutine on Backbone,
                                        // leaves the new value visible before the message is
                                        // removed.
                                        SingletonPrefab<Backbone>.instance.StartCoroutine(Utility.DoWithDelay(0.5f, () =>
                                        {
                                            RemoveMessageFromLog(cachedMessageUID);
                                        }));
                                       
                                    }
                                    else
                                    {
                                        RemoveMessageFromLog(cachedMessageUID);
                                    }
                                });
                            }
                            else
                            {
                                // After an interrupted fade, alpha is reset to 1 so the pooled bar
                                // and the salary aren't left invisible for the next fill.
                                skillBars[n].canvasGroup.alpha = 1f;
                                salaryText.canvasGroup.alpha = 1f;
                                RemoveMessageFromLog(cachedMessageUID);
                            }
                        });
                    });

                });

            }
        }
    }

    /// <summary>
    /// Deletes the message on the model thread, then updates the UI on the render thread. It reads
    /// the current newMessage field, not the value it had at click time.
    /// </summary>
    private void RemoveMessageFromLog(int cachedMessageUID)
    {
        ModelThread.Do(() =>
        {
            ModelThread.model.playerData.logManager.DeleteMessage(cachedMessageUID);
            RenderThread.Do(() =>
            {
                if (newMessage)
                {
                    SingletonPrefab<Backbone>.instance.gameUI.newMessage.Close();
                }
                else
                {
                    SingletonPrefab<Backbone>.instance.gameUI.messageWindow.Reload();
                }
                // The tooltip is hidden again after the window changes, as it was when the
                // animation started.
                SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltipAlways();
            });
        });
    }
}
