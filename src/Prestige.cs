/*
 * Two prestige-window panels built with the UIObject fluent builder, which split their work
 * between ModelThread, where the game model is read and changed, and RenderThread, where UI
 * objects are touched. RankUp first shows the player's rank cube, rating and a flashing button.
 * Pressing the button plays a scale-and-shake animation, then ranks the player up on the model
 * thread and fills two grids of pooled items, or closes when there is nothing to list.
 * RecentThoughts sums guest thoughts per message into sorted rows and rebuilds them in a coroutine
 * a few rows per frame. A busy flag shared across both threads stops a second rebuild from
 * starting while one is still running.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;
using System.Linq;
using TMPro;
using Path = System.IO.Path;

/// <summary>
/// Works in two stages: the clickRankUp group (rank, rating, button) shows first, then the scroll
/// view listing items unlocked or available at the new rank.
/// </summary>
public class RankUp : UIObject {

    /// <summary>
    /// Builds ModelTextWrapper items through CreateModelText; AddToGrid places each item in either
    /// grid.
    /// </summary>
    private ObjectPoolContainer modelTextPool;

    private Spacer clickRankUp;
    private TextWrapperPanel rank;
    private TextWrapper rating;
    private FlatTextButton rankUpButton;

    public ScrollViewWrapper newlyAvailablescrollView;
    private OnceLayout newlyAvailable;
    private TextWrapper newlyUnlockedLabel;
    private OnceGridLayout unlockedGrid;
    private TextWrapper availableToResearchLabel;
    private OnceGridLayout availableGrid;

    private FlatTextButton letsGoButton;

    /// <summary>
    /// Set on the model thread in UpdateValuesModelThread and read later by render-thread closures;
    /// currentRankNumber + 1 is the rank shown once the animation swaps the number.
    /// </summary>
    private int currentRankNumber;
    private int currentRatingNumber;

    public override void CreateUI() {

        // Setup object pools
        Add(out modelTextPool).SetCreateMethod(CreateModelText).Finish();

        // The first Finish closes the clickRankUp group, so the scroll view that follows is its
        // sibling. Each inner style such as RankTextRankUp is opened after its base style and
        // closed before it.
        Add(out clickRankUp).Anchor(UIAnchor.CentreStretch)
            .OpenStyle(StyleSheet.RankText)
            .OpenStyle(StyleSheet.RankTextRankUp)
                .Add(out rank).Alignment(TextAlignmentOptions.Midline).BackgroundImage("rank_cube").PreserveAspectRatio().Anchor(0.25f, 0.75f, 0.40f, 0.85f).Finish()
            .CloseStyle()
            .CloseStyle()
            .OpenStyle(StyleSheet.RatingText)
            .OpenStyle(StyleSheet.RatingTextRankUp)
                .Add(out rating).Alignment(TextAlignmentOptions.Midline).Anchor(0.25f, 0.75f, 0.25f, 0.37f).Finish()
            .CloseStyle()
            .CloseStyle()
            .OpenStyle(StyleSheet.OutlineButton)
            .OpenStyle(StyleSheet.RankUpButton)
                .Add(out rankUpButton).Text(SS.Get("rankUpButton")).OnClick(DoRankUp).SoundId("rank_up").Anchor(0.35f, 0.65f, 0.05f, 0.15f).Finish()
            .CloseStyle()
            .CloseStyle()
        .Finish()
            .OpenStyle(StyleSheet.RankUpScrollBar)
            .Add(out newlyAvailablescrollView).AddScrollBar(14).SetMovementType(ScrollRect.MovementType.Clamped).Anchor(0.05f, 1, 0.0f, 1f)
                .Add(out newlyAvailable).Anchor(UIAnchor.TopStretch).OpenStyle(StyleSheet.AvailableAtNextRank).Add(out newlyUnlockedLabel).Text(SS.Get("newlyUnlocked")).Alignment(TextAlignmentOptions.TopLeft).Anchor(UIAnchor.TopStretch).Finish().CloseStyle()
                .Add(out unlockedGrid).CellSize(110, 115).Columns(7).Anchor(UIAnchor.TopStretch).Finish()
                .OpenStyle(StyleSheet.AvailableAtNextRank).Add(out availableToResearchLabel).Text(SS.Get("availableToResearch")).Alignment(TextAlignmentOptions.TopLeft).Anchor(UIAnchor.TopStretch).Finish().CloseStyle()
                .Add(out availableGrid).CellSize(110, 115).Columns(7).Anchor(UIAnchor.TopStretch).Finish()
                .OpenStyle(StyleSheet.OutlineButton)
                .OpenStyle(StyleSheet.RankUpButton)
                .Add(out letsGoButton).Text(SS.Get("letsgo")).OnClick(Close).SoundId("prestige_resume_game").Pivot(UIAnchor.Middle).Anchor(0.475f, 0.475f, 1f, 1f).Width(220).Height(54).Finish()
                .CloseStyle()
                .CloseStyle()
            .Finish()
            .Finish()
        .CloseStyle();

        // Lets the scroll view scroll the newlyAvailable layout, whose rows are rebuilt in
        // GoToNewlyAvailable.
        newlyAvailablescrollView.SetScrollableArea(newlyAvailable.rectTransform);

    }

    /// <summary>
    /// Called by the pool when it has no free item. Both styles are opened around the Add so the
    /// new item takes them, then closed to restore the builder's style stack. The hover lambdas
    /// capture modelText, which the out argument has already assigned before any hover fires. The
    /// item is made maskable because it is shown inside the scroll view.
    /// </summary>
    ModelTextWrapper CreateModelText() {
        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.NewlyAvailableItems);
        ModelTextWrapper modelText;
        availableGrid.Add(out modelText)
            .OnHoverOver(()=>OnHoverOverModelText(modelText))
            .OnHoverOut(()=>OnHoverOutModelText(modelText))
            .Finish();
        CloseStyle();
        CloseStyle();
        modelText.SetMaskable();
        return modelText;
    }

    /// <summary>
    /// Builds the key "&lt;modified id&gt;.desc" from the spec with the item's id; items with no
    /// such string get no tooltip.
    /// </summary>
    void OnHoverOverModelText(ModelTextWrapper item) {
        string key = Backbone.instance.store.allObjectSpecs[item.id].GetModifiedId() + ".desc";
        if (SS.Exists(key)) {
            Backbone.instance.gameUI.tooltip.SetTooltipNow(SS.Get(key), item, true);
        }
    }
    void OnHoverOutModelText(ModelTextWrapper item) {
        Backbone.instance.gameUI.tooltip.HideTooltip(item);
    }

    public override void Style() {
    }

    /// <summary>
    /// Runs on the model thread. When the current rating is below the current rank's nextRankAt,
    /// the rank at index rankNumber - 1 is used instead. Its threshold is stored as the rating, so
    /// the text shows a full bar. The UI changes are then queued for the render thread.
    /// </summary>
    public void UpdateValuesModelThread() {
        Rank newRank = ModelThread.model.playerData.resources.GetCurrentRank();
        if (ModelThread.model.playerData.resources.GetCurrentPrestigeRating() < newRank.nextRankAt) {
            newRank = ModelThread.model.playerData.resources.GetRankByIndex(ModelThread.model.playerData.resources.rankNumber - 1);
        }
        currentRatingNumber = newRank.nextRankAt;
        currentRankNumber = newRank.rankNumber;

        RenderThread.Do(()=> {
            // Resets to the first stage: the item list is hidden and the rank group is shown, with
            // its button flashing until pressed.
            newlyAvailablescrollView.gameObject.SetActive(false);
            clickRankUp.gameObject.SetActive(true);
            rank.Text(currentRankNumber.ToString());
            // Both placeholders get the same threshold, so a threshold of 500 reads "500/500"
            // followed by the prestige sprite.
            rating.Text("{0}/{1}{2}".Insert(currentRatingNumber, currentRatingNumber, Utility.TextSprite("prestige", 0.9f, true)));
            UITransitions.FlashForever(rankUpButton.textWrapper, 0.3f);
        });
    }

    void DoRankUp() {
        PlayAnimationThenGoToNewlyAvailable();
    }

    /// <summary>
    /// Dismissing is disabled and the button's flash tween is stopped before it fades out. The rank
    /// cube grows to 1.1 over 1.165s, dips to 0.96 over 0.1s and settles at 1.0 over 0.066s. After
    /// a further 1s wait GoToNewlyAvailable runs, about 2.33s after the press.
    /// </summary>
    void PlayAnimationThenGoToNewlyAvailable() {

        Backbone.instance.gameUI.prestigeWindow.DisableDismiss();
        UITransitions.StopTweens(rankUpButton.textWrapper);
        UITransitions.FadeOut(rankUpButton.gameObject);

        Go.to(rank.rectTransform, 1.165f, new GoTweenConfig().scale(Vector3.one * 1.1f).setEaseType(GoEaseType.CubicOut)).setOnCompleteHandler(
            (t) => {
                Go.to(rank.rectTransform, 0.1f, new GoTweenConfig().scale(Vector3.one * 0.96f).setEaseType(GoEaseType.QuadOut)).setOnCompleteHandler(
                    (t2) => {
                        Go.to(rank.rectTransform, 0.066f, new GoTweenConfig().scale(Vector3.one * 1f).setEaseType(GoEaseType.QuadIn)).setOnCompleteHandler(
                            (t3) => {
                                StartCoroutine(Utility.DoWithDelay(1.0f, ()=> {
                                    GoToNewlyAvailable();
                                }));
                            }
                        );
                    }
                );

            }
        );
        // The 1.165f argument equals the first scale tween's duration, so the number swap lines up
        // with the cube's peak size.
        UITransitions.FadeOut(rank.text.gameObject, 0.11f, () => {
            rank.Text((currentRankNumber + 1).ToString());
            UITransitions.FadeIn(rank.text.gameObject, 0.066f);
        }, 1.165f, true);
        // Fetches the rank at index currentRankNumber, so the new rating text reads the old
        // threshold over newRank.nextRankAt.
        Rank newRank = ModelThread.model.playerData.resources.GetRankByIndex(currentRankNumber);
        UITransitions.FadeOut(rating.text.gameObject, 0.11f, () => {
            rating.Text("{0}/{1}{2}".Insert(currentRatingNumber, newRank.nextRankAt, Utility.TextSprite("prestige", 0.9f, true)));
            UITransitions.FadeIn(rating.text.gameObject, 0.066f);
        }, 1.165f, true);

        // The shake runs alongside the scale. Each step moves anchoredPosition by a relative x
        // offset scaled by ScaleXDimension, growing from 1.5 to 10 units. Some steps repeat as
        // ping-pong runs of 3 or 7 iterations.
        Go.to(rank.rectTransform, 0.05f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(UIKit.ScaleXDimension(-1.5f), 0f), true).setEaseType(GoEaseType.CubicOut)).setOnCompleteHandler(
            (t) => {
                Go.to(rank.rectTransform, 0.09f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(UIKit.ScaleXDimension(3), 0), true).setIterations(3, GoLoopType.PingPong).setEaseType(GoEaseType.CubicInOut)).setOnCompleteHandler(
                    (t2) => {
                        Go.to(rank.rectTransform, 0.04f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(UIKit.ScaleXDimension(-4.5f), 0), true).setEaseType(GoEaseType.CubicInOut)).setOnCompleteHandler(
                            (t3) => {
                                Go.to(rank.rectTransform, 0.08f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(UIKit.ScaleXDimension(6), 0), true).setIterations(3, GoLoopType.PingPong).setEaseType(GoEaseType.CubicInOut)).setOnCompleteHandler(
                                    (t4) => {
                                        Go.to(rank.rectTransform, 0.04f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(UIKit.ScaleXDimension(-8f), 0), true).setEaseType(GoEaseType.CubicInOut)).setOnCompleteHandler(
                                            (t5) => {
                                                Go.to(rank.rectTransform, 0.07f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(UIKit.ScaleXDimension(10), 0), true).setIterations(7, GoLoopType.PingPong).setEaseType(GoEaseType.CubicInOut)).setOnCompleteHandler(
                                                    (t6) => {
                                                        Go.to(rank.rectTransform, 0.035f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(UIKit.ScaleXDimension(-5), 0), true).setEaseType(GoEaseType.CubicInOut)).setOnCompleteHandler(
                                                            (t7) => {
                                                            }
                                                        );
                                                    }
                                                );
                                            }
                                        );
                                    }
                                );
                            }
                        );
                    }
                );
            }
        );
        Backbone.instance.PlaySound(SoundData.Create("rank_up_animation"));

    }



    /// <summary>
    /// Work runs on the model thread. If the model's rank is still below the displayed rank
    /// (currentRankNumber + 1), both lists are queried for rankNumber + 1 before RankUp increments
    /// it. Otherwise the rank has already risen and the current rankNumber is used. Either way both
    /// lists describe the same rank.
    /// </summary>
    void GoToNewlyAvailable() {
        ModelThread.Do(()=> {
            List<ObjectSpec> unlockedSpecs;
            List<ObjectSpec> availableSpecs;
            if (ModelThread.model.playerData.resources.GetCurrentRank().rankNumber < (currentRankNumber + 1)) {
                unlockedSpecs = ModelThread.model.playerData.unlockableManager.GetUnlockedOrAvailableAtRank(ModelThread.model.playerData.resources.rankNumber + 1, true, false, true);
                availableSpecs = ModelThread.model.playerData.unlockableManager.GetUnlockedOrAvailableAtRank(ModelThread.model.playerData.resources.rankNumber + 1, false, false, true);
                ModelThread.model.playerData.resources.RankUp();
            }
            else {
                unlockedSpecs = ModelThread.model.playerData.unlockableManager.GetUnlockedOrAvailableAtRank(ModelThread.model.playerData.resources.rankNumber, true, false, false);
                availableSpecs = ModelThread.model.playerData.unlockableManager.GetUnlockedOrAvailableAtRank(ModelThread.model.playerData.resources.rankNumber, false, false, false);
            }

            // With both lists empty there is nothing to show, so the panel goes straight to Close.
            if (unlockedSpecs.Count == 0 && availableSpecs.Count == 0) {
                RenderThread.Do(()=> {
                    CleanUpClickRankUp();
                    Close();
                });
            }
            else {
                // Rebuilds the layout from scratch each time. Pooled items are returned before
                // either grid is refilled, so no item stays in two grids.
                RenderThread.Do(()=> {
                    CleanUpClickRankUp();
                    UITransitions.FadeIn(newlyAvailablescrollView.gameObject);
                    newlyAvailable.ResetLayout();
                    newlyAvailable.AddSpace(30);
                    modelTextPool.ReturnAllToPool();

                    unlockedGrid.ResetLayout();
                    // An empty section hides its label, but its grid is still added with 48 scaled
                    // units of padding.
                    if (unlockedSpecs.Count == 0) {
                        newlyUnlockedLabel.gameObject.SetActive(false);
                    }
                    else {
                        newlyUnlockedLabel.gameObject.SetActive(true);
                        newlyAvailable.AddUIObject(newlyUnlockedLabel, 48, false, false);
                        foreach (ObjectSpec spec in unlockedSpecs) {
                            AddToGrid(spec, unlockedGrid);
                        }
                    }
                    newlyAvailable.AddUIObject(unlockedGrid, unlockedGrid.GetHeight() + UIKit.ScaleYDimension(48), false, true);


                    availableGrid.ResetLayout();
                    if (availableSpecs.Count == 0) {
                        availableToResearchLabel.gameObject.SetActive(false);
                    }
                    else {
                        availableToResearchLabel.gameObject.SetActive(true);
                        newlyAvailable.AddUIObject(availableToResearchLabel, 48, false, false);
                        foreach (ObjectSpec spec in availableSpecs) {
                            AddToGrid(spec, availableGrid);
                        }
                    }
                    newlyAvailable.AddUIObject(availableGrid, availableGrid.GetHeight() + UIKit.ScaleYDimension(48), false, true);
                    newlyAvailable.AddUIObject(letsGoButton, 48, true, false);
                    newlyAvailable.AddSpace(10);

                    // Scroll speed scales with content height: a 1000-unit tall list gets
                    // RoundToInt(33.0) = 33.
                    newlyAvailablescrollView.SetScrollSpeed(Mathf.RoundToInt(newlyAvailable.rectTransform.rect.size.y * 0.033f));
                });
            }
        });
    }

    /// <summary>
    /// The button, faded out during the animation, is reactivated once the group has faded, so the
    /// next UpdateValuesModelThread finds it present.
    /// </summary>
    void CleanUpClickRankUp() {
        UITransitions.FadeOut(clickRankUp.gameObject, ()=> {
            rankUpButton.gameObject.SetActive(true);
        });
    }

    void PopulateNewlyAvailable() {
    }

    /// <summary>
    /// Sets the id read by OnHoverOverModelText and the localised name from the spec's modified id.
    /// </summary>
    void AddToGrid(ObjectSpec spec, OnceGridLayout grid) {
        ModelTextWrapper instance = modelTextPool.GetInstance<ModelTextWrapper>();
        instance.Model(spec);
        instance.id = spec.id;
        instance.Text(SS.Get(spec.GetModifiedId()));
        grid.AddUIObject(instance);
    }

    /// <summary>
    /// Hands control back to the prestige window, which ends the rank-up.
    /// </summary>
    void Close() {
        Backbone.instance.gameUI.prestigeWindow.FinishedRankUp();
    }

}

/// <summary>
/// Shows a scrollable table with one row per distinct thought message. Each row gives the summed
/// prestige value and how many guests had that thought.
/// </summary>
public class RecentThoughts : UIObject {

    /// <summary>
    /// posColor and negColor are public so other code can colour values the same way Col does.
    /// </summary>
    static Color guestColor = Utility.ColorFromHex(0x71b8ceff);
    public static Color posColor = Utility.ColorFromHex(0x8fd67cff);
    public static Color negColor = Utility.ColorFromHex(0xd3644eff);

    ObjectPoolContainer logRowPool;
    Layout table;

    List<ThoughtRow> currentLogRows;
    ScrollViewWrapperPanel scrollView;

    /// <summary>
    /// Last summary that was rendered; a null value forces the next update to rebuild.
    /// </summary>
    List<ThoughtRow.Data> lastData;
    /// <summary>
    /// Derived in Style to give the rows alternating stripes.
    /// </summary>
    ColorBlock noBackground;
    ColorBlock withBackground;

    /// <summary>
    /// currentlyUpdating belongs to the model thread; currentUpdate and lastStepFrame are
    /// render-thread state used to spot a stalled coroutine.
    /// </summary>
    bool currentlyUpdating;
    Coroutine currentUpdate;
    int lastStepFrame;

    public override void CreateUI() {
        Add(out logRowPool).SetCreateMethod(CreateLogRow).Finish();
        currentLogRows = new List<ThoughtRow>();

        OpenStyle(StyleSheet.DaySummaryTableBackground)
        .Add(out scrollView).AddScrollBar(18).Anchor(0, 1, 0, 1).Finish()
        .CloseStyle();

        // MinSize vertical fit lets the table grow with its rows so the scroll view can scroll
        // them.
        Add(out table).Vertical().Anchor(UIAnchor.TopStretch).Finish();
        scrollView.SetScrollableArea(table.rectTransform);
        table.contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.MinSize;
        table.contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
    }

    /// <summary>
    /// ColorBlock is a struct, so noBackground is a copy whose normal colour alone is made
    /// transparent.
    /// </summary>
    public override void Style() {
        OpenStyle(StyleSheet.DaySummaryTableHighlight);
        withBackground = style.buttonColorBlock;
        CloseStyle();
        noBackground = withBackground;
        noBackground.normalColor = new Color(0, 0, 0, 0);
    }


    /// <summary>
    /// Rows created here start under the table; UpdateThoughts parents each newly pooled row to the
    /// table as well.
    /// </summary>
    ThoughtRow CreateLogRow() {
        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.DaySummaryTableHighlight);
        ThoughtRow row;
        table.Add(out row).Finish();
        CloseStyle();
        CloseStyle();
        return row;
    }

    public void UpdateValuesModelThread() {
        // While a coroutine is still filling rows, new updates are skipped. The flag is only
        // cleared on the model thread, when the coroutine ends, cannot start or has stopped.
        if (currentlyUpdating) {
            RenderThread.Do(() => {
                // A coroutine stopped by gameUI being deactivated no longer steps each frame, so
                // the busy flag is released and the rows are rebuilt on the next update.
                if (currentUpdate != null && lastStepFrame < Time.frameCount - 1) {
                    currentUpdate = null;
                    ModelThread.Do(() => {
                        currentlyUpdating = false;
                        lastData = null;
                    });
                }
            });
            return;
        }

        // Rows are rebuilt only when the summary differs from lastData.
        List<ThoughtRow.Data> data = GetSummarisedThoughts();

        if (lastData == null || !data.ContentEquals(lastData)) {
            lastData = data;
            currentlyUpdating = true;


            // Unity runs coroutines only on active objects, so the coroutine is hosted on gameUI
            // when it is active. Otherwise the busy flag is released and no rows change.
            RenderThread.Do(() => {
                if (Backbone.instance.gameUI != null && Backbone.instance.gameUI.gameObject.activeInHierarchy) {
                    currentUpdate = Backbone.instance.gameUI.StartCoroutine(UpdateThoughts(data));
                }
                else {
                    currentUpdate = null;
                    ModelThread.Do(() => {
                        currentlyUpdating = false;
                    });
                }

            });

        }
    }

    /// <summary>
    /// Reuses existing rows in place, takes extra rows from the pool and hides any surplus. It
    /// yields after every third row, so 7 rows are filled over three frames. Each step records the
    /// frame, which lets UpdateValuesModelThread detect a stopped run.
    /// </summary>
    IEnumerator UpdateThoughts(List<ThoughtRow.Data> data) {

        int counter = 0;
        lastStepFrame = Time.frameCount;

        for (int i = 0; i < data.Count || i < currentLogRows.Count; i++) {
            if (i < data.Count) {
                ThoughtRow.Data rowData = data[i];
                ThoughtRow row;
                if (i < currentLogRows.Count) {
                    row = currentLogRows[i];
                    row.gameObject.SetActive(true);
                }
                else {
                    row = logRowPool.GetInstance<ThoughtRow>();
                    currentLogRows.Add(row);
                    row.rectTransform.SetParent(table.rectTransform);
                }

                // Stripes are counted from the last row, which always gets the background. With 4
                // rows, i = 3 gives true XOR true = false, so it gets the background; i = 2 gives
                // false XOR true = true, so it gets none.
                if (((i % 2 != 0) ^ ((data.Count % 2) == 0))) {
                    row.Color(noBackground.normalColor);
                }
                else {
                    row.Color(withBackground.normalColor);
                }

                row.SetData(rowData);
            }
            else if (i < currentLogRows.Count) {
                currentLogRows[i].gameObject.SetActive(false);
            }

            if (++counter == 3) {
                counter = 0;
                yield return null;
                lastStepFrame = Time.frameCount;
            }
        }

        // Clears the handle here and the busy flag on the model thread, so the next update can
        // compute a new summary.
        currentUpdate = null;
        ModelThread.Do(() => {
            currentlyUpdating = false;
        });
    }

    /// <summary>
    /// Adds up the values and counts the guests for each message. The row text combines the signed
    /// total coloured by sign with the prestige sprite, the message and the coloured guest count.
    /// Values +2, +3 and -1 give "+4" in posColor and a count of 3. The negated total goes to Data,
    /// and the sort relies on Data's own ordering.
    /// </summary>
    List<ThoughtRow.Data> GetSummarisedThoughts() {
        Dictionary<string, HashSet<PrestigeData>> groupedByMessage = ModelThread.model.playerData.prestigeList.GetGroupedThoughts();

        List<ThoughtRow.Data> summarisedThoughts = new List<ThoughtRow.Data>();

        foreach (string message in groupedByMessage.Keys) {
            int value = 0;
            int guestCount = 0;

            foreach (PrestigeData data in groupedByMessage[message]) {
                value += data.value;
                guestCount++;
            }

            summarisedThoughts.Add(new ThoughtRow.Data("{0}: {1}    {2}".Insert((value.ToStringWithSign()).ColoriseText(Col(value)) + Utility.PointSprite(PointType.Prestige), message, SS.Get("thoughtGuestCount", guestCount).ColoriseText(guestColor)), -value));
        }

        summarisedThoughts.Sort();

        return summarisedThoughts;
    }

    /// <summary>
    /// Clears lastData so the rows are rebuilt on the next update after the window reopens.
    /// </summary>
    public void OnDismiss() {
        lastData = null;
    }

    /// <summary>
    /// Returns every row to the pool after its PostDismiss and empties the list.
    /// </summary>
    void ClearThoughts() {
        foreach (ThoughtRow row in currentLogRows) {
            row.PostDismiss();
            logRowPool.ReturnToPool(row);
        }
        currentLogRows.Clear();
    }

    /// <summary>
    /// A value of zero falls through to white.
    /// </summary>
    public static Color Col(int value) {
        if (value < 0) {
            return negColor;
        }
        else if (value > 0) {
            return posColor;
        }
        return Color.white;
    }

}
