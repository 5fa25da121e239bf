/*
 * A centred prestige window whose body switches between a tabbed normal view and a rank-up view.
 * The normal view has an overview tab with the current and next rank, plus a recent-thoughts tab.
 * Open slides and fades the window in. When the window is not initialised, Open enters the rank-up
 * view for a forced pause or the normal view otherwise, then refreshes the current and next rank
 * through ModelThread.Do. CloseFinal clears initialised so the next Open rebuilds. FinishedRankUp
 * closes the window that way, restores the dismiss button and clears the model's forced pause.
 */
using UnityEngine;

public class PrestigeWindow : Layout
{
	private bool initialised = false;
	private bool forcedPause = false;

	private Spacer normalStuff;
	private Tabs tabs;

	private RecentThoughts recentThoughts;

	private Spacer overview;
	private CurrentRank currentRank;
	private NextRank nextRank;

	private RankUp rankUp;

	private TitleBar titleBar;

	public override void CreateUI()
	{
		base.CreateUI();

		Anchor(UIAnchor.Centre);
		Pivot(BasicPivot.Centre);
		ScaleBy(UIKit.ScaleType.ScreenHeight);

		Vertical().Width(880f);

		OpenStyle(StyleSheet.WindowTopLine).Add<BackgroundImage>().FixedHeight(2f).Anchor(UIAnchor.BottomLeft).Finish().CloseStyle().
		OpenStyle(StyleSheet.TitleBar).Add(out titleBar).Text(SS.Get("prestigeTitleBar")).OnDismiss(DismissPressed).Height(73).Finish().CloseStyle().
		OpenStyle(StyleSheet.ResearchWindowBackground).Add<BackgroundImage>().Height(700).
		Add(out normalStuff).Anchor(UIAnchor.BottomCenter).Add(out recentThoughts).Anchor(0f, 1f, 0f, 0.94f).Finish()
			.Add(out overview).Anchor(0f, 1f, 0f, 0.94f)
				.Add(out currentRank).Anchor(0f, 1f, 0.56f, 1f).Finish()
				.Add(out nextRank).Anchor(0f, 1f, 0f, 0.56f).Finish()
			.Finish()
			.Add(out tabs).Horizontal().Spacing(1).Pivot(0.5f, 1f).Anchor(UIAnchor.BottomLeft).Height(43f).Finish()
			.Finish().
			Add(out rankUp).Anchor(0f, 1f, 0f, 1f).Finish()
		.Finish().CloseStyle();

		rankUp.gameObject.SetActive(false);
		recentThoughts.gameObject.SetActive(false);
		overview.gameObject.SetActive(false);

		OpenStyle(StyleSheet.WindowTabs);
		tabs.AddTextTab(SS.Get("overview"), overview.rectTransform).AddTextTab(SS.Get("recentThoughts"), recentThoughts.rectTransform);
		CloseStyle();
		tabs.SelectTab(0);
	}

	public override void Style()
	{
		base.Style();
	}

	public void UpdateValues()
	{
		// Refreshes are skipped while the window is inactive or the model thread is paused, and
		// they run only for panels that are active. nextRank is refreshed only by Populate.
		if(gameObject.activeSelf && !ModelThread.IsPaused())
        {
			if(recentThoughts.gameObject.activeSelf)
            {
				ModelThread.Do(() =>
				{
					recentThoughts.UpdateValuesModelThread();
				});
			}

			if(currentRank.gameObject.activeSelf)
			{
				ModelThread.Do(() =>
				{
					currentRank.UpdateValuesModelThread();
				});
			}
		}
	}

	public void Open(bool forcedPause)
	{
		// If the window is already open and this is not a new forced open, it only tweens back to
		// the origin and returns. A forced open over an already forced window counts as plain, so
		// sounds and repopulation are skipped.
		if(gameObject.activeSelf && (!forcedPause || this.forcedPause))
        {
			Go.to(rectTransform, 0.4f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(0f, 0f), false).setEaseType(GoEaseType.QuadOut));
			return;
		}
        else
        {
			// A forced open over an unforced window clears initialised, so the rank-up view is
			// built below.
			if(forcedPause && !this.forcedPause)
            {
				initialised = false;
			}

			rectTransform.anchoredPosition = Vector2.zero;
            Go.from(rectTransform, 0.4f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(0f, -UIKit.ScaleYDimension(300f)), true).setEaseType(GoEaseType.QuadOut));

            UITransitions.FadeIn(gameObject, 0.4f);
        }

        SingletonPrefab<Backbone>.instance.gameUI.buildWindow.DeselectAllTools(); // Necessary to prevent the join/leave area creation tool from blocking people from seeing the window.

		if(!initialised)
        {
			if(forcedPause)
            {
				RankUp();
				SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("prestige_window_ready_to_rank_up"));
			}
			else
			{
				normalStuff.gameObject.SetActive(true);
				rankUp.gameObject.SetActive(false);
			}

			Populate();
			initialised = true;
		}

		ModelThread.Do(() =>
		{
			recentThoughts.UpdateValuesModelThread();
		});

		SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("prestige_window_open"));

		// This is stored last so the checks above compare against the mode of the previous open.
		this.forcedPause = forcedPause;
	}

	private void Populate()
	{
		ModelThread.Do(() =>
		{
			currentRank.UpdateValuesModelThread();
			nextRank.UpdateValuesModelThread();
		});
	}

	internal void DismissPressed()
	{
		// While the rank-up view shows its newly available list, dismissing finishes the rank-up
		// instead of only closing the window.
		if(rankUp.gameObject.activeSelf && rankUp.newlyAvailablescrollView.gameObject.activeSelf)
		{
			FinishedRankUp();
		}
		else
		{
			Close();
		}
	}

	internal void Close()
	{
		UITransitions.FadeOut(gameObject);
		recentThoughts.OnDismiss();
	}

	/// <summary>
	/// Used when it is forced open, and done forcibly.
	/// </summary>
	internal void CloseFinal()
	{
		initialised = false;
		Close();
	}

	internal void RankUp()
	{
		normalStuff.gameObject.SetActive(false);
		rankUp.gameObject.SetActive(true);
		// The newly available list starts hidden. DismissPressed treats it being active as the
		// sign that the rank-up can be finished.
		rankUp.newlyAvailablescrollView.gameObject.SetActive(false);

		ModelThread.Do(() =>
		{
			rankUp.UpdateValuesModelThread();
		});
	}

	internal void FinishedRankUp()
	{
		CloseFinal();
		titleBar.ShowDismiss(true);
		ModelThread.Do(() =>
		{
			ModelThread.model.dateAndTimeData.ClearForcedPause();
		});
	}

	internal void DisableDismiss()
	{
		titleBar.ShowDismiss(false);
	}
}
