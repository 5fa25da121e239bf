/*
 * Builds one row of the zone list: a toggle with the zone's name, a grid of the staff assigned to
 * that zone, and delete and rename buttons. A row is set up either for an existing zone through
 * SetZone, or as the create-new-zone row through SetCreateNewZone, which uses zoneId -1. Switching
 * the toggle on selects the zone in the owning ZoneUI; for the -1 row, it instead creates a zone
 * on the model thread and asks ZoneUI to add a toggle for it. Model access goes through
 * ModelThread.Do, and UI changes return through RenderThread.Do.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ZoneToggle : Layout
{
	const int MaxColumns = 13;
	FlatTextToggleInputButton zoneToggle;
	Layout buttonLayout;
	FlatImageButton renameButton;
	FlatImageButton deleteButton;
	ObjectGrid staffGrid;
	ZoneUI zoneUI;
	int zoneId;
	/// <summary>
	/// The grid's row count after the last UpdateStaff, read by ZoneUI.UpdateScale.
	/// </summary>
	int currentRows = 1;
	bool isEverywhereZone;

	public override void CreateUI ()
	{
		base.CreateUI();
		Horizontal().Spacing(1).DisableChildForceExpandWidth().FlexibleHeight(1f);
		layoutElement.minHeight = UIKit.ScaleYDimension(65f);
		Add(out zoneToggle)
			.SetOnFinished(FinishRename)
			.Margin(3, 3, 2, 2)
			.OnValueChanged(OnValueChanged)
			.SetOnPointerEnter(OnPointerEnter)
			.SetOnPointerExit(OnPointerExit)
			.Width(220f)
			.Finish();
		Add(out staffGrid)
			.OnHoverOver(HoverOverContents)
			.OnHoverOut(HoverOutContents)
			.OnClick(OnClickContents)
			.Contraint(GridLayoutGroup.Constraint.FixedColumnCount, 1)
			.CellSize(70f, 65f)
			.Finish();
		Add(out buttonLayout)
			.Vertical()
			.Spacing(1)
			.DisableChildForceExpandWidth()
			.Width(32f)
			.Add(out deleteButton)
				.Image("delete", 0.3f)
				.Tooltip("deleteZoneTooltip")
				.OnClick(Delete)
				.Height(32f)
				.Width(32f)
				.Finish()
			.Add(out renameButton)
				.Image("rename", 0.3f)
				.Tooltip("renameZoneTooltip")
				.OnClick(StartRename)
				.Height(32f)
				.Width(32f)
				.Finish()
			.Finish();
	}

	void OnClickContents(ObjectData obj)
	{
		// A null object assigns ZoneUI's current staff to this zone. Clicking the staff already
		// selected centres the camera on them; clicking any other staff selects that one.
		if (obj == null) {
			zoneUI.AssignCurrentStaffToZone(zoneId);
			Backbone.instance.gameUI.tooltip.HideTooltip(this);
			return;
		}
		if (zoneUI.currentStaff != obj) {
			zoneUI.SetStaff(obj);
		} else {
			Backbone.instance.worldCamera.CenterOnObject(obj);
		}
	}

	void HoverOutContents(ObjectData obj)
	{
		if (obj == null) {
			Backbone.instance.gameUI.tooltip.HideTooltip(this);
			Backbone.instance.gameUI.staffTooltip.HideTooltip(null);
			return;
		}
		Backbone.instance.gameUI.staffTooltip.HideTooltip(obj);
		Backbone.instance.gameUI.highlightManager.RemoveHighlight(obj);
	}

	void HoverOverContents(ObjectData obj)
	{
		if (obj == null) {
			Backbone.instance.gameUI.tooltip.SetTooltipNow(SS.Get("clickToAssignStaffToThisZone"), this, true);
			Backbone.instance.gameUI.staffTooltip.HideTooltip(null);
		} else {
			Backbone.instance.gameUI.staffTooltip.SetStaff(obj, obj == zoneUI.currentStaff, true);
			Backbone.instance.gameUI.highlightManager.AddHighlight(obj, 0);
		}
	}

	public override void Style ()
	{
		base.Style();
	}

	public ZoneToggle SetZone(ZoneUI zoneUI, ZoneUI.ZoneButtonData zD)
	{
		this.zoneUI = zoneUI;
		zoneId = zD.uid;
		zoneToggle.Text(zD.name);
		zoneToggle
			.SetFontColorBlock(GetFontColorBlock(zD.color))
			.SetToggleOnFontColor(GetToggleOnFontColor(zD.color))
			.SetHighlightColor(GetToggleHighlightColor(zD.color))
			.SetColorBlock(GetColorBlock(zD.color));
		// A zone that is not editable is treated as the everywhere zone: the player cannot toggle
		// it, it has no delete or rename buttons and shows no on graphic.
		if (!zD.isEditable) {
			isEverywhereZone = true;
			zoneToggle.SetInteractable(false);
			buttonLayout.gameObject.SetActive(false);
			zoneToggle.ShowToggleOnGraphic(false);
		} else {
			isEverywhereZone = false;
			zoneToggle.SetInteractable(true);
			buttonLayout.gameObject.SetActive(true);
			zoneToggle.ShowToggleOnGraphic(true);
		}
		return this;
	}

	internal void SetCreateNewZone(ZoneUI zoneUI)
	{
		this.zoneUI = zoneUI;
		zoneId = -1;
		zoneToggle.Text(SS.Get("createNewZone"));
		buttonLayout.gameObject.SetActive(false);
		staffGrid.gameObject.SetActive(false);
	}

	public void UpdateStaff(ObjectData currentStaff)
	{
		// The create-new row has no staff grid to fill.
		if (zoneId == -1) {
			return;
		}
		ModelThread.Do(()=>{
			var contentsList = new List<ObjectButton.Data>();
			List<ObjectData> results = ModelThread.model.playerData.zoneManager.GetStaffAssignedToZone(zoneId);
			bool currentStaffFound = false;
			foreach(ObjectData obj in results) {
				ObjectButton.Data data = new ObjectButton.Data(obj);
				if (obj == currentStaff) {
					data.highlight = true;
					currentStaffFound = true;
				}
				data.SetManualOrder(obj.staff.zoneOrder);
				contentsList.Add(data);
			}
			// When the current staff is not in this zone, an almost transparent assign entry is
			// appended after the staff entries.
			if (!currentStaffFound) {
				var addElement = new ObjectButton.Data();
				addElement.id = zoneId.ToString();
				addElement.image = "assignZone";
				addElement.manualOrder = 999999999;
				addElement.hideText = true;
				addElement.alpha = 0.01f;
				addElement.imageBlock = new ColorBlock() {
					normalColor = Utility.ColorFromHex(0x65C0FFFF),
					highlightedColor = Utility.ColorFromHex(0xFFAE00FF)
				};
				contentsList.Add(addElement);
			}
			RenderThread.Do(()=>{
				staffGrid.SetObjectsAndNames(contentsList);
				// The grid uses min(count, 13) columns and ceil(count / 13) rows. For example, 15
				// entries give 13 columns and 2 rows, and 3 entries give 3 columns and 1 row.
				staffGrid.Contraint(GridLayoutGroup.Constraint.FixedColumnCount, Mathf.Min(contentsList.Count, MaxColumns));
				currentRows = Mathf.CeilToInt(contentsList.Count / (float)MaxColumns);
			});
		});
	}

	public ZoneToggle SetToggleGroup(ToggleGroup toolGroup)
	{
		zoneToggle.SetToggleGroup(toolGroup);
		return this;
	}

	void Delete()
	{
		ModelThread.Do(()=>{
			ModelThread.model.playerData.zoneManager.RemoveZone(zoneId);
			RenderThread.Do(()=>{
				// Clears the delete button's hover state before the row is handed back to the
				// pool.
				deleteButton.OnPointerExit(null);
				zoneUI.RemoveZoneButton(this);
				Backbone.instance.gameUI.tooltip.HideTooltipAlways();
			});
		});
	}

	void StartRename()
	{
		zoneToggle.SelectInput();
	}

	void FinishRename(string newText)
	{
		zoneToggle.Text(newText);
		ModelThread.Do(()=>{
			ModelThread.model.playerData.zoneManager.GetZone(zoneId).name = newText;
		});
	}

	public static ColorBlock GetFontColorBlock(Color color)
	{
		// The label is fully opaque when normal, and its HSV value is raised by 0.12 when
		// highlighted and by 0.18 when pressed.
		return new ColorBlock() {
			normalColor = color.SetAlpha(1f),
			highlightedColor = color.AddHSV(0,0,0.12f),
			pressedColor = color.AddHSV(0,0,0.18f),
			colorMultiplier = 1f
		};
	}

	internal int GetRows()
	{
		return currentRows;
	}

	public static Color GetToggleOnFontColor(Color color)
	{
		return color.AddHSV(0, 0.1f, 0.1f);
	}

	public static ColorBlock GetColorBlock(Color color)
	{
		// The background is a fixed translucent black when normal or disabled, and is tinted with
		// the zone colour at 40% alpha on highlight and 80% on press.
		return new ColorBlock() {
			normalColor = Utility.ColorFromHex(0x00000077),
			highlightedColor = color.SetAlpha(0.4f),
			pressedColor = color.SetAlpha(0.8f),
			disabledColor = Utility.ColorFromHex(0x00000077),
			colorMultiplier = 1f
		};
	}

	public static Color GetToggleHighlightColor(Color color)
	{
		return color.SetAlpha(0.694f);
	}

	internal void SetOn()
	{
		// This flips the current state, so calling it on a toggle that is already on turns it off.
		if (zoneToggle.isOn) {
			zoneToggle.isOn = false;
		} else {
			zoneToggle.isOn = true;
		}
	}

	void OnValueChanged(bool isOn)
	{
		// Only switching on does anything; switching off is ignored.
		if (isOn) {
			if (zoneId == -1) {
				ModelThread.Do(()=>{
					var zD = new ZoneUI.ZoneButtonData(ModelThread.model.playerData.zoneManager.CreateZone());
					RenderThread.Do(()=>{
						zoneUI.CreateNewToggle(zD);
					});
				});
			} else {
				zoneUI.SetCurrentZoneUI(zoneId);
			}
		}
	}

	void OnPointerEnter()
	{
		// The create row and the everywhere zone get no world highlight on hover.
		if (zoneId == -1 || isEverywhereZone) {
			return;
		}
		ModelThread.Do(()=>{
			var z = ModelThread.model.playerData.zoneManager.GetZone(zoneId);
			RenderThread.Do(()=>{
				ZoneTool.instance.HighlightCurrentZone(z);
			});
		});
	}

	internal bool IsThisZone(Zone currentZone)
	{
		if (currentZone == null) {
			return false;
		}
		return currentZone.uid == zoneId;
	}

	void OnPointerExit()
	{
		if (zoneId == -1 || isEverywhereZone) {
			return;
		}
		ModelThread.Do(()=>{
			var z = ModelThread.model.playerData.zoneManager.GetZone(zoneId);
			RenderThread.Do(()=>{
				ZoneTool.instance.UnhighlightCurrentZone(z);
			});
		});
	}

    public bool IsEverywhereZone()
    {
          return isEverywhereZone;
    }
}
