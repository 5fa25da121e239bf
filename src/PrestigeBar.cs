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
        fill = ResearchBar.AddGauge(this, 0.27f, out rankText, out ratingText, OpenWindow, TooltipText);
        SetIncome(0, 0, 0);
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
        ResearchBar.ShowProgress(fill, nextRankAt > 0 ? Mathf.Clamp01((float)rating / nextRankAt) : 1f);
    }

    void OpenWindow() {
        Backbone.instance.gameUI.prestigeWindow.Open(false);
    }

    string TooltipText() {
        return nextRankAt > 0 ? SS.Get("prestigeBarTooltip", rating, nextRankAt, rankNumber + 2) : SS.Get("prestigeBarTooltipMaxRank", rating);
    }
}
