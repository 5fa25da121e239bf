using System;
using TMPro;
using UnityEngine;

/// <summary>
/// The game bar's gauge for one kind of research points (ecology or science): the thing being
/// researched, how far the points have got towards it, and the points earned a day. Clicking it
/// opens that research window.
/// </summary>
public class ResearchBar : BasicButton {
    PointType pointType;
    ModelWrapper model;
    Panel fill;
    TextWrapper label;
    TextWrapper income;
    float progress;
    string researchName;

    public override void CreateUI() {
        base.CreateUI();
        Add(out model).Anchor(0f, 0.35f, 0.15f, 1f).Finish();
        fill = AddGauge(this, 0.37f, out label, out income, OpenWindow, TooltipText);
    }

    /// <summary>
    /// Adds what the game bar's gauges (this and PrestigeBar) share, right of the picture at their
    /// left: a track along the bottom, whose fill it returns for ShowProgress, and two lines of
    /// text from textLeft across. A click opens the gauge's window, and while the pointer is over
    /// the gauge the game's tooltip shows its text.
    /// </summary>
    internal static Panel AddGauge(BasicButton bar, float textLeft, out TextWrapper top, out TextWrapper bottom,
        Action openWindow, Func<string> tooltipText) {
        bar.OpenStyle(StyleSheet.TaskProgressBar);
        var track = bar.Add<Panel>();
        track.Anchor(0.05f, 0.95f, 0.05f, 0.15f);
        track.Add(out Panel fill).Anchor(0f, 0f, 0f, 1f).Finish();
        fill.image.color = track.style.toggleOnColor;
        bar.CloseStyle();
        bar.Add(out top).Alignment(TextAlignmentOptions.MidlineLeft).Anchor(textLeft, 1f, 0.55f, 1f).Finish();
        bar.Add(out bottom).Alignment(TextAlignmentOptions.MidlineLeft).Anchor(textLeft, 1f, 0.15f, 0.55f).Finish();
        bar.OnClick(openWindow);
        bar.OnHoverOver(() => Backbone.instance.gameUI.tooltip.SetTooltipNow(tooltipText(), bar, false));
        bar.OnHoverOut(() => Backbone.instance.gameUI.tooltip.HideTooltip(bar));
        return fill;
    }

    // Fills a gauge's track to the given part of its length.
    internal static void ShowProgress(Panel fill, float progress) {
        fill.rectTransform.anchorMax = new Vector2(progress, 1f);
        fill.rectTransform.sizeDelta = Vector2.zero;
    }

    public ResearchBar SetPointType(PointType pointType) {
        this.pointType = pointType;
        SoundId(pointType.ToString().ToLowerInvariant() + "_bar");
        return this;
    }

    /// <summary>
    /// Takes what is being researched and how far it has got from the model; called once the
    /// model is shown in the game UI.
    /// </summary>
    public void Init() {
        PointType type = pointType;
        ModelThread.Do(() => {
            Model m = ModelThread.model;
            if (m == null) {
                return;
            }
            ObjectSpec spec = m.playerData.unlockableManager.GetCurrentResearch(type);
            float p = m.playerData.unlockableManager.GetCurrentProgress(type);
            RenderThread.Do(() => {
                if (spec != null) {
                    SetModel(spec);
                    SetProgress(p);
                }
                else {
                    NothingResearching();
                }
            });
        });
    }

    public void SetModel(ObjectSpec spec) {
        model.gameObject.SetActive(true);
        model.Model(spec);
        researchName = SS.Get(spec.GetModifiedId());
        label.Text(researchName);
    }

    public void SetProgress(float progress) {
        this.progress = Mathf.Clamp01(progress);
        ShowProgress(fill, this.progress);
    }

    public void NothingResearching() {
        model.gameObject.SetActive(false);
        researchName = null;
        label.Text(SS.Get("nothingResearching"));
        SetProgress(0f);
    }

    // The points earned a day.
    public void SetIncome(int perDay) {
        income.Text(SS.Get("pointsPerDay", perDay.ToStringWithSign() + Utility.PointSprite(pointType)));
    }

    void OpenWindow() {
        ResearchWindow window;
        if (Backbone.instance.gameUI.researchWindowByPointType.TryGetValue(pointType, out window)) {
            window.Open(false);
        }
    }

    string TooltipText() {
        return researchName == null ? SS.Get("nothingResearching")
            : SS.Get("researchingTooltip", researchName, Mathf.RoundToInt(progress * 100f));
    }
}
