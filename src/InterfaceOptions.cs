/*
 * Builds the interface options panel as two vertical columns. The left column holds string-valued
 * dropdowns for the second-click behaviour and the reload-mods button's visibility, followed by
 * two on/off toggles. The right column holds on/off toggles for message types, and some of them
 * are added only when ModInfo.IsBreederDLCInstalled returns true. Every control reads its starting
 * value from a GlobalSave generic setting and writes back to the same key. The on/off toggles save
 * through OptionsTab.OnSelectOnOffSetting, which can also run a callback.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using UnityEngine;

public class InterfaceOptions : Layout {
    private DropdownWrapper secondTimeSelectedDropdown;
    private DropdownWrapper moddersMode;

    private Layout left;
    private Layout right;

    public override void CreateUI() {
        base.CreateUI();
        // Lays the panel's two columns side by side.
        Horizontal().DisableChildForceExpandWidth().DisableChildForceExpandHeight();
        // left is kept as a field so more settings can be appended to it after the right column is
        // built.
        Add(out left).Vertical().ScaledSpacing(10).Padding(100, 100, 100, 100).DisableChildForceExpandWidth().DisableChildForceExpandHeight()
        .OpenStyle(StyleSheet.OptionsMenuLabels)
        .Add<TextWrapper>().Text(SS.Get("clickAgainToClose").ToUpperInvariant()).Alignment(TextAlignmentOptions.BottomLeft).Height(40).Finish()
        .CloseStyle()
        .Add(out secondTimeSelectedDropdown).SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground).SetItemStyle(StyleSheet.OptionsDropdown).SetItemHeight(40).SetOnSelected(OnSelectCursorMode).Width(300).Height(40).Finish()
        .OpenStyle(StyleSheet.OptionsMenuLabels)
        .Add<TextWrapper>().Text(SS.Get("reloadModsButton").ToUpperInvariant()).Alignment(TextAlignmentOptions.BottomLeft).Height(40).Finish()
        .CloseStyle()
        .Add(out moddersMode).SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground).SetItemStyle(StyleSheet.OptionsDropdown).SetItemHeight(40).SetOnSelected(OnSelectModdersMode).Width(300).Height(40).Finish()
        .Finish();

        Add(out right).Vertical().ScaledSpacing(10).Padding(100, 100, 100, 100).DisableChildForceExpandWidth().DisableChildForceExpandHeight().Finish();

        // The order of these calls is the on-screen order in the right column, with the DLC-only
        // messages placed between the base ones.
        AddOnOffSetting("growthMessageSetting", right);
        AddOnOffSetting("cannotGrowMessageSetting", right);
        AddOnOffSetting("autopsyMessageSetting", right);
        if (ModInfo.IsBreederDLCInstalled()) {
            AddOnOffSetting("eggFryAutopsyMessageSetting", right);
        }
        AddOnOffSetting("destructionMessageSetting", right);
        if (ModInfo.IsBreederDLCInstalled()) {
            AddOnOffSetting("spawnMessageSetting", right);
            AddOnOffSetting("eggHatchMessageSetting", right);
            AddOnOffSetting("fryGrowMessageSetting", right);
            AddOnOffSetting("pregnancyMessageSetting", right);
        }

        List<DropdownData> cursorOptions = new List<DropdownData>();
        cursorOptions.Add(new DropdownData("closeWindow", SS.Get("closeWindow")));
        cursorOptions.Add(new DropdownData("keepOpen", SS.Get("keepOpen")));
        secondTimeSelectedDropdown.SetOptions(cursorOptions);
        // The stored id also serves as the localization key for its label; an unset setting means
        // closeWindow.
        string cursorValue = GlobalSave.instance.GetGenericSetting("secondTimeSelected", "closeWindow");
        secondTimeSelectedDropdown.SetCurrentDropdownData(new DropdownData(cursorValue, SS.Get(cursorValue)));

        List<DropdownData> modOptions = new List<DropdownData>();
        modOptions.Add(new DropdownData("hiddenUnlessSettingsChange", SS.Get("hiddenUnlessSettingsChange")));
        modOptions.Add(new DropdownData("alwaysVisible", SS.Get("alwaysVisible")));
        moddersMode.SetOptions(modOptions);
        // cursorValue is reused here to hold the mods-button setting, which is unrelated to the
        // cursor setting.
        cursorValue = GlobalSave.instance.GetGenericSetting("reloadModsButton", "hiddenUnlessSettingsChange");
        moddersMode.SetCurrentDropdownData(new DropdownData(cursorValue, SS.Get(cursorValue)));

        // These are added after the left column's dropdowns, so the two toggles appear below them;
        // changing the coldwater toggle also refreshes the build menu's toggles.
        AddOnOffSetting("coldwaterToggleSetting", left, false, () => {RefreshTogglesInBuildMenu();});
        AddOnOffSetting("alwaysShowCountSetting", left, true);
    }
    /// <summary>
    /// defaultOff chooses the stored numbers: true stores 0 for off and 1 for on, false stores -1
    /// and 0. In both cases the first option uses the 'interfaceDefault.-1' label and the second
    /// uses 'interfaceDefault.0'.
    /// </summary>
    private void AddOnOffSetting(string id, Layout layout, bool defaultOff = false, System.Action optionalCallBack = null) {
        DropdownWrapper settingDropdown;

        layout.OpenStyle(StyleSheet.OptionsMenuLabels)
        .Add<TextWrapper>().Text(SS.Get(id + ".label").ToUpperInvariant()).Alignment(TextAlignmentOptions.BottomLeft).Height(40).Finish()
        .CloseStyle()
        .Add(out settingDropdown).SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground).SetItemStyle(StyleSheet.OptionsDropdown).SetItemHeight(40).SetOnSelected(delegate (DropdownData data) {OptionsTab.OnSelectOnOffSetting(id, data, optionalCallBack);}).Width(300).Height(40).Finish();

        List<DropdownData> defaultPerSetting = new List<DropdownData>();
        if (defaultOff) {
            // Default is Off
            defaultPerSetting.Add(new DropdownData(0, SS.Get("interfaceDefault.-1")));
            defaultPerSetting.Add(new DropdownData(1, SS.Get("interfaceDefault.0")));
        } else {
            defaultPerSetting.Add(new DropdownData(-1, SS.Get("interfaceDefault.-1")));
            defaultPerSetting.Add(new DropdownData(0, SS.Get("interfaceDefault.0")));
        }

        settingDropdown.SetOptions(defaultPerSetting);
        // An unset setting reads 0, which is the second option when defaultOff is false and the
        // first option when it is true.
        int settingValue = GlobalSave.instance.GetGenericSetting(id, 0);
        // The label key is shifted to match the stored numbers: with defaultOff a stored 1 maps to
        // 'interfaceDefault.0', and without it a stored -1 maps to 'interfaceDefault.-1'.
        settingDropdown.SetCurrentDropdownData(new DropdownData(settingValue, SS.Get("interfaceDefault." + (settingValue + (defaultOff ? -1 : 0)))));
    }

    private void OnSelectCursorMode(DropdownData obj) {
        GlobalSave.instance.SetGenericSetting("secondTimeSelected", obj.id);
    }
    private void OnSelectModdersMode(DropdownData obj) {
        GlobalSave.instance.SetGenericSetting("reloadModsButton", obj.id);
    }
    private void RefreshTogglesInBuildMenu() {
        // The refresh runs only while a game UI exists; otherwise the callback does nothing.
        if (SingletonPrefab<Backbone>.instance.gameUI != null) {
            SingletonPrefab<Backbone>.instance.gameUI.buildWindow.placeButtonGrid.CreateTopTogglesIfReq(false);
        }
    }

    public override void Style() {
        base.Style();

    }
}
