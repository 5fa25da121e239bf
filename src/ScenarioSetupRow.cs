/*
 * Builds one row of the sandbox setup: a label and one toggle button per integer value in a range,
 * grouped so one button stays selected. Buttons come from a pool and carry their value as a string
 * id; switching one on passes the parsed value to SandBox.SetSetting under the row's setting id.
 * UpdateValue moves the selection to match a ScenarioSetup without sending that change back.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ScenarioSetupRow : Layout
{
    public override void CreateUI()
    {
        base.CreateUI();
        buttons = new List<FlatTextToggleButton>();
        toggle = gameObject.AddComponent<ToggleGroup>();

        Add(out buttonPool).SetCreateMethod(CreateButton).Finish();
        Horizontal().Spacing(1).ChildAlignment(TextAnchor.MiddleCenter).DisableChildForceExpandWidth().Anchor(UIAnchor.HorStretchMiddle).Pivot(UIAnchor.TopCenter).Y(55).DisableContentSizeFitter().Height(55)
        .OpenStyle(StyleSheet.DifficultyTitle)
		.Add(out label).Alignment(TMPro.TextAlignmentOptions.Midline).Margin(8, 8, 0, 0).Width(175)
		.Finish()
        .CloseStyle();

		toggle.allowSwitchOff = false;
    }

    public override void Style()
    {
        base.Style();
    }

    /// <summary>
    /// All pooled buttons are returned first, so a row can be reconfigured. One button is made per
    /// value from min to max inclusive: fishAvailability -1 to 2 gives four buttons with ids "-1"
    /// to "2". A customWidth of 0 keeps the default width of 155.
    /// </summary>
    public ScenarioSetupRow SetScenarioSetting(SandBox sandBox, string id, int min, int max, bool numbers = false, float customWidth = 0)
    {
        this.sandBox = sandBox;
        this.buttonPool.ReturnAllToPool();
        this.buttons.Clear();
        this.settingId = id;
        label.Text(SS.Get(id));
        for (int i = min; i <= max; i++)
        {
            FlatTextToggleButton button = buttonPool.GetInstance<FlatTextToggleButton>();
            button.rectTransform.SetParent(this.rectTransform);
            if (customWidth != 0)
            {
                button.Width(customWidth);
            }
            string label;
            if (numbers)
            {
                label = i.ToString();
            }
            else
			{
                // Labels come from the key "settingId.value", falling back to
                // "defaultDifficultySetting.value" when that key is missing.
                string id2 = id + "." + i;
                if (!SS.Exists(id2))
                {
                    id2 = "defaultDifficultySetting." + i;
                }
                label = SS.Get(id2);
			}
                button.Text(label);
			button.id = i.ToString();
            buttons.Add(button);
        }

        return this;
    }

	private ToggleGroup toggle;

	private ObjectPoolContainer buttonPool;
	private TextWrapperPanel label;
	private List<FlatTextToggleButton> buttons;
	private SandBox sandBox;
	private string settingId;

	private FlatTextToggleButton CreateButton()
	{
		OpenStyle(StyleSheet.DifficultyButtons);
		Add(out FlatTextToggleButton component).Margin(5, 5, 5, 5).SetToggleGroup(toggle).SetOnPointerEnter(() => HoverOverButton(component)).SetOnPointerExit(() => HoverOutButton(component)).Width(155)
		.Finish();
		// Only a switch to on is sent, and none while UpdateValue is moving the selection; the
		// value is parsed back from the button id.
		component.OnValueChanged((v) => { if (v && !dontSendSetting) { SetSetting(int.Parse(component.id)); } });
		CloseStyle();
		component.rectTransform.SetParent(rectTransform);
		return component;
	}

	private void HoverOverButton(FlatTextToggleButton b)
	{
		// The tooltip key is "settingId.value.tooltip"; without that key no tooltip is shown.
		string scenarioSetupTooltip = this.settingId + "." + b.id + ".tooltip";
        if (SS.Exists(scenarioSetupTooltip))
        {
            Backbone.instance.mainMenu.mainMenuTooltip.SetTooltipNow(SS.Get(scenarioSetupTooltip), b, true);
        }
	}

	private void HoverOutButton(FlatTextToggleButton b)
	{
		Backbone.instance.mainMenu.mainMenuTooltip.HideTooltip(b);
	}

	private void SetSetting(int v)
	{
		sandBox.SetSetting(settingId, v);
	}

	bool dontSendSetting = false;
	/// <summary>
	/// dontSendSetting is raised around the isOn change so this programmatic change does not reach
	/// SandBox.SetSetting, which would turn the active preset into a custom copy. A value with no
	/// matching button leaves the selection as it was.
	/// </summary>
	internal void UpdateValue(ScenarioSetup setup)
	{
		int currentValue = setup.GetSetting(settingId);

		foreach (var b in buttons)
		{
			if (int.Parse(b.id) == currentValue)
			{
				dontSendSetting = true;
				b.isOn = true;
				dontSendSetting = false;
			}
		}
	}
}
