/*
 * Drives the sandbox setup screen: a row of difficulty toggles, a row of scenario preset toggles,
 * one ScenarioSetupRow per setting, a seed field and a start button. The chosen difficulty and the
 * active ScenarioSetup live in currentDifficulty and currentSetup and are persisted through
 * GlobalSave along with the last preset id and the custom setup. Named presets come from
 * Parameters and are shared objects; the first edit through a row clones the preset into a
 * "custom" copy, switches the custom button on and saves that copy. Starting builds a Model from
 * the setup, the difficulty and a seed summed from the seed text, then loads it after a short
 * button animation.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SandBox : BackgroundImage
{
    public override void CreateUI()
    {
        base.CreateUI();
        // The pool's create method adds buttons to presetLayout, which does not exist until
        // CreateScenarioSetupUI, so no instance may be requested before that runs.
        Add(out presetPool).SetCreateMethod(CreatePreset).Finish();
        CreateDifficultyUI();
        CreateScenarioSetupUI();
    }

    /// <summary>
    /// Each preset sets all four levels to one value: -1 for easy, 0 for normal, 1 for hard and 2
    /// for brutal.
    /// </summary>
    public static DifficultyPreset easy = new DifficultyPreset() { id = "easy", costs = -1, animalFragility = -1, guestDifficulty = -1, breakdowns = -1 };
    public static DifficultyPreset normal = new DifficultyPreset() { id = "normal", costs = 0, animalFragility = 0, guestDifficulty = 0, breakdowns = 0 };
    public static DifficultyPreset hard = new DifficultyPreset() { id = "hard", costs = 1, animalFragility = 1, guestDifficulty = 1, breakdowns = 1 };
    public static DifficultyPreset brutal = new DifficultyPreset() { id = "brutal", costs = 2, animalFragility = 2, guestDifficulty = 2, breakdowns = 2 };
    /// <summary>
    /// Keyed by the preset ids; there is no "custom" entry.
    /// </summary>
    public static Dictionary<string, DifficultyPreset> DifficultyById = new Dictionary<string, DifficultyPreset>()
    {
        { easy.id, easy },
        { normal.id, normal },
        { hard.id, hard },
        { brutal.id, brutal },
    };

    /// <summary>
    /// Callers pass tooltip ids such as "easyDifficulty", not preset ids. The text is the localized
    /// base text followed by the add-on texts for indices 0 to 9; any index whose key does not
    /// exist is skipped, so gaps in the numbering are allowed.
    /// </summary>
    internal static string GetDifficultyTooltip(string difficultyId)
    {
        StringBuilder stringBuilder = new StringBuilder(SS.Get(difficultyId));
        for (int j = 0; j < 10; j++)
		{
			string text = "{0}AddOn{1}".Insert(new object[] { difficultyId, j });
			if (SS.Exists(text))
			{
				stringBuilder.Append(SS.Get(text));
			}
		}
		return stringBuilder.ToString();
    }
	private void CreateScenarioSetupUI()
	{
		Add(out presetLayout)
			.Horizontal().Spacing(1).ChildAlignment(TextAnchor.MiddleCenter).DisableChildForceExpandWidth().Anchor(UIAnchor.HorStretchTop).Pivot(UIAnchor.TopCenter).Y(-100).DisableContentSizeFitter().Height(55)
            .OpenStyle(StyleSheet.DifficultyTitle)
				.Add<TextWrapperPanel>().Text(SS.Get("sandboxPresets")).Margin(5, 5, 5, 5).Alignment(TextAlignmentOptions.Midline).Width(175)
			.Finish().CloseStyle()
        .Finish();

        // With allowSwitchOff false, clicking the active preset button cannot turn it off, so once
        // one is on a preset stays selected.
        presetToggle = presetLayout.gameObject.AddComponent<ToggleGroup>();
        presetToggle.allowSwitchOff = false;

		settingList = new List<ScenarioSetupRow>();

		Add(out settingsLayout)
			.Vertical().ScaledSpacing(10).ChildAlignment(TextAnchor.UpperCenter).DisableChildForceExpandWidth().Anchor(UIAnchor.HorStretchTop).Pivot(UIAnchor.TopLeft).Y(-200).DisableContentSizeFitter()
		.Finish();

		// Start rank shows twelve numbered buttons, 1 to 12, each 75 wide; the freshwater row
		// exists only with the DLC and offers two values, -1 and 0.
		settingList.Add(settingsLayout.Add<ScenarioSetupRow>().SetScenarioSetting(this, "startRank", 1, 12, true, 75));
		if (ModInfo.IsFreshwaterDLCInstalled())
		{
			settingList.Add(settingsLayout.Add<ScenarioSetupRow>().SetScenarioSetting(this, "includeFreshwater", -1, 0, false, 0));
		}
		settingList.Add(settingsLayout.Add<ScenarioSetupRow>().SetScenarioSetting(this, "fishAvailability", -1, 2));
		settingList.Add(settingsLayout.Add(out randomiseRow).SetScenarioSetting(this, "randomise", 0, 1));
		settingList.Add(settingsLayout.Add<ScenarioSetupRow>().SetScenarioSetting(this, "equipmentAvailability", 0, 1));
		settingList.Add(settingsLayout.Add<ScenarioSetupRow>().SetScenarioSetting(this, "sideObjectives", -1, 1));
		settingList.Add(settingsLayout.Add<ScenarioSetupRow>().SetScenarioSetting(this, "trades", -1, 1));
		settingList.Add(settingsLayout.Add<ScenarioSetupRow>().SetScenarioSetting(this, "merchants", -1, 1));
		settingList.Add(settingsLayout.Add<ScenarioSetupRow>().SetScenarioSetting(this, "unlimitedMoney", 0, 1));
		// Rows are finished only after all of them have been added to the layout.
		foreach (var r in settingList)
		{
			r.Finish();
		}

		// The button style is open only around the spacer and the start button.
		OpenStyle(StyleSheet.SandboxButton);
		settingsLayout.Add<Spacer>().Height(30).Finish();
		settingsLayout.Add(out startGameButton).Text(SS.Get("startGame")).OnClick(ClickStartGame).Width(200).Height(75).Finish();
		CloseStyle();

		settingsLayout.Add<Layout>().Horizontal().Spacing(1).ChildAlignment(TextAnchor.MiddleCenter).DisableChildForceExpandWidth().DisableContentSizeFitter().Height(55)
            .OpenStyle(StyleSheet.DifficultyTitle)
				.Add<TextWrapperPanel>().Text(SS.Get("seedTitle")).Alignment(TextAlignmentOptions.Midline).Margin(5, 5, 5, 5).Width(175)
			.Finish().CloseStyle()
			.OpenStyle(StyleSheet.DifficultyButtons)
				.Add<BackgroundImage>().Width(175).Height(55)
					.Add(out seedText).Margin(5, 5, 5, 5).Alignment(TextAlignmentOptions.Midline).Anchor(UIAnchor.MiddleStretch).Pivot(UIAnchor.TopCenter)
					.Finish()
				.Finish()
			.CloseStyle()
        .Finish();
		// Each time the screen is built the seed field starts with a fresh random number.
		RandomiseSeed();

		// Each configured preset is registered by id and gets a pooled toggle button under
		// presetLayout.
		foreach (ScenarioSetup preset in Parameters.values.sandboxPresets)
		{
			presetById[preset.id] = preset;

			PresetButton button = presetPool.GetInstance<PresetButton>();
			button.rectTransform.SetParent(presetLayout.rectTransform);
			button.SetPreset(this, preset).Text(SS.Get(preset.id));
			presetButtonById[preset.id] = button;
		}

		// Without a saved custom setup the custom button starts from a clone of "standard", so
		// that preset must be configured or the lookup throws; the clone's id is "custom".
		ScenarioSetup setup = GlobalSave.instance.GetGenericSetting<ScenarioSetup>("sandboxCustomSetup", presetById["standard"].Clone());
		OpenStyle(StyleSheet.DifficultyButtons);
		// Added after the pooled buttons, so the custom button sits at the end of the row.
		presetLayout.Add(out customPreset).SetPreset(this, setup).Text(SS.Get("custom")).SetToggleGroup(presetToggle).Width(155).Finish();
		CloseStyle();
		presetButtonById["custom"] = customPreset;

		// The saved id must be "custom" or a configured preset id, since both lookups below throw
		// KeyNotFoundException otherwise.
		string id = GlobalSave.instance.GetGenericSetting("sandboxLastPreset", "standard");
		// Only the custom branch refreshes the rows here, from the saved custom values; the named
		// branch just points currentSetup at the shared preset object.
		if (id == "custom")
		{
			currentSetup = setup;
			UpdateSettings();
		}
		else
		{
			currentSetup = presetById[id];
		}

		// Switching the saved button on is the last step in restoring the preset selection.
		presetButtonById[id].isOn = true;

		// Set last, so OnEnable does not resync the difficulty before this UI exists.
		initialised = true;
	}

	private void ClickStartGame()
	{
		// With an existing model, a confirmation dialog is shown first; only its confirm button
		// starts the game and cancel gets no action.
		if (ModelThread.model != null)
		{
			// Three styles are opened for the dialog and closed three times after it is finished,
			// so the style stack ends where it began.
			OpenStyle(StyleSheet.Global);
			OpenStyle(StyleSheet.MainMenu);
			OpenStyle(StyleSheet.ConfirmationDialog);
			Backbone.instance.mainMenu.Add(out ConfirmationDialog dialog)
				.Title(SS.Get("newGame"))
				.Text(SS.Get("newGameConfirmation"))
				.FlatTextButton(SS.Get("cancel"))
				.FlatTextButton(SS.Get("newGameConfirmationButton"), delegate { ActuallyStartGame(); }, true)
			.Finish();
			CloseStyle();
			CloseStyle();
			CloseStyle();
			UITransitions.FadeIn(dialog.gameObject);
		}
		else
		{
			ActuallyStartGame();
		}
	}

	private void ActuallyStartGame()
	{
		Backbone.instance.PlaySound("click_level_item");

		// The button stays disabled from the click until the load, about 0.77 s: a 0.4 s shrink to
		// 0.95, 0.1 s to 1.02, 0.07 s back to 1, then a 0.2 s delay.
		startGameButton.interactable = false;
		// The model is built before the animation, so it uses the settings as they were at the
		// moment of the click.
		Model newGameModel = CreateGameWithCurrentSettings();
		Go.to(startGameButton.rectTransform, 0.4f, new GoTweenConfig().scale(Vector3.one * 0.95f, false).setEaseType(GoEaseType.CubicOut)).setOnCompleteHandler(delegate (AbstractGoTween t)
		{
			Go.to(startGameButton.rectTransform, 0.1f, new GoTweenConfig().scale(Vector3.one * 1.02f, false).setEaseType(GoEaseType.QuadOut)).setOnCompleteHandler(delegate (AbstractGoTween t2)
			{
				Go.to(startGameButton.rectTransform, 0.07f, new GoTweenConfig().scale(Vector3.one * 1f, false).setEaseType(GoEaseType.QuadIn)).setOnCompleteHandler(delegate (AbstractGoTween t3)
				{
					StartCoroutine(Utility.DoWithDelay(0.2f,  delegate 
					{
						startGameButton.interactable = true;
						Backbone.instance.Load(newGameModel);
					}));
				});
			});
		});
	}

	private void CreateDifficultyUI()
	{
		Add(out Layout difficultyLayout);

		difficultyToggle = difficultyLayout.gameObject.AddComponent<ToggleGroup>();
		difficultyToggle.allowSwitchOff = false;

        difficultyLayout.Horizontal().Spacing(1).ChildAlignment(TextAnchor.MiddleCenter).DisableChildForceExpandWidth().Anchor(UIAnchor.HorStretchMiddle).Pivot(UIAnchor.TopCenter).Y(55).DisableContentSizeFitter().Height(55)
            .OpenStyle(StyleSheet.DifficultyTitle)
				.Add<TextWrapperPanel>().Margin(5, 5, 5, 5).Text(SS.Get("difficultyTitle")).Alignment(TextAlignmentOptions.Midline).Width(175)
			.Finish().CloseStyle()
			.OpenStyle(StyleSheet.DifficultyButtons)
				.Add(out easyDifficulty).Text(SS.Get("difficultyEasy")).Margin(5, 5, 5, 5).SetToggleGroup(difficultyToggle).OnValueChanged((v) => { if (v) { SetDifficulty(easy); } }).SetOnPointerEnter(() => ShowTooltip(GetDifficultyTooltip("easyDifficulty"), this.easyDifficulty)).SetOnPointerExit(() => HideTooltip(this.easyDifficulty)).Width(155).Finish()
				.Add(out normalDifficulty).Text(SS.Get("difficultyNormal")).Margin(5, 5, 5, 5).SetToggleGroup(difficultyToggle).OnValueChanged((v) => { if (v) { SetDifficulty(normal); } }).SetOnPointerEnter(() => ShowTooltip(GetDifficultyTooltip("normalDifficulty"), this.normalDifficulty)).SetOnPointerExit(() => HideTooltip(this.normalDifficulty)).Width(155).Finish()
				.Add(out hardDifficulty).Text(SS.Get("difficultyHard")).Margin(5, 5, 5, 5).SetToggleGroup(difficultyToggle).OnValueChanged((v) => { if (v) { SetDifficulty(hard); } }).SetOnPointerEnter(() => ShowTooltip(GetDifficultyTooltip("hardDifficulty"), this.hardDifficulty)).SetOnPointerExit(() => HideTooltip(this.hardDifficulty)).Width(155).Finish()
				.Add(out brutalDifficulty).Text(SS.Get("difficultyBrutal")).Margin(5, 5, 5, 5).SetToggleGroup(difficultyToggle).OnValueChanged((v) => { if (v) { SetDifficulty(brutal); } }).SetOnPointerEnter(() => ShowTooltip(GetDifficultyTooltip("brutalDifficulty"), this.brutalDifficulty)).SetOnPointerExit(() => HideTooltip(this.brutalDifficulty)).Width(155).Finish()
			.CloseStyle()
        .Finish();

		// The initial selection comes from the saved difficulty, "normal" if none is saved.
		SetDifficultyBasedOnSavedValue();
	}

	public static void ShowTooltip(string v, object reference)
	{
		// The reference ties the tooltip to its owner so HideTooltip with the same object removes
		// it.
		Backbone.instance.mainMenu.mainMenuTooltip.SetTooltipNow(v, reference, true);
	}

	public static void HideTooltip(object reference)
	{
		Backbone.instance.mainMenu.mainMenuTooltip.HideTooltip(reference);
	}

    public override void Style()
    {
        base.Style();
    }

	private PresetButton CreatePreset()
	{
		OpenStyle(StyleSheet.DifficultyButtons);
		// New buttons join presetToggle, so preset buttons switch each other off.
		presetLayout.Add(out PresetButton button).SetToggleGroup(presetToggle).Width(155).Finish();
		CloseStyle();
		button.rectTransform.SetParent(presetLayout.rectTransform);
		return button;
	}

	/// <summary>
	/// presetById holds only the configured presets, while presetButtonById also holds the "custom"
	/// button.
	/// </summary>
	private Dictionary<string, ScenarioSetup> presetById = new Dictionary<string, ScenarioSetup>();
	private Dictionary<string, PresetButton> presetButtonById = new Dictionary<string, PresetButton>();

	/// <summary>
	/// Called with the preset of the button that was chosen; the id is stored as the last preset
	/// either way.
	/// </summary>
	public void SetPreset(ScenarioSetup preset)
	{
		GlobalSave.instance.SetGenericSetting<string>("sandboxLastPreset", preset.id);

		// For custom, currentSetup is replaced by a fresh copy with id "custom", so later edits
		// never touch the object it was copied from; the rows already show these values and are
		// not refreshed.
		if (preset.id == "custom")
		{
			currentSetup = currentSetup.Clone();
			GlobalSave.instance.SetGenericSetting<ScenarioSetup>("sandboxCustomSetup", currentSetup);
		}
		else
		{
			// A named preset is used as the shared object itself, so it must never be edited in
			// place.
			currentSetup = preset;
			UpdateSettings();
		}
	}

	private void UpdateSettings()
	{
		foreach (var r in settingList)
		{
			r.UpdateValue(currentSetup);
		}
		ShowHideRandomiseRow();
	}

	/// <summary>
	/// Copy on write: if "standard" is active and a row sets fishAvailability to 2, "standard" is
	/// cloned into a custom setup, the field is set on the clone, the custom button is switched on,
	/// the clone is saved and the randomise row is hidden.
	/// </summary>
	internal void SetSetting(string settingId, int v)
	{
		if (currentSetup.id != "custom")
		{
			// The clone is taken from presetById by id, which for a named preset is the same
			// object as currentSetup.
			currentSetup = presetById[currentSetup.id].Clone();
		}
		currentSetup.SetSetting(settingId, v);

		customPreset.isOn = true;
		GlobalSave.instance.SetGenericSetting<ScenarioSetup>("sandboxCustomSetup", currentSetup);

		ShowHideRandomiseRow();
	}

	private void ShowHideRandomiseRow()
	{
		// fishAvailability 2 makes the randomise row invisible through its alpha; any other value
		// shows it.
		randomiseRow.canvasGroup.alpha = currentSetup.fishAvailability == 2 ? 0 : 1;
	}

	private void SetDifficultyBasedOnSavedValue()
	{
		// Everything is switched off first so only the saved choice ends up on; an unknown saved
		// value leaves all off and currentDifficulty unchanged by this call.
		difficultyToggle.SetAllTogglesOff(true);
		string savedValue = GlobalSave.instance.GetGenericSetting<string>("currentCampaignDifficulty", "normal");
        switch (savedValue)
        {
            case "easy":
				easyDifficulty.isOn = true;
				break;
            case "normal":
				normalDifficulty.isOn = true;
				break;
			case "hard":
				hardDifficulty.isOn = true;
				break;
			case "brutal":
				brutalDifficulty.isOn = true;
				break;
        }
	}

    private void SetDifficulty(DifficultyPreset difficulty)
    {		
        currentDifficulty = difficulty;

		GlobalSave.instance.SetGenericSetting<string>("currentCampaignDifficulty", difficulty.id);

		// Only for the id "custom" is the preset object itself saved, under
		// "sandboxCustomDifficulty".
		if (difficulty.id == "custom")
		{
			GlobalSave.instance.SetGenericSetting<DifficultyPreset>("sandboxCustomDifficulty", difficulty);
		}
	}

	public void OnEnable()
	{
        base.OnEnable();
        // After the first build, each re-enable resyncs the difficulty toggles to the saved value,
        // deferred by one frame.
        if (initialised)
        {
            StartCoroutine(Utility.DoInOneFrame(delegate
            {
                SetDifficultyBasedOnSavedValue();
            }));
        }
    }

    private Model CreateGameWithCurrentSettings()
	{
        return Model.CreateSandBoxWithSettingsAndDifficulty(currentSetup, currentDifficulty, this.ConvertToASeed(this.seedText.GetText()));
	}

	/// <summary>
	/// Sums the character codes of the text: "123" gives 49 + 50 + 51 = 150. Order does not matter,
	/// so "12" and "21" both give 99, and an empty text gives 0.
	/// </summary>
	private int ConvertToASeed(string v)
	{
		int num = 0;
		foreach (char c in v)
		{
			num += (int)c;
		}
		return num;
	}

    private void RandomiseSeed()
    {
		// The integer Range excludes its upper bound, so the seed text is 0 to 99999999.
		seedText.Text(UnityEngine.Random.Range(0, 100000000).ToString());
	}

	private ObjectPoolContainer presetPool;
	private ToggleGroup presetToggle;
	private ToggleGroup difficultyToggle;
	private Layout presetLayout;
	private PresetButton customPreset;
	private Layout settingsLayout;
	private List<ScenarioSetupRow> settingList;
	private FlatTextToggleButton easyDifficulty;
	private FlatTextToggleButton normalDifficulty;
	private FlatTextToggleButton hardDifficulty;
	private FlatTextToggleButton brutalDifficulty;
	private FlatTextToggleButton customDifficulty;
	private DifficultyPreset currentDifficulty;
	private ScenarioSetup currentSetup;
	private FlatTextButton startGameButton;
	private InputWrapper seedText;
	private ScenarioSetupRow randomiseRow;
	private bool initialised;
}
