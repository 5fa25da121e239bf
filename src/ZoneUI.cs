/*
 * Shows the zone tool panel: pooled zone toggles, a create-new row kept at the bottom, and a back
 * button that leaves the tool. Populate builds the toggles from the model's zones the first time;
 * later calls only re-select the current zone. Selecting a staff member or assigning them to a
 * zone refreshes every row's staff grid. Model changes run on the model thread and UI updates come
 * back on the render thread. The list shrinks when the grids need many rows in total.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ZoneUI : UIObject
{
	const int MaxZoneButtons = 20;
	/// <summary>
	/// Fourteen rows fit at full scale; see UpdateScale.
	/// </summary>
	const int MaxZoneButtonsNoScale = MaxZoneButtons - 6;

	ObjectPoolContainer zoneButtonPool;
	ToggleGroup toolGroup;
	Layout buttonLayout;
	List<ZoneToggle> currentZoneButtons = new List<ZoneToggle>();
	ZoneToggle createNewZoneButton;
	Zone currentZone;
	public ObjectData currentStaff;

	public override void CreateUI ()
	{
		ScaleBy(UIKit.ScaleType.ScreenHeight);
		Anchor(UIAnchor.StretchAll).Pivot(UIAnchor.UpperLeft).Offset(30f, 30f, 30f, 30f);
		toolGroup = gameObject.AddComponent<ToggleGroup>();
		// With allowSwitchOff false, the group keeps one zone toggle on.
		toolGroup.allowSwitchOff = false;
		Add(out zoneButtonPool)
			.SetCreateMethod(CreateButton)
			.Finish();
		OpenStyle(StyleSheet.BuildWindow)
		.Add(out buttonLayout)
			.Vertical()
			.Spacing(1)
			.DisableChildForceExpandWidth()
			.DisableChildForceExpandHeight()
			.Anchor(UIAnchor.UpperLeft)
			.Finish()
		.CloseStyle()
		.OpenStyle(StyleSheet.ExitFromZoneTool)
		.Add<FlatImageTextButton>()
			.Image("left_chevron", 0.5f)
			.Text(SS.Get("backOutOfZoneTool"))
			.OnClick(ExitZoneUI)
			.Anchor(UIAnchor.LowerLeft)
			.Pivot(UIAnchor.LowerLeft)
			.Width(220)
			.Height(65f)
			.Finish()
		.CloseStyle();
		buttonLayout.contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
		gameObject.SetActive(false);
	}

	public override void Style ()
	{
	}

	internal void SetCurrentZoneUI(int zoneId)
	{
		ModelThread.Do(()=>{
			var zone = ModelThread.model.playerData.zoneManager.GetZone(zoneId);
			if (zone == null) {
				return;
			}
			RenderThread.Do(()=>{
				currentZone = zone;
				ZoneTool.instance.SetCurrentZone(currentZone);
			});
		});
	}

	public void AssignCurrentStaffToZone(int zoneId)
	{
		// The staff is captured now, so if currentStaff changes before the model thread runs, the
		// same staff is still the one assigned.
		ObjectData cachedStaffObject = currentStaff;
		ModelThread.Do(()=>{
			var currentZone = ModelThread.model.playerData.zoneManager.GetZone(zoneId);
			if (currentZone == null) {
				return;
			}
			cachedStaffObject.staff.currentZone = currentZone.uid;
			// The staff goes to the end of the zone's order; if lastZoneOrder is 4, the staff gets
			// 5 and the zone's counter becomes 5.
			cachedStaffObject.staff.zoneOrder = currentZone.lastZoneOrder + 1;
			currentZone.lastZoneOrder += 1;

			RenderThread.Do(()=>{
				UpdateStaffGrids();
			});
		});
	}

	internal void SetCurrentZoneFirst(Zone zone)
	{
		currentZone = zone;
	}

	internal void SetStaff(ObjectData staffObject)
	{
		currentStaff = staffObject;
		UpdateStaffGrids();
	}

	internal void CreateNewToggle(ZoneButtonData zD)
	{
		ZoneToggle zButton = zoneButtonPool.GetInstance<ZoneToggle>();
		zButton.rectTransform.SetParent(buttonLayout.rectTransform);
		zButton.rectTransform.localScale = Vector3.one;
		zButton.SetZone(this, zD);
		currentZoneButtons.Add(zButton);
		zButton.SetOn();

		ShowHideCreateButton();
		UpdateStaffGrids();
	}

	internal void RemoveZoneButton(ZoneToggle zoneToggle)
	{
		bool onEverywhereZone = false;
		// Set when the removed toggle belongs to the current zone. Each everywhere-zone toggle is
		// then flipped, and the grids are refreshed.
		if (zoneToggle.IsThisZone(currentZone)) {
			onEverywhereZone = true;
		}
		zoneButtonPool.ReturnToPool(zoneToggle);
		currentZoneButtons.Remove(zoneToggle);
		if (onEverywhereZone) {
			foreach(ZoneToggle button in currentZoneButtons) {
				if (button.IsEverywhereZone()) {
					button.SetOn();
					UpdateStaffGrids();
				}
			}
		} else {
			UpdateStaffGrids();
		}
		ShowHideCreateButton();
	}

	ZoneToggle CreateButton()
	{
		OpenStyle(StyleSheet.GameUI);
		OpenStyle(StyleSheet.BuildWindow);
		OpenStyle(StyleSheet.ZoneButton);
		ZoneToggle newZone;
		buttonLayout
			.Add(out newZone)
				.SetToggleGroup(toolGroup)
				.Finish();

		CloseStyle();
		CloseStyle();
		CloseStyle();

		return newZone;
	}

	public void Populate()
	{
		if (currentZoneButtons.Count > 0) {
			foreach(ZoneToggle zButton in currentZoneButtons) {
				if (zButton.IsThisZone(currentZone)) {
					zButton.SetOn();
				}
			}
			UpdateStaffGrids();
			return;
		}
		ModelThread.Do(()=>{
			var zoneData = new List<ZoneButtonData>();
			foreach(Zone z in ModelThread.model.playerData.zoneManager.GetZones()) {
				zoneData.Add(new ZoneButtonData(z));
			}
			RenderThread.Do(()=>{
				// The create-new row is taken first, so it sits at index 0 of currentZoneButtons.
				var zButton = zoneButtonPool.GetInstance<ZoneToggle>();
				zButton.rectTransform.SetParent(buttonLayout.rectTransform);
				zButton.SetCreateNewZone(this);
				currentZoneButtons.Add(zButton);
				createNewZoneButton = zButton;
				foreach(var z in zoneData) {
					zButton = zoneButtonPool.GetInstance<ZoneToggle>();
					zButton.rectTransform.SetParent(buttonLayout.rectTransform);
					zButton.SetZone(this, z);
					currentZoneButtons.Add(zButton);
					if (zButton.IsThisZone(currentZone)) {
						zButton.SetOn();
					}
				}
				ShowHideCreateButton();
				UpdateStaffGrids();
			});
		});
	}

	void ShowHideCreateButton()
	{
		// The count includes the create row, so the create button hides once there are 22 or more
		// entries, that is, more than 20 zones.
		if (currentZoneButtons.Count > MaxZoneButtons+1) {
			createNewZoneButton.rectTransform.gameObject.SetActive(false);
		} else {
			// Moving the create row to the last sibling keeps it below toggles added later.
			createNewZoneButton.rectTransform.SetAsLastSibling();
			createNewZoneButton.rectTransform.gameObject.SetActive(true);
		}
	}

	void UpdateScale()
	{
		float currentStaffCount = 0;
		foreach(ZoneToggle zt in currentZoneButtons) {
			currentStaffCount += zt.GetRows();
		}
		// Rows are summed over all toggles, including the create row's 1. With 28 rows the scale
		// is 14 / 28 = 0.5; with 10 rows, 1.4 is clamped to 1. An empty list gives 14 / 0, which
		// is infinity, clamped to 1. The z scale stays 1.
		float scaleStaffSize = Mathf.Clamp(MaxZoneButtonsNoScale/currentStaffCount, 0.5f, 1.0f);
		buttonLayout.rectTransform.localScale = (Vector3.one * scaleStaffSize).SetZ(1.0f);
	}

	void UpdateStaffGrids()
	{
		foreach(ZoneToggle zButton in currentZoneButtons) {
			zButton.UpdateStaff(currentStaff);
		}
		// Must be done after all UpdateStaff
		ModelThread.Do(()=>{
			RenderThread.Do(()=>{
				UpdateScale();
			});
		});
	}

	void ExitZoneUI()
	{
		Backbone.instance.control.currentTool = NoTool.instance;
	}

	public class ZoneButtonData{
		public int uid;
		public string name;
		public Color color;
		public bool isEditable;

		public ZoneButtonData(Zone z)
		{
			uid = z.uid;
			name = z.name;
			color = z.GetColor();
			isEditable = z.isEditable;
		}
	}
}
