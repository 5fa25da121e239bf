/*
 * Drives the research window for one point type. It has a title bar, twelve rank tabs above a
 * scrollable three-column grid of research buttons, and a panel that announces a research that has
 * just finished. Open decides whether to rebuild: when a rebuild is due, it asks the model thread
 * whether the current research finished, then shows either the announcement panel or the grid on
 * the render thread and calls Populate. Populate and the tab toggles both lead to PopulateRank,
 * which fills the grid from pooled buttons and spacers. Clicking a button changes research on the
 * model thread, sometimes after a confirmation dialog.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static UIKit;
using UnityEngine.Events;
public class ResearchWindow : Layout
{
    // layout
    private  TitleBar titleBar;
    /// <summary>
    /// Holds the rank tabs and the scroll view, and is shown instead of newlyResearchedTab when no
    /// finished research is being announced.
    /// </summary>
    private  Spacer gridParent;
    private  Layout rankTabParent; // contains the 12 tabs for each rank
    private  GridLayoutWrapper grid;
    private  ScrollViewWrapper scrollView;
    private  ObjectPoolContainer researchButtonPool;
    private  ObjectPoolContainer alreadyUnlockedPool;
    private  ObjectPoolContainer rankTabPool;
    private  ToggleGroup rankToggleGroup;
    /// <summary>
    /// Panel for a research that has just finished; Open shows either it or gridParent, and
    /// ProceedToPickResearchPage fades from it to the grid.
    /// </summary>
    private  BackgroundImage newlyResearchedTab;
    private  TextWrapper newlyResearchedTitle;
    private  ObjectInfoButton newlyResearched;
    private  FlatTextButton pickNextResearch;
    private  TextWrapper unlockedEverything;
    /// <summary>
    /// Filled in CreateUI with twelve tabs whose ids are "0" to "11"; every other method parses the
    /// id back into the rank index.
    /// </summary>
    private List<FlatTextToggleButton> rankTabs = new List<FlatTextToggleButton>();

    // this window can be opened at any time to browse the possible options; it is `forcedPause` when a research has just completed and
    // the player is required to select something to proceed
    private  PointType pointType;
    /// <summary>
    /// False means the next Open must query the model and rebuild both panels. CloseFinal,
    /// RefreshOnNextOpen and a newly forced Open set it false, and it becomes true only once that
    /// rebuild finishes on the render thread.
    /// </summary>
    private  bool initialised;
    /// <summary>
    /// Keeps the flag from the previous Open call until the end of the current one, so Open can
    /// compare the new request with the old state.
    /// </summary>
    private  bool forcedPause;
    /// <summary>
    /// Mirrors the title-bar checkbox. When true, tabs stay enabled for fully unlocked ranks and
    /// PopulateRank also lists unlocked items as spacers.
    /// </summary>
    private  bool showUnlockedAndUnavailable;
    private  int lastPickedTab = -1; // -1 indicates the user has never picked a tab before, so default to the first one that has unlockables

    /// <summary>
    /// Builds the whole hierarchy once; PointType(...) writes to titleBar, so it has to be called
    /// after this.
    /// </summary>
    public override void CreateUI()
    {
        base.CreateUI();
        rankToggleGroup = gameObject.AddComponent<ToggleGroup>();
        // With switch-off disabled, the toggle group keeps one rank tab selected.
        rankToggleGroup.allowSwitchOff = false;
        Add(out researchButtonPool).SetCreateMethod(CreateObjectInfoButton).Finish();
        Add(out alreadyUnlockedPool).SetCreateMethod(CreateAlreadyUnlocked).Finish();
        Add(out rankTabPool).SetCreateMethod(CreateFlatTextButton).Finish();


        Anchor(TOP).Pivot(TOP);
        ScaleBy(ScaleType.ScreenHeight);
        Vertical().Width(929);
        // The background holds two siblings: gridParent (rank tabs and scroll view) and
        // newlyResearchedTab (heading, one research button, the everything-unlocked note and the
        // next button). Open makes only one of them active.
        OpenStyle(StyleSheet.WindowTopLine)
                .Add<BackgroundImage>()
                    .FixedHeight(2)
                    .Anchor(TOP_LEFT)
                .Finish()
            .CloseStyle()
            .OpenStyle(StyleSheet.TitleBar)
                .Add(out titleBar)
                    .OnDismiss(DismissClicked)
                    .Height(73)
                    .OpenStyle(StyleSheet.TitleBarCheckBox)
                        .Add<TextCheck>()
                            .Text(SS.Get("showUnlockedAndUnavailable"))
                            .OnValueChanged(ShowUnlockedAndUnavailable)
                            .Anchor(CENTER_RIGHT).Pivot(RIGHT)
                            .Width(175)
                            .X(400)
                        .Finish()
                    .CloseStyle()
                .Finish()
            .CloseStyle()
            .OpenStyle(StyleSheet.ResearchWindowBackground)
                .Add<BackgroundImage>()
                    .Height(540)

                    .Add(out gridParent)
                        .Anchor(BOTTOM)
                        .Add(out rankTabParent)
                            .Horizontal()
                            .Spacing(1)
                            .ChildAlignment(TextAnchor.UpperLeft)
                            .Anchor(BOTTOM)
                            .Offset(2, 2, 2, 500 + 6)
                        .Finish()

                        .OpenStyle(StyleSheet.ResearchWindowBackground)
                            .Add(out scrollView)
                                .AddScrollBar(12)
                                .Padding(2, 2, 0, 0)
                                .Pivot(CENTER)
                                .Anchor(TOP)
                                .Height(504)
                                .Y(-36)
                            .Finish()
                        .CloseStyle()
                    .Finish()
                        .Add(out newlyResearchedTab)
                            .Anchor(BOTTOM)
                            .OpenStyle(StyleSheet.AllCaps)
                                .Add(out newlyResearchedTitle)
                                    .Alignment(TMPro.TextAlignmentOptions.Midline)
                                    .Anchor(TOP)
                                    .Pivot(CENTER)
                                    .Y(-70)
                                    .Width(617)
                                    .Height(50)
                                .Finish()
                            .CloseStyle()
                            .OpenStyle(StyleSheet.ResearchObjectButton)
                                .Add(out newlyResearched)
                                    .Anchor(TOP)
                                    .Pivot(CENTER)
                                    .Y(-216)
                                    .Width(307)
                                    .Height(166)
                                    .SoundId(pointType.ToString().ToLowerInvariant()+"_research_buttons")
                                .Finish()
                            .CloseStyle()
                            .OpenStyle(StyleSheet.BestFit)
                                .Add(out unlockedEverything)
                                    .Text(SS.Get("unlockedEverything"))
                                    .Alignment(TMPro.TextAlignmentOptions.Midline)
                                    .Anchor(TOP)
                                    .Pivot(CENTER)
                                    .Y(-365)
                                    .Width(518)
                                    .Height(50)
                                .Finish()
                            .CloseStyle()
                            .OpenStyle(StyleSheet.ResearchNextButton)
                                .Add(out pickNextResearch)
                                    .OnClick(ProceedToPickResearchPage)
                                    .Anchor(TOP)
                                    .Pivot(CENTER)
                                    .Y(-453)
                                    .Width(255)
                                    .Height(50)
                                    .SoundId("research_next_page")
                                .Finish()
                            .CloseStyle()
                        .Finish()
                .Finish()
            .CloseStyle();

        // Tab i is labelled rank i+1, so tab 0 reads as rank 1; each tab joins rankToggleGroup and
        // reaches SelectTab through the handler set in CreateFlatTextButton.
        for(int i=0;i<12;i++)
        {
            var rankTab = rankTabPool.GetInstance<FlatTextToggleButton>();
            rankTab.rectTransform.SetParent(rankTabParent.rectTransform);
            rankTab.id = i.ToString();
            rankTab.Text(SS.Get("rank",i+1));
            rankTabs.Add(rankTab);
        }

        // Three fixed columns of 307 by 166 cells, the same size as the newlyResearched button.
        Add(out grid)
            .CellSize(307,166)
            .Spacing(2, 2)
            .ChildAlignment(TextAnchor.UpperLeft)
            .Contraint(GridLayoutGroup.Constraint.FixedColumnCount, 3)
            .Anchor(CENTER)
        .Finish();
        // MinSize fitting lets the grid grow with its children, so the scroll view, whose
        // scrollable area is the grid, can reach every row.
        grid.contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.MinSize;
        grid.contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.MinSize;
        scrollView.SetScrollableArea(grid.rectTransform);
    }

    public override void Style()
    {
        base.Style();
    }

    /// <summary>
    /// Enables a tab only when the player's rank has reached its index and the tab either has
    /// something left to unlock or the show-all checkbox is on. For example, with rankNumber 3,
    /// tabs 0 to 3 can be enabled while tab 4, labelled rank 5, is always disabled.
    /// </summary>
    private void UpdateRankTab(FlatTextToggleButton b)
    {
        var tab = int.Parse(b.id);
        if(ModelThread.model.playerData.resources.rankNumber>=tab)
        {
            if(showUnlockedAndUnavailable || !ModelThread.model.playerData.unlockableManager.EverythingUnlockedAtRank(tab,pointType))
            {
                b.textWrapper.gameObject.SetActive(true);
                b.toggle.interactable = true;
                return;
            }
        }
        // A disabled tab is switched off and its label hidden; if it was the remembered tab,
        // lastPickedTab goes back to -1 so the next populate picks a default tab.
        b.isOn = false;
        b.toggle.interactable = false;
        b.textWrapper.gameObject.SetActive(false);
        if(lastPickedTab==tab)
            lastPickedTab=-1;
    }

    /// <summary>
    /// Walks the tabs from the highest index down and switches on the first rank that still has
    /// unlockables, so the default is the highest such rank. Switching a tab on runs SelectTab
    /// through the toggle handler, which calls PopulateRank and records lastPickedTab. If no rank
    /// qualifies, nothing is switched on and lastPickedTab keeps its value.
    /// </summary>
    private void FindTabWithUnlockables()
    {
        for(var i=rankTabs.Count-1;i>=0;i--)
        {
            var b=rankTabs[i];
            var tabNumber = int.Parse(b.id);
            if(!ModelThread.model.playerData.unlockableManager.EverythingUnlockedAtRank(tabNumber,pointType))
            {
                if(b.isOn)
                {
                    b.isOn=false;
                }
                b.isOn=true;
                return;
            }
        }
    }

    /// <summary>
    /// Checkbox handler. It re-evaluates every tab first, because UpdateRankTab may reset
    /// lastPickedTab to -1 when the remembered tab becomes disabled. Only then does it pick a
    /// default tab or refresh the remembered one.
    /// </summary>
    private void ShowUnlockedAndUnavailable(bool v)
    {
        showUnlockedAndUnavailable=v;
        foreach(var b in rankTabs)
        {
            UpdateRankTab(b);
        }
        if(lastPickedTab==-1)
        {
            FindTabWithUnlockables();
        }
        else
        {
            PopulateRank(lastPickedTab);
        }
    }

    /// <summary>
    /// Sets the point type used for every model query, localisation key and sound id in this
    /// window, retitles the bar, and returns this for chaining.
    /// </summary>
    public ResearchWindow PointType(PointType pointType)
    {
        this.pointType=pointType;
        titleBar.Text(SS.Get(pointType.ToString().ToLowerInvariant()+"TitleBar"));
        return this;
    }

    /// <summary>
    /// Outside a forced pause this just closes. During one, the window closes and research is set
    /// to nothing if nothing is left to research. Otherwise a confirmation dialog opens, and only
    /// its choose-later button closes this window.
    /// </summary>
    internal void DismissClicked()
    {
        if(forcedPause)
        {
            if(ModelThread.model.playerData.unlockableManager.EverythingUnlocked(pointType))
            {
                // special case: just dismiss the window, resume play
                EverythingUnlockedDismiss();
            }
            else
            {
                // the player is dismissed the window, yet they're locked into having to or choosing to select a new research soon...
                UIKit.OpenStyle(StyleSheet.Global);
                UIKit.OpenStyle(StyleSheet.MainMenu);
                UIKit.OpenStyle(StyleSheet.ConfirmationDialog);
                // The dialog is stored in gameUI.dialog, and the fade-in below reads it back from
                // there.
                SingletonPrefab<Backbone>.instance.gameUI.Add<ConfirmationDialog>(out SingletonPrefab<Backbone>.instance.gameUI.dialog)
                    .Title(SS.Get("researchLaterTitle"))
                    .Text(SS.Get("researchLaterText"))
                    .FlatTextButton(SS.Get("researchChooseNow"), null)
                    .FlatTextButton(SS.Get("researchChooseLater"), Close, true)
                .Finish();
                UIKit.CloseStyle();
                UIKit.CloseStyle();
                UIKit.CloseStyle();
                UITransitions.FadeIn(SingletonPrefab<Backbone>.instance.gameUI.dialog.gameObject);
            }
        }
        else
        {
            Close();
        }
    }

    /// <summary>
    /// Only fades out and leaves initialised unchanged, so reopening shows the same content with
    /// just the remembered tab refreshed.
    /// </summary>
    internal void Close()
    {
        UITransitions.FadeOut(gameObject);
    }

    /// <summary>
    /// Makes the next Open rebuild from the model, then fades out.
    /// </summary>
    internal void CloseFinal()
    {
        initialised=false;
        Close();
    }

    /// <summary>
    /// Example: Open(false) on a window that is already visible only slides it back to its rest
    /// position. Open(true) on a visible window that was not forced resets initialised and goes
    /// through the full open, because the player now has to choose.
    /// </summary>
    public void Open(bool forcedPause)
    {
        if (gameObject.activeSelf)
        {
            // A visible window is only slid back into place, unless this call starts a forced
            // pause that was not already in effect.
            if (!forcedPause || this.forcedPause)
            {
                Go.to(this.rectTransform, 0.4f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(0, 0)).setEaseType(GoEaseType.QuadOut));
                return;
            }
        }
        // Entering a forced pause invalidates what the window showed, since a research has just
        // completed.
        if (forcedPause && !this.forcedPause)
        {
            initialised = false;
        }
        rectTransform.anchoredPosition = Vector2.zero;
        // Slides up from 300 scaled units below its rest position while fading in over the same
        // 0.4 seconds.
        Go.from(this.rectTransform, 0.4f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(0, -ScaleYDimension(300)), relative: true).setEaseType(GoEaseType.QuadOut));
        UITransitions.FadeIn(gameObject, 0.4f);
        SingletonPrefab<Backbone>.instance.gameUI.buildWindow.DeselectAllTools();
        // this.forcedPause still holds the previous call's value here, so the pick-next title is
        // used when either the old or the new open is forced.
        if(forcedPause || this.forcedPause)
        {
            titleBar.Text(SS.Get(pointType.ToString().ToLowerInvariant()+"TitleBarPickNext"));
        }
        else
        {
            titleBar.Text(SS.Get(pointType.ToString().ToLowerInvariant()+"TitleBar"));
        }
        // Both panels stay hidden until the model thread answers, so neither shows stale content.
        // The model is queried off the render thread, and the UI is touched only inside
        // RenderThread.Do.
        if(!initialised)
        {
            newlyResearchedTab.gameObject.SetActive(false);
            gridParent.gameObject.SetActive(false);
            ModelThread.Do(()=>{
                var finished=ModelThread.model.playerData.unlockableManager.FinishedCurrent(pointType);
                RenderThread.Do(()=>{
                    newlyResearchedTab.gameObject.SetActive(finished);
                    gridParent.gameObject.SetActive(!finished);
                    // The finished research takes over the window, and the title goes back to the
                    // browse wording until ProceedToPickResearchPage switches it.
                    if(finished)
                    {
                        titleBar.Text(SS.Get(pointType.ToString().ToLowerInvariant()+"TitleBar"));
                        newlyResearchedTab.canvasGroup.alpha=1;
                        newlyResearchedTab.canvasGroup.blocksRaycasts=true;
                        // populate
                        var s = ModelThread.model.playerData.unlockableManager.GetCurrentResearch(pointType);
                        // The heading names the research using the localised text of its first
                        // tag.
                        newlyResearchedTitle.Text(SS.Get("newlyResearched",SS.Get(s.tags[0])));
                        newlyResearched.Spec(s, false, false, false);
                        // When nothing is left, the next button says so, and the
                        // everything-unlocked note shows only while the player is below the
                        // maximum rank.
                        if(ModelThread.model.playerData.unlockableManager.EverythingUnlocked(pointType))
                        {
                            pickNextResearch.Text(SS.Get("nothingLeftToResearch"));
                            if(!ModelThread.model.playerData.resources.IsAtMaxRank())
                            {
                                unlockedEverything.gameObject.SetActive(true);
                            }
                            else
                            {
                                unlockedEverything.gameObject.SetActive(false);
                            }
                        }
                        else
                        {
                            pickNextResearch.Text(SS.Get("pickNextResearch"));
                            unlockedEverything.gameObject.SetActive(false);
                        }
                        SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("research_complete_" + pointType.ToString().ToLowerInvariant()));
                    }
                    // Populate runs in both branches, so the grid is already filled behind the
                    // announcement panel before it fades in.
                    Populate();
                    initialised=true;
                });
            });
        }
        else
        {
            // Already initialised: only the remembered tab is rebuilt, to pick up changes made
            // since the last open.
            PopulateRank(lastPickedTab);
        }
        SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("research_open_"+pointType.ToString().ToLowerInvariant()));
        // Stored last, after every comparison with the previous value above.
        this.forcedPause = forcedPause;
    }

    /// <summary>
    /// Pool factory for research buttons. Each button passes itself to DoOnClick, so a reused
    /// button acts on whatever spec it currently shows.
    /// </summary>
    private UIObject CreateObjectInfoButton()
    {
        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.ResearchObjectButton);
        researchButtonPool.Add(out ObjectInfoButton button)
            .SetMaskable()
        .Finish();
        button.OnClick(() => DoOnClick(button));
        CloseStyle();
        CloseStyle();
        return button;
    }
    private AlreadyUnlockedSpacer CreateAlreadyUnlocked()
    {
        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.AlreadyUnlockedSpacer);
        alreadyUnlockedPool.Add(out AlreadyUnlockedSpacer r)
            .SetMaskable()
        .Finish();
        CloseStyle();
        CloseStyle();
        return r;
    }
    /// <summary>
    /// Pool factory for rank tabs. Every tab joins the shared toggle group and hands each value
    /// change to SelectTab.
    /// </summary>
    private FlatTextToggleButton CreateFlatTextButton()
    {
        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.ResearchRankTab);
        rankTabPool.Add(out FlatTextToggleButton button)
        .Finish();
        button.SetToggleGroup(rankToggleGroup);
        button.OnValueChanged((bool b) =>{
            SelectTab(button,b);
        });
        button.SetBorderOnlyOnHover();
        CloseStyle();
        CloseStyle();
        return button;
    }

    /// <summary>
    /// Ignores the switched-off half of a toggle change, so one tab change rebuilds the grid once.
    /// </summary>
    private void SelectTab(FlatTextToggleButton button, bool b)
    {
        if(b)
        {
            var rankNumber = int.Parse(button.id);
            PopulateRank(rankNumber);
        }
    }

    /// <summary>
    /// Refreshes tab states, then rebuilds either the remembered tab or a default one. When no rank
    /// has anything left, the grid is emptied instead.
    /// </summary>
    private void Populate()
    {
        foreach(var b in rankTabs)
        {
            UpdateRankTab(b);
        }
        if(lastPickedTab==-1)
        {
            FindTabWithUnlockables();
            if(lastPickedTab==-1)
            {
                researchButtonPool.ReturnAllToPool();
                alreadyUnlockedPool.ReturnAllToPool();
            }
        }
        else
        {
            PopulateRank(lastPickedTab);
        }
    }

    /// <summary>
    /// lastPickedTab is set and the pools are emptied straight away. The grid is refilled only
    /// after the model thread has read the rank's unlockables and the current research.
    /// </summary>
    private void PopulateRank(int rankNumber)
    {
        lastPickedTab = rankNumber;
        researchButtonPool.ReturnAllToPool();
        alreadyUnlockedPool.ReturnAllToPool();
        ModelThread.Do(()=>{
            var unlocks = ModelThread.model.playerData.unlockableManager.GetUnlockablesAtRank(rankNumber, pointType);
            var _currentlyResearching = ModelThread.model.playerData.unlockableManager.GetCurrentResearch(pointType);
            RenderThread.Do(()=>{
                var nextCount=0;
                foreach (var n in unlocks)
                {
                    var isAvailable=ModelThread.model.playerData.unlockableManager.IsAvailable(n);
                    var isUnlocked=ModelThread.model.playerData.unlockableManager.IsUnlocked(n);
                    // Only available items that are not yet unlocked become buttons. The Spec
                    // flags mark the one currently being researched with the second flag and every
                    // other one with the third.
                    if(isAvailable && !isUnlocked)
                    {

                        var button = researchButtonPool.GetInstance<ObjectInfoButton>();
                        button.SoundId(pointType.ToString().ToLowerInvariant()+"_research_buttons");
                        button.Spec(n, n==_currentlyResearching, n!=_currentlyResearching, false);
                        button.GetRectTransform().SetParent(grid.transform, false);
                        nextCount++;
                    }
                }
                // Unlocked items are added as spacers after the buttons, stopping once the running
                // count reaches 16. For example, 10 buttons and 9 unlocked items give 6 spacers.
                if(showUnlockedAndUnavailable)
                {
                    foreach (var u in unlocks)
                    {
                        if(nextCount==16)
                            break;
                        ModelThread.model.playerData.unlockableManager.IsAvailable(u);
                        if(ModelThread.model.playerData.unlockableManager.IsUnlocked(u))
                        {
                            var spacer = alreadyUnlockedPool.GetInstance<AlreadyUnlockedSpacer>();
                            spacer.Spec(u,true);
                            spacer.rectTransform.SetParent(grid.transform, false);
                            spacer.rectTransform.SetAsLastSibling();
                            nextCount++;
                        }
                    }
                }
                // Each rebuild starts at the top of the list.
                scrollView.ScrollToTop();
           });
        });
    }

    /// <summary>
    /// Runs on the model thread. If the player already holds points of that type and the game is
    /// not force-paused, the switch is confirmed by dialog first. Otherwise research changes at
    /// once and that type's window is closed so it rebuilds.
    /// </summary>
    void DoOnClick(ObjectInfoButton button)
    {
        ModelThread.Do(()=>{
            var spec=button.spec;
            if(ModelThread.model.playerData.resources.GetPoints(spec.unlockable.type)>0 && !ModelThread.model.dateAndTimeData.IsForcedPaused())
            {
                RenderThread.Do(()=>{
                    ConfirmChangeResearch(spec);
                });
            }
            else
            {
                ChangeResearch(spec);
                RenderThread.Do(()=>{
                    SingletonPrefab<Backbone>.instance.gameUI.researchWindowByPointType[spec.unlockable.type].CloseFinal();
                });
            }
        });
    }

    /// <summary>
    /// Confirming closes the window for the spec's point type, looked up in gameUI rather than
    /// taken from this instance, then changes research on the model thread.
    /// </summary>
    void ConfirmChangeResearch(ObjectSpec spec)
    {
        OpenStyle(StyleSheet.Global);
        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.ConfirmationDialog);
        SingletonPrefab<Backbone>.instance.gameUI.Add<ConfirmationDialog>(out var d)
            .Title(SS.Get("switchResearchTitle"))
            .Text(SS.Get("switchResearch",spec.unlockable.type.ToString().ToLowerInvariant()))
            .FlatTextButton(SS.Get("cancel"))
            .FlatTextButton(SS.Get("confirm"),()=>{
                SingletonPrefab<Backbone>.instance.gameUI.researchWindowByPointType[spec.unlockable.type].CloseFinal();
                ModelThread.Do(()=>ChangeResearch(spec));
            },true)
        .Finish();
        CloseStyle();
        CloseStyle();
        CloseStyle();
        UITransitions.FadeIn(d.gameObject);
    }

    /// <summary>
    /// Must run on the model thread, which every caller here arranges. It also clears any forced
    /// pause, so play resumes.
    /// </summary>
    void ChangeResearch(ObjectSpec spec)
    {
        ModelThread.model.playerData.unlockableManager.SetCurrentResearch(spec);
        ModelThread.model.dateAndTimeData.ClearForcedPause();
    }

    /// <summary>
    /// Next button on the announcement panel. When nothing is left, it ends research for this point
    /// type. Otherwise it fades the panel out and fades the grid in only after the fade-out
    /// completes.
    /// </summary>
    void ProceedToPickResearchPage()
    {
        if(ModelThread.model.playerData.unlockableManager.EverythingUnlocked(pointType))
        {
            EverythingUnlockedDismiss();
        }
        else
        {
            UITransitions.FadeOut(newlyResearchedTab.gameObject, ()=>UITransitions.FadeIn(gridParent.gameObject));
            titleBar.Text(SS.Get(pointType.ToString().ToLowerInvariant()+"TitleBarPickNext"));
        }
    }

    /// <summary>
    /// Closes this point type's window so it rebuilds, then on the model thread sets research to
    /// nothing and clears the forced pause.
    /// </summary>
    private void EverythingUnlockedDismiss()
    {
        SingletonPrefab<Backbone>.instance.gameUI.researchWindowByPointType[pointType].CloseFinal();
        ModelThread.Do(()=>{
            ModelThread.model.playerData.unlockableManager.SetResearchingNothing(pointType);
            ModelThread.model.dateAndTimeData.ClearForcedPause();
        });
    }

    /// <summary>
    /// Lets other code mark the window stale, so the next Open queries the model again.
    /// </summary>
    internal void RefreshOnNextOpen()
    {
        initialised=false;
    }


}
