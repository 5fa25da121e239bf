/*
 * Represents one row in the mod list: a drag handle, the mod's name, a recently-updated label, an
 * unoptimised warning icon and an enable checkbox. SetParent and SetModInfo give the row its
 * owning SelectMod and its mod. Turning the row's toggle on asks SelectMod to show that mod's
 * details. Ticking the checkbox reports the new state to the mod manager tab and refreshes the
 * all-mods button. Drag events are passed on to SelectMod, which moves a ghost copy of the row and
 * reorders the list.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ModItem : BasicToggleButton, IBeginDragHandler, IEventSystemHandler, IDragHandler, IEndDragHandler {
	private ImageWrapper pin;
	private TextWrapper title;
	private TextWrapper newOrUpdated;
	
	private ModInfo modInfo;
	private SelectMod selectMod;
	private CheckBox checkBox;
	private HoverBackgroundImage unoptimisedIcon;

	public override void CreateUI ()
	{
		base.CreateUI();

		this.Height(50, false);
		this.Add(out pin)
			.Image("drag_icon")
			.Color(Utility.ColorFromHex(0xffffff6dL))
			.Anchor(UIAnchor.CenterLeft, false)
			.Pivot(UIAnchor.BottomLeft)
			.X(25)
			.Y(-25)
			.Width(20)
			.Height(20, false)
		.Finish()
			.OpenStyle(StyleSheet.ModTitleText)
				.Add(out title)
				.Margin(10f, 10f, 0f, 0f)
				.Alignment(TMPro.TextAlignmentOptions.MidlineLeft)
				.Anchor(UIAnchor.StretchLeft, false)
				.Offset(100f, 50, 0, 0)
				.Finish()
				.Add(out newOrUpdated)
				.Alignment(TMPro.TextAlignmentOptions.MidlineRight)
				.Anchor(UIAnchor.StretchRight, false)
				.Pivot(UIAnchor.CenterRight)
				.Width(200f)
				.X(200f / -2f - 10f)
				.Finish()
				.CloseStyle()
			.OpenStyle(StyleSheet.ModUnoptimisedIcon)
				.Add(out this.unoptimisedIcon)
				.TooltipMainMenu("unoptimisedModWarning")
				.Image("unoptimised")
				.Anchor(UIAnchor.CenterRight, false)
				.Pivot(UIAnchor.CenterRight)
				.X(-51)
				.Width(50)
				.Height(50, false)
				.Finish()
				.CloseStyle()
			.OpenStyle(StyleSheet.ModCheckbox)
				.Add(out checkBox)
				.SetOnValueChanged(this.SetModEnabled)
				.Tooltip("modItemCheckboxTooltip", true)
				.Anchor(UIAnchor.CenterRight, false)
				.Pivot(UIAnchor.CenterRight)
				.Width(50)
				.Height(50, false)
				.Finish()
				.CloseStyle()
			.Finish();

		this.OnValueChanged(this.ValueChanged);
	}

	private void ValueChanged (bool value) {
		// Only a toggle turning on shows details; turning off does nothing.
		if (value) {
			this.selectMod.ShowModInfo(this.modInfo);
		}
	}
	public override void Style () {
		base.Style();
	}

	public ModItem SetParent (SelectMod selectMod) {
		this.selectMod = selectMod;
		return this;
	}

	public ModItem SetModInfo (ModInfo info) {
		this.modInfo = info;
		this.title.Text(info.folderName);

#pragma warning disable 618
		// The checkbox is ticked when the mod is not disabled.
		this.checkBox.SetChecked(!info.disabled, true);
#pragma warning restore 618

		this.newOrUpdated.Text(info.IsRecentlyUpdated());
		// The warning icon is visible only for mods flagged as unoptimised.
		unoptimisedIcon.gameObject.SetActive(info.unoptimised);
		return this;
	}

	private void SetModEnabled (bool value) {
		// modInfo stays null until SetModInfo runs, so checkbox changes before then are not
		// reported anywhere.
		if (this.modInfo != null) {
			SingletonPrefab<Backbone>.instance.mainMenu.modManagerTab.ModStatusUpdated(this.modInfo, value);
			this.selectMod.UpdateAllModsButton();
		}
	}
	public void SetModEnabledExternal (bool value) {
		// If the checkbox already shows the wanted value, it is left untouched.
		if (checkBox.IsChecked() != value) {
			this.checkBox.SetChecked(value, false);
		}
	}

	public void OnBeginDrag (PointerEventData eventData) {
		// The row's anchored position plus the table's anchored position gives a start point in
		// SelectMod's space, so the ghost appears over the dragged row.
		selectMod.CreateDragItemAtCursor(this, this.modInfo, this.rectTransform.anchoredPosition + this.selectMod.table.rectTransform.anchoredPosition);
	}
	public void OnDrag (PointerEventData eventData) {
		// The delta moves the ghost, and the absolute pointer position chooses the drop slot.
		selectMod.UpdateDragItem(eventData.delta, eventData.position);
	}
	public void OnEndDrag (PointerEventData eventData) {
		selectMod.GetRidOfDragItem();
	}

	internal bool IsChecked () {
		return checkBox.IsChecked();
	}
}
