using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The main menu's new game tab, to the right of the menu's buttons: the map list (campaign, an
/// official add-on's campaign or the custom maps, all shown by one CampaignTab) and the sandbox
/// setup. The menu's campaign, custom maps and sandbox toggles share buttonGroup and show one
/// sub-tab at a time through OnTabChanged.
/// </summary>
public class NewGameTab : Layout {
	public ToggleGroup buttonGroup;
	public CampaignTab campaign;
	public SandBox sandbox;

	public override void CreateUI() {
		base.CreateUI();
		Vertical();
		Offset(373f, 0f, 0f, 0f).Anchor(UIAnchor.StretchAll);
		buttonGroup = gameObject.AddComponent<ToggleGroup>();
		// One of campaign, custom maps and sandbox is always chosen while the tab is shown.
		buttonGroup.allowSwitchOff = false;

		Add(out campaign).Finish();
		Add(out sandbox).Anchor(UIAnchor.StretchAll).Finish();
		// Both start hidden; OnTabChanged shows the chosen one.
		campaign.gameObject.SetActive(false);
		sandbox.gameObject.SetActive(false);
	}

	public override void Style() {
		base.Style();
	}

	public void OnTabChanged(UIObject subTab, bool value) {
		subTab.gameObject.SetActive(value);
	}

	public override void Dismiss() {
		campaign.Dismiss();
	}
}
