using TMPro;
using UnityEngine;

/// <summary>
/// The game bar's prestige gauge: the rank, the prestige rating and how far it has got towards
/// the next rank. Clicking it opens the prestige window.
/// </summary>
public class PrestigeBar : BasicButton {
    Panel fill;
    TextWrapper rankText;
    TextWrapper ratingText;
    int rating, nextRankAt, rankNumber;

    public override void CreateUI() {
        base.CreateUI();
        SoundId("prestige_bar");
        Add<ImageWrapper>().Image("prestige", 0.5f, false).Anchor(0f, 0.25f, 0.15f, 1f).Finish();
        OpenStyle(StyleSheet.TaskProgressBar);
        var track = Add<Panel>();
        track.Anchor(0.05f, 0.95f, 0.05f, 0.15f);
        track.Add(out fill).Anchor(0f, 0f, 0f, 1f).Finish();
        fill.image.color = track.style.toggleOnColor;
        CloseStyle();
        Add(out rankText).Alignment(TextAlignmentOptions.MidlineLeft).Anchor(0.27f, 1f, 0.55f, 1f).Finish();
        Add(out ratingText).Alignment(TextAlignmentOptions.MidlineLeft).Anchor(0.27f, 1f, 0.15f, 0.55f).Finish();
        OnClick(OpenWindow);
        OnHoverOver(ShowTooltip);
        OnHoverOut(HideTooltip);
        SetIncome(0, 0, 0);
    }

    public override void Style() {
        base.Style();
    }

    /// <summary>
    /// The prestige rating, the rating of the next rank (0 at the top rank) and the rank's index.
    /// </summary>
    public void SetIncome(int rating, int nextRankAt, int rankNumber) {
        this.rating = rating;
        this.nextRankAt = nextRankAt;
        this.rankNumber = rankNumber;
        rankText.Text(SS.Get("rankX", rankNumber + 1));
        ratingText.Text(nextRankAt > 0 ? "{0} / {1}".Insert(rating, nextRankAt) : rating.ToString());
        float progress = nextRankAt > 0 ? Mathf.Clamp01((float)rating / nextRankAt) : 1f;
        fill.rectTransform.anchorMax = new Vector2(progress, 1f);
        fill.rectTransform.sizeDelta = Vector2.zero;
    }

    void OpenWindow() {
        Backbone.instance.gameUI.prestigeWindow.Open(false);
    }

    void ShowTooltip() {
        string text = nextRankAt > 0 ? SS.Get("prestigeBarTooltip", rating, nextRankAt, rankNumber + 2) : SS.Get("prestigeBarTooltipMaxRank", rating);
        Backbone.instance.gameUI.tooltip.SetTooltipNow(text, this, false);
    }

    void HideTooltip() {
        Backbone.instance.gameUI.tooltip.HideTooltip(this);
    }
}
