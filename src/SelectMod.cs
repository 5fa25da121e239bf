/*
 * Builds and runs the mod manager screen: a scrolling list of non-official mods on the left, a
 * detail panel on the right, an all-mods checkbox row and an optional reload button. Load
 * refreshes the all-mods box and starts DisplayMods, which places one pooled ModItem row per
 * frame. Dismiss stops that coroutine, returns the rows to the pool and clears the panel. The
 * table rows and currentModInfoInOrder follow the same order so drag-and-drop can move both. The
 * ghost dragItem follows the cursor, dragLine marks the drop slot, and the resulting order is sent
 * to ModManagerTab.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SelectMod : UIObject {
	private ObjectPoolContainer modItemPool;
	public Layout table;
	private List<ModItem> currentModItems;
	private List<ModInfo> currentModInfoInOrder;
	private AllModsButton allModsButton;

	private ScrollViewWrapperPanel modList;

	private ToggleGroup toggleGroup;

	private ModInfoPanel infoPanel;

	private Vector3 grabPosition;

	private ModItem dragItem;

	private BackgroundImage dragLine;

	private ModInfo dragModInfo;

	private ModItem originalModItem;

	private FlatTextButton reloadModsButton;

	/// <summary>
	/// Counts the title, subtitle and all-mods rows that sit in the table ahead of the mod rows. It
	/// converts between table sibling indices and positions in currentModInfoInOrder.
	/// </summary>
	private int nUIItemsAboveMainList = 3;

	/// <summary>
	/// Scaled when used and subtracted from the cursor's depth below the table, so slot counting
	/// starts at the first mod row.
	/// </summary>
	private float combinedHeightOfItemsAtTop = 210;

	public override void CreateUI ()
	{
		this.AddComponent<ToggleGroup>(out toggleGroup);

		this.Add(out modItemPool)
			.SetCreateMethod(CreateModItem)
			.Finish();

		currentModItems = new List<ModItem>();
		currentModInfoInOrder = new List<ModInfo>();

		this.OpenStyle(StyleSheet.DarkerBackground)
			.Add(out modList)
			.AddScrollBar(18)
			.Anchor(0, 0.66f, 0, 1)
			.Finish()
			.CloseStyle();

		this.Add(out table)
			.Vertical()
			.Spacing(2)
			.Padding(20f, 38f, 20f, 20f)
			.Anchor(UIAnchor.YScaleToParentWidthXCenterAnchorOnly)
			.Finish();

		modList.SetScrollableArea(table.rectTransform);
		// Min-size fitting sizes the table to its rows so the scroll area matches the list.
		table.contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.MinSize;

		OpenStyle(StyleSheet.SaveLoadTitle);
		table.Add<TextWrapper>()
			.Text(SS.Get("selectMod"))
			.Alignment(TMPro.TextAlignmentOptions.Midline)
			.Margin(0, 0, 0, 17)
			.Height(70, false)
			.Finish();
		CloseStyle();

		table.Add<TextWrapper>()
			.Text(SS.Get("selectModUnderslung"))
			.Alignment(TMPro.TextAlignmentOptions.Midline)
			.Margin(0, 0, 0, 16)
			.Height(39, false)
			.Finish();

		// The all-mods row is added only when some mod is installed.
		if (ModInfo.IsAnyModsInstalled()) {
			OpenStyle(StyleSheet.ModItem);
			table.Add(out allModsButton)
				.SetParent(this)
				.Anchor(.5f, .5f, 1f, 1f)
				.Finish();
			CloseStyle();
		}

		this.OpenStyle(StyleSheet.DarkerBackground)
			.Add(out this.infoPanel)
			.Anchor(0.661f, 1f, 0f, 1f)
			.Finish()
			.CloseStyle();

		// The ghost's width is 66% of the screen width left after the tab's 373-unit offset, minus
		// 58 scaled units; the table's side padding is 20 + 38.
		this.Add(out dragItem)
			.SetInteractable(false)
			.FixedWidth(0.66f * (UIKit.screenWidth - UIKit.ScaleXDimension(373f)) - UIKit.ScaleXDimension(58f))
			.Height(50f, false)
			.Anchor(UIAnchor.CenterLeft, false)
			.Finish();
		this.dragItem.canvasGroup.alpha = 0.5f;
		this.dragItem.gameObject.SetActive(false);

		OpenStyle(StyleSheet.DragLine);
		// The marker sits inside the table, so its sibling index places it between rows.
		table.Add(out this.dragLine)
			.FixedHeight(3f)
			.Finish();
		CloseStyle();
		this.dragLine.gameObject.SetActive(false);
		this.dragLine.name = "dragLine";

		this.OpenStyle(StyleSheet.UploadToWorkshop)
			.Add(out reloadModsButton)
			.Text(SS.Get("reloadMods"))
			.OnClick(ReloadMods)
			.Anchor(0f, 0.66f, 0f, 0.08f)
			.Finish()
			.CloseStyle();
		SetReloadButtonVisibility(GlobalSave.instance.GetGenericSetting<string>("reloadModsButton", "hiddenUnlessSettingsChange") == "alwaysVisible");
	}

	internal void UpdateAllModsButtonLoad () {
		// The flag becomes true if any non-official mod is disabled, so the all-mods box is ticked
		// only when every listed mod is enabled.
		bool disabled = false;
		// Only care about non-official content atm, as that's all we display
		foreach (var modInfo in ModInfo.StaticModList) {
			if (!modInfo.officialContent) {
				disabled = disabled || modInfo.disabled;
			}
		}
		if (allModsButton != null) {
			allModsButton.SetCheckBoxValue(!disabled);
		}
	}

	// This is called by the updating from within the mod manager
	internal void UpdateAllModsButton () {
		bool disabled = false;
		foreach (var modItem in currentModItems) {
			// The same rule as above, but read from the rows' current checkboxes instead of the
			// saved mod state.
			disabled = disabled || !modItem.IsChecked();
		}
		if (allModsButton != null) {
			allModsButton.SetCheckBoxValue(!disabled);
		}
	}

	internal void SetAllModsEnabled (bool value) {
		foreach (var modItem in currentModItems) {
			modItem.SetModEnabledExternal(value);
		}
	}

	public override void Style () {
	}

	private ModItem CreateModItem () {
		OpenStyle(StyleSheet.GameUI);
		OpenStyle(StyleSheet.ModItem);
		ModItem ret;
		table.Add(out ret)
			.SetParent(this)
			.SetToggleGroup(toggleGroup)
			.Finish();
		CloseStyle();
		CloseStyle();

		return ret;
	}

	public void Load () {
		UpdateAllModsButtonLoad();
		StartCoroutine("DisplayMods");
		SetReloadButtonVisibility(GlobalSave.instance.GetGenericSetting<string>("reloadModsButton", "hiddenUnlessSettingsChange") == "alwaysVisible");
	}

	private IEnumerator DisplayMods() {
		// Reads StaticModList from the end, skips official content and yields after each row.
		// currentModItems and currentModInfoInOrder grow in step, index for index.
		foreach (var info in Enumerable.Reverse(ModInfo.StaticModList)) {
			if (!info.officialContent) {
				ModItem modItem = modItemPool.GetInstance<ModItem>();
				
				modItem.isOn = false;
				// Re-parenting places the row as the table's last child, after the header rows.
				modItem.rectTransform.SetParent(table.rectTransform);
				currentModItems.Add(modItem);
				currentModInfoInOrder.Add(info);
				modItem.SetModInfo(info);
				yield return null;
			}
		}

		// Scroll speed is 3.3% of the taller of content and viewport, rounded, then capped by
		// maxModManagerScrollSpeed. For example, a 1200-unit table gives 0.033 × 1200 = 39.6,
		// which rounds to 40.
		modList.SetScrollSpeed(Mathf.Min(Mathf.RoundToInt(Mathf.Max(table.rectTransform.rect.size.y, modList.rectTransform.rect.size.y) * 0.033f), Parameters.values.maxModManagerScrollSpeed));

		yield break;
	}

	public override void Dismiss () {
		// Stopping the coroutine first keeps it from adding rows after the lists are cleared.
		base.StopCoroutine("DisplayMods");
		foreach (var item in currentModItems) {
			modItemPool.ReturnToPool(item);
		}
		currentModItems.Clear();
		currentModInfoInOrder.Clear();
		infoPanel.CleanUp();
	}

	internal void ShowModInfo (ModInfo modInfo) {
		infoPanel.ShowModInfo(modInfo);
	}

	public void CreateDragItemAtCursor (ModItem modItem, ModInfo modInfo, Vector2 startDragPosition) {
		originalModItem = modItem;
		dragModInfo = modInfo;
		dragItem.SetModInfo(modInfo);
		dragItem.rectTransform.anchoredPosition = startDragPosition;
		dragItem.gameObject.SetActive(true);

		dragLine.gameObject.SetActive(true);
		// The marker starts at a sibling index equal to the mod's loadOrder.
		dragLine.rectTransform.SetSiblingIndex(modInfo.loadOrder);
	}

	public void UpdateDragItem (Vector2 delta, Vector2 mousePosition) {
		dragItem.rectTransform.anchoredPosition = Utility.Round(dragItem.rectTransform.anchoredPosition + delta);

		// tempY is how far the cursor lies below the table's screen position, minus the scaled
		// header height. Each slot is a scaled 50 plus 2 spacing. Example at scale 1: tempY 120
		// gives ceil(120 / 52) = 3, so index 6. A cursor above the first row still gives index 3.
		float tempY = -(mousePosition - table.rectTransform.GetPositionInScreenSpace(UIKit.uiCanvas.worldCamera)).y - UIKit.ScaleYDimension(combinedHeightOfItemsAtTop);
		int index = Mathf.Max(nUIItemsAboveMainList, Mathf.CeilToInt(tempY/(UIKit.ScaleYDimension(50f) + 2f)) + nUIItemsAboveMainList);

		dragLine.rectTransform.SetSiblingIndex(index);
	}

	public void GetRidOfDragItem () {
		// The line moves to the end before the row's index is read, so it no longer counts.
		// Removing the row shifts later children up by one. Example: row at 4, line at 7, so the
		// row moves to 6; minus 3 header items, the list entry moves from position 1 to 3.
		int newProposedLoadOrder = dragLine.rectTransform.GetSiblingIndex();
		dragLine.rectTransform.SetAsLastSibling();
		int oldLoadOrder = this.originalModItem.rectTransform.GetSiblingIndex();
		if (oldLoadOrder < newProposedLoadOrder) {
			newProposedLoadOrder--;
		}
		originalModItem.rectTransform.SetSiblingIndex(newProposedLoadOrder);

		// Max(0, …) keeps an index that falls within the header inside the list.
		newProposedLoadOrder = Mathf.Max(0, newProposedLoadOrder - nUIItemsAboveMainList);
		oldLoadOrder = Mathf.Max(0, oldLoadOrder - nUIItemsAboveMainList);

		currentModInfoInOrder.RemoveAt(oldLoadOrder);
		currentModInfoInOrder.Insert(newProposedLoadOrder, dragModInfo);
		SingletonPrefab<Backbone>.instance.mainMenu.modManagerTab.ModLoadOrderUpdated(currentModInfoInOrder);

		this.dragItem.gameObject.SetActive(false);
		this.dragLine.gameObject.SetActive(false);
	}

	public void SetReloadButtonVisibility (bool value) {
		this.reloadModsButton.gameObject.SetActive(value);
		if (value) {
			// This lifts the list's bottom edge to 8.2% of the height, clearing the button
			// anchored across the bottom 8%.
			modList.Anchor(0, 0.66f, 0.082f, 1);
		} else {
			modList.Anchor(0, 0.66f, 0f, 1);
		}
	}

	private void ReloadMods () {
		// The flag is raised only while ReturnClick runs, so ReturnCheck sees the press even with
		// no pending changes.
		SingletonPrefab<Backbone>.instance.mainMenu.modManagerTab.reloadButtonPressed = true;
		SingletonPrefab<Backbone>.instance.mainMenu.ReturnClick();
		SingletonPrefab<Backbone>.instance.mainMenu.modManagerTab.reloadButtonPressed = false;
	}
}
