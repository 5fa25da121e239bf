/*
 * Builds the general options panel: five labelled dropdowns for language, resolution, screen mode,
 * cursor mode and simulation speed limit, each preselected from values read out of GlobalSave. The
 * bound selection handlers store the new choice through GlobalSave.SetGenericSetting under a
 * string key and apply it at once, through SS and Backbone, Cursor or ModelThread. Resolution and
 * screen mode share one apply call, so each of those two handlers reads the other value back from
 * the saved settings.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GeneralOptions : Layout
{
	public override void CreateUI()
	{
		base.CreateUI();
        this.Vertical().ScaledSpacing(10).Padding(100,100,100,100).DisableChildForceExpandWidth().DisableChildForceExpandHeight();
		// Each pair is a bottom-left aligned label, 40 high, followed by a 300 by 40 dropdown; the
		// label style is opened and closed around the label only, so the dropdown is styled
		// through its own calls.
		OpenStyle(StyleSheet.OptionsMenuLabels).Add<TextWrapper>().Text(SS.Get("languageLabel")).Alignment(TMPro.TextAlignmentOptions.BottomLeft).Height(40).Finish().CloseStyle()
		.Add(out languageDropdown).SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground).SetItemStyle(StyleSheet.OptionsDropdown).SetItemHeight(40).SetOnSelected(OnSelectLanguage).Width(300).Height(40).Finish();
		OpenStyle(StyleSheet.OptionsMenuLabels).Add<TextWrapper>().Text(SS.Get("resolutionLabel")).Alignment(TMPro.TextAlignmentOptions.BottomLeft).Height(40).Finish().CloseStyle()
		.Add(out resolutionDropdown).SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground).SetItemStyle(StyleSheet.OptionsDropdown).SetItemHeight(40).SetOnSelected(OnSelectResolution).Width(300).Height(40).Finish();
		OpenStyle(StyleSheet.OptionsMenuLabels).Add<TextWrapper>().Text(SS.Get("screenModeLabel")).Alignment(TMPro.TextAlignmentOptions.BottomLeft).Height(40).Finish().CloseStyle()
		.Add(out screenModeDropdown).SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground).SetItemStyle(StyleSheet.OptionsDropdown).SetItemHeight(40).SetOnSelected(OnSelectScreenMode).Width(300).Height(40f).Finish();
		OpenStyle(StyleSheet.OptionsMenuLabels).Add<TextWrapper>().Text(SS.Get("cursorModeLabel")).Alignment(TMPro.TextAlignmentOptions.BottomLeft).Height(40).Finish().CloseStyle()
		.Add(out cursorModeDropdown).SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground).SetItemStyle(StyleSheet.OptionsDropdown).SetItemHeight(40).SetOnSelected(OnSelectCursorMode).Width(300).Height(40f).Finish();
		OpenStyle(StyleSheet.OptionsMenuLabels).Add<TextWrapper>().Text(SS.Get("limitSimulationSpeedLabel")).Alignment(TMPro.TextAlignmentOptions.BottomLeft).Height(40).Finish().CloseStyle()
		.Add(out limitSimulationSpeedDropdown).SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground).SetItemStyle(StyleSheet.OptionsDropdown).SetItemHeight(40).SetOnSelected(OnSelectLimitSimulation).Width(300).Height(40f).Finish();

		// The closed dropdown shows the current language's name and font, both looked up in that
		// same language rather than in the active one.
		languageDropdown.SetOptions(SS.GetAvailableLanguagesForDropdown());
		string currentLanguage = GlobalSave.instance.language;
		languageDropdown.SetCurrentDropdownData(new DropdownData(currentLanguage, SS.GetForLanguage("languageName", currentLanguage),SS.GetForLanguage("font", currentLanguage)));

		resolutionDropdown.SetOptions(Parameters.values.GetResolutions());
		// Without a saved resolution this is null, and the dropdown then shows an entry with a
		// null id and label.
		string currentResolution = GlobalSave.instance.GetGenericSetting<string>("resolution", null);
		resolutionDropdown.SetCurrentDropdownData(new DropdownData(currentResolution, currentResolution));

		// These ids are localization keys, saved values and the keys of screenModeByString at
		// once, so the three places must stay in step.
		List<DropdownData> screenModes = new List<DropdownData>();
		screenModes.Add(new DropdownData("fullscreenWindow", SS.Get("fullscreenWindow")));
		screenModes.Add(new DropdownData("window", SS.Get("window")));
		screenModes.Add(new DropdownData("exclusiveFullscreen", SS.Get("exclusiveFullscreen")));
		screenModeDropdown.SetOptions(screenModes);
		// The default "fullscreenWindow" is the same one OnSelectResolution falls back to, so both
		// agree before any mode is saved.
		string currentScreenMode = GlobalSave.instance.GetGenericSetting<string>("screenMode", "fullscreenWindow");
		screenModeDropdown.SetCurrentDropdownData(new DropdownData(currentScreenMode, SS.Get(currentScreenMode)));

		List<DropdownData> cursorModes = new List<DropdownData>();
		cursorModes.Add(new DropdownData("cursorModeUnconfined", SS.Get("cursorModeUnconfined")));
		cursorModes.Add(new DropdownData("cursorModeConfined", SS.Get("cursorModeConfined")));
		cursorModeDropdown.SetOptions(cursorModes);
		// Confined is the default; OnSelectCursorMode confines for every id except
		// "cursorModeUnconfined".
		string currentCursorMode = GlobalSave.instance.GetGenericSetting<string>("cursorMode", "cursorModeConfined");
		cursorModeDropdown.SetCurrentDropdownData(new DropdownData(currentCursorMode, SS.Get(currentCursorMode)));

		List<DropdownData> limitSimulation = new List<DropdownData>();
		limitSimulation.Add(new DropdownData("limited", SS.Get("limited")));
		limitSimulation.Add(new DropdownData("unlimited", SS.Get("unlimited")));
		limitSimulationSpeedDropdown.SetOptions(limitSimulation);
		string currentLimitSimulation = GlobalSave.instance.GetGenericSetting<string>("simulationSpeed", "unlimited");
		limitSimulationSpeedDropdown.SetCurrentDropdownData(new DropdownData(currentLimitSimulation, SS.Get(currentLimitSimulation)));
	}

	private void OnSelectLanguage(DropdownData obj)
	{
		// Picking the language that is already saved does nothing; with nothing saved the
		// comparison is against "en".
		if (GlobalSave.instance.GetGenericSetting("language", "en") != obj.id)
		{
			// SS is switched before the setting is stored, so SetupFrenchDefaults and
			// Backbone.UpdateLanguage run with the new language already active.
			SS.SetLanguage(obj.id, true);
			GlobalSave.instance.SetGenericSetting("language", obj.id);
			GlobalSave.instance.SetupFrenchDefaults();
			Backbone.instance.UpdateLanguage();
		}
	}

	private void OnSelectResolution(DropdownData obj)
	{
		// The new resolution is saved first and paired with the saved screen mode, which falls
		// back to "fullscreenWindow".
		GlobalSave.instance.SetGenericSetting<string>("resolution", obj.id);
		Backbone.instance.ChangeResolutionAndScreenMode(obj.id, GlobalSave.instance.GetGenericSetting<string>("screenMode", "fullscreenWindow"), false);
	}

	/// <summary>
	/// Maps each screen mode id offered in the dropdown to Unity's FullScreenMode value.
	/// </summary>
	public static Dictionary<string, FullScreenMode> screenModeByString = new Dictionary<string, FullScreenMode> {
		{ "fullscreenWindow", FullScreenMode.FullScreenWindow },
		{ "window", FullScreenMode.Windowed },
		{ "exclusiveFullscreen", FullScreenMode.ExclusiveFullScreen }
	};

	private void OnSelectScreenMode(DropdownData obj)
	{
		GlobalSave.instance.SetGenericSetting<string>("screenMode", obj.id);

		// The paired resolution is read back from the save and is null if none was ever chosen.
		Backbone.instance.ChangeResolutionAndScreenMode(GlobalSave.instance.GetGenericSetting<string>("resolution", null), obj.id, false);
	}

	private void OnSelectCursorMode(DropdownData obj)
	{
		GlobalSave.instance.SetGenericSetting<string>("cursorMode", obj.id);

		// Only the exact id "cursorModeUnconfined" frees the cursor; any other id confines it to
		// the window.
		if (obj.id == "cursorModeUnconfined")
		{
			Cursor.lockState = CursorLockMode.None;
		}
		else
		{
			Cursor.lockState = CursorLockMode.Confined;
		}
	}
	private void OnSelectLimitSimulation(DropdownData obj)
	{
		GlobalSave.instance.SetGenericSetting<string>("simulationSpeed", obj.id);

		// The model thread flag is recomputed by GlobalSave after the new value is stored, rather
		// than derived from obj.id here.
		ModelThread.limitModelThread = GlobalSave.instance.GetLimitModelThread();
	}

	private void OnSelectAutosave(DropdownData obj)
	{
		// Only stores the choice; nothing is applied here.
		GlobalSave.instance.SetGenericSetting<string>("autosave", obj.id);
	}

	public override void Style()
	{
		base.Style();
	}

	/// <summary>
	/// Kept as fields because CreateUI builds the dropdowns first and fills their options and
	/// current entries afterwards.
	/// </summary>
	private DropdownWrapper languageDropdown;
	private DropdownWrapper resolutionDropdown;
	private DropdownWrapper screenModeDropdown;
	private DropdownWrapper cursorModeDropdown;
	private DropdownWrapper limitSimulationSpeedDropdown;
	private DropdownWrapper autosaveDropdown;
}
