using TMPro;
using UnityEngine;

/// <summary>
/// The top of the prestige window's overview: the current rank on its cube and the prestige
/// rating against the rating that the next rank needs.
/// </summary>
public class CurrentRank : BackgroundImage
{
	private TextWrapperPanel rank;
	private TextWrapper rating;

	public override void CreateUI()
	{
		base.CreateUI();

		OpenStyle(StyleSheet.RankText)
			.Add(out rank).Alignment(TextAlignmentOptions.Midline).BackgroundImage("rank_cube").PreserveAspectRatio().Anchor(0.3f, 0.7f, 0.3f, 0.95f).Finish()
		.CloseStyle()
		.OpenStyle(StyleSheet.RatingText)
			.Add(out rating).Alignment(TextAlignmentOptions.Midline).Anchor(0.25f, 0.75f, 0.05f, 0.25f).Finish()
		.CloseStyle();
	}

	/// <summary>
	/// Reads the rank and rating on the model thread and shows them on the render thread. At the
	/// top rank there is no next threshold, so only the rating is shown.
	/// </summary>
	internal void UpdateValuesModelThread()
	{
		var resources = ModelThread.model.playerData.resources;
		Rank currentRank = resources.GetCurrentRank();
		int rankNumber = currentRank.rankNumber;
		int ratingNumber = resources.GetCurrentPrestigeRating();
		string prestigeSprite = Utility.TextSprite("prestige", 0.9f, true);
		string ratingText = resources.IsAtMaxRank()
			? "{0}{1}".Insert(ratingNumber, prestigeSprite)
			: "{0}/{1}{2}".Insert(ratingNumber, currentRank.nextRankAt, prestigeSprite);

		RenderThread.Do(() =>
		{
			rank.Text(rankNumber.ToString());
			rating.Text(ratingText);
		});
	}
}
