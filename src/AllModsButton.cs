/*
 * A fixed-height row with a label and a checkbox for enabling or disabling every mod at once.
 * Toggling the box passes the new value to the SelectMod set through SetParent, and that owner can
 * set the box back with SetCheckBoxValue.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AllModsButton : UIObject {
	Image background;
    SelectMod selectMod;
    CheckBox checkBox;

    public override void CreateUI() {
        Height (50);
		background = gameObject.AddComponent<Image>();

		OpenStyle(StyleSheet.ToggleAllModsButton)
		.Add<TextWrapper>()
		.Text(SS.Get("allModsButton"))
		.Margin(10, 10, 0, 0)
		.Alignment(TextAlignmentOptions.MidlineLeft)
		.Anchor(UIAnchor.Stretch)
		.Offset(100, 50)
		.Finish()
		.CloseStyle()

		.OpenStyle(StyleSheet.ModCheckbox)
		.Add<CheckBox>(out checkBox)
			.SetOnValueChanged(SetAllModsEnabled)
			.Tooltip("allModsCheckboxTooltip", true)
			.Anchor(UIAnchor.UpperRight)
			.Pivot(UIAnchor.UpperRight)
			.Width(50f)
			.Height(50f)
		.Finish()
		.CloseStyle()
		
		.Finish();
	}

    public override void Style () {
		background.color = style.backgroundColor;
	}

    public AllModsButton SetParent(SelectMod selectMod) {
        this.selectMod = selectMod;
        return this;
	}

    /// <summary>
    /// Forwards the value unchanged, so SetParent must have run before the checkbox can be toggled
    /// or selectMod is null here.
    /// </summary>
    void SetAllModsEnabled(bool value) {
        selectMod.SetAllModsEnabled(value);
    }
	
	internal void SetCheckBoxValue(bool value) {
		checkBox.SetChecked(value, true);
	}
}
