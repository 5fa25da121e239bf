/*
 * Builds a scrollable panel that lists the objects unlocked or available at the player's next
 * rank. UpdateValuesModelThread reads the current rank from ModelThread.model and either rebuilds
 * the list or, at the top ranks, empties it. A rebuild gathers two spec lists first. Then, inside
 * RenderThread.Do, it returns every pooled entry, lays out the heading and grid again, and adds
 * one pooled ModelTextWrapper per spec. New pool entries come from CreateModelText, which adds
 * each one as a child of availableGrid.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NextRank : BackgroundImage
{
	private ObjectPoolContainer modelTextPool;

	private ScrollViewWrapper scrollView;
	private OnceLayout onceLayout;
	private OnceGridLayout availableGrid;

	private TextWrapper availableAtNextRank;

	public override void CreateUI()
	{
		base.CreateUI();

		// CreateModelText uses availableGrid, so no instance may be requested from the pool before
		// the chain below assigns the grid.
		Add(out modelTextPool).SetCreateMethod(CreateModelText).Finish();

		OpenStyle(StyleSheet.WindowTopLine).Add<BackgroundImage>().FixedHeight(2f).Anchor(UIAnchor.BottomLeft).Finish().CloseStyle()
			.OpenStyle(StyleSheet.RankUpScrollBar).Add(out scrollView).AddScrollBar(14f).SetMovementType(ScrollRect.MovementType.Clamped).Anchor(0.04f, 1f, 0f, 1f)
				.Add(out onceLayout).Anchor(UIAnchor.BottomCenter)
					.OpenStyle(StyleSheet.AvailableAtNextRank).Add(out availableAtNextRank).Alignment(TextAlignmentOptions.Top).Text(SS.Get("availableAtNextRank")).Margin(0f, 0f, 5f, 0f).Height(50f).Anchor(UIAnchor.BottomLeft).Offset(-30f, 0f, 0f, 0f).Pivot(BasicPivot.TopLeft).Finish().CloseStyle()
					.Add(out availableGrid).CellSize(90, 88).Columns(9).Finish()
				.Finish().Finish().Finish().CloseStyle();
		// The scroll view scrolls the whole onceLayout, which holds both the heading and the grid.
		scrollView.SetScrollableArea(onceLayout.rectTransform);
		availableGrid.contentSizeFitter.enabled = false;
	}

	public override void Style()
	{
		OpenStyle(StyleSheet.AvailableAtNextRank);

		base.Style();

		CloseStyle();
	}

	private ModelTextWrapper CreateModelText()
	{
		// Both styles are opened before the wrapper is added so that it picks them up, and they
		// are closed in reverse order afterwards.
		OpenStyle(StyleSheet.GameUI);
		OpenStyle(StyleSheet.NewlyAvailableItems);

		ModelTextWrapper mtw;
		availableGrid.Add(out mtw).Finish();

		CloseStyle();
		CloseStyle();

		mtw.SetMaskable();

		return mtw;
	}

	internal void UpdateValuesModelThread()
	{
		// With maxRank 10, ranks 0 to 8 list the next rank's items. From rank 9 onward the pool is
		// only emptied, so the panel shows no entries.
		if (ModelThread.model.playerData.resources.rankNumber < ModelThread.model.gameParameters.maxRank - 1)
		{
			PopulateNewlyAvailable();
		}
		else
		{
			RenderThread.Do(() => {
				modelTextPool.ReturnAllToPool();
			});
		}
	}

	private void PopulateNewlyAvailable()
	{
		// Both lists are for rank + 1 and differ only in the second argument. The unlocked specs
		// are added to the grid before the available ones.
		var unlockedSpecs = ModelThread.model.playerData.unlockableManager.GetUnlockedOrAvailableAtRank(ModelThread.model.playerData.resources.rankNumber + 1, true, false, false);
		var availableSpecs = ModelThread.model.playerData.unlockableManager.GetUnlockedOrAvailableAtRank(ModelThread.model.playerData.resources.rankNumber + 1, false, false, false);

		RenderThread.Do(() =>
		{
			// Returning every entry first means entries from an earlier rebuild do not stay in the
			// grid.
			modelTextPool.ReturnAllToPool();

			onceLayout.ResetLayout();

			onceLayout.AddUIObject(availableAtNextRank, 50);

			availableGrid.ResetLayout();

			foreach(var spec in unlockedSpecs)
			{
				AddToGrid(spec, availableGrid);
			}

			foreach(var spec in availableSpecs)
			{
				AddToGrid(spec, availableGrid);
			}

			onceLayout.AddUIObject(availableGrid);

			// Scroll speed scales with content height. For example, a layout 1200 units tall gives
			// RoundToInt(39.6) = 40.
			scrollView.SetScrollSpeed(Mathf.RoundToInt(onceLayout.rectTransform.rect.size.y * 0.033f));
		});
	}

	private void AddToGrid(ObjectSpec spec, OnceGridLayout grid)
	{
		var mtw = modelTextPool.GetInstance<ModelTextWrapper>();

		// Must be done before setting text.
		mtw.Model(spec);

		mtw.Text(SS.Get(spec.GetModifiedId()));

		grid.AddUIObject(mtw);
	}
}
