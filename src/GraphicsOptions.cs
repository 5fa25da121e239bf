/*
 * Builds the graphics options panel with labelled dropdowns for shadow quality, general detail
 * level, camera mode and an on/off multithreaded rendering setting. Each dropdown starts from a
 * GlobalSave generic setting and writes back to that setting when changed. The selection handlers
 * then apply the change to the running engine: shadow changes set Unity's QualitySettings and,
 * when a game is loaded, notify the model objects through the model and render threads. A detail
 * change recomputes the static generalDetailLevelFloat, and a camera mode change asks the world
 * camera to refresh. The static Init applies the saved shadow and detail values at startup without
 * building any UI.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class GraphicsOptions : Layout {

    /// <summary>
    /// -2 is the lowest value in the shadow list and the one level that turns Unity shadows off
    /// completely instead of only lowering their quality.
    /// </summary>
    public static int DisabledShadowLevel = -2;
    public static int checkEveryXTicks = 20;
    public static int checkEveryXTicksLong = 60;

    /// <summary>
    /// Multiplier that UpdateGeneralDetailLevel derives from the saved detail level; it is static
    /// so it can be read when no options panel exists.
    /// </summary>
    public static float generalDetailLevelFloat;

    private DropdownWrapper shadowDropdown;
    private DropdownWrapper generalDetail;
    private DropdownWrapper cameraMode;
    private DropdownWrapper multiThreadedRendering;

    public override void CreateUI() {
        base.CreateUI();
        
        Vertical().ScaledSpacing(10).Padding(100, 100, 100, 100).DisableChildForceExpandWidth().DisableChildForceExpandHeight();
        OpenStyle(StyleSheet.OptionsMenuLabels)
        .Add<TextWrapper>().Text(SS.Get("shadowQuality")).Alignment(TextAlignmentOptions.BottomLeft).Height(40).Finish()
        .CloseStyle()
        .Add(out shadowDropdown).SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground).SetItemStyle(StyleSheet.OptionsDropdown).SetItemHeight(40).SetOnSelected(OnSelectShadowQuality).Width(300).Height(40).Finish()
        .OpenStyle(StyleSheet.OptionsMenuLabels)
        .Add<TextWrapper>().Text(SS.Get("generalDetailLevel")).Alignment(TextAlignmentOptions.BottomLeft).Height(40).Finish()
        .CloseStyle()
        .Add(out generalDetail).SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground).SetItemStyle(StyleSheet.OptionsDropdown).SetItemHeight(40).SetOnSelected(OnSelectDetailLevel).Width(300).Height(40).Finish()
        .OpenStyle(StyleSheet.OptionsMenuLabels)
        .Add<TextWrapper>().Text(SS.Get("cameraModeLabel")).Alignment(TextAlignmentOptions.BottomLeft).Height(40).Finish()
        .CloseStyle()
        .Add(out cameraMode).SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground).SetItemStyle(StyleSheet.OptionsDropdown).SetItemHeight(40).SetOnSelected(OnSelectCameraMode).Width(300).Height(40).Finish();

        // Five shared entries with numbers -2 to 2 (list indices 0 to 4), each labelled by its
        // 'defaultSetting.<n>' string; the dropdowns below pick subsets of them by index.
        List<DropdownData> defaultPerQuantity = new List<DropdownData>();
        for (int i = DisabledShadowLevel; i <= 2; i++) {
            defaultPerQuantity.Add(new DropdownData(i, SS.Get("defaultSetting." + i)));
        }

        // Indices 0 to 3 give shadow levels -2, -1, 0 and 1, so only the shadow list offers the
        // disabled level.
        shadowDropdown.SetOptions(new List<DropdownData>{defaultPerQuantity[0], defaultPerQuantity[1], defaultPerQuantity[2], defaultPerQuantity[3]});
        int shadowQuality = GlobalSave.instance.GetGenericSetting("shadowDetailLevel", 0);
        // The current entry is rebuilt from the stored number rather than taken from the list; an
        // unset setting reads as 0.
        shadowDropdown.SetCurrentDropdownData(new DropdownData(shadowQuality, SS.Get("defaultSetting." + shadowQuality)));
        shadowDropdown.SetTooltipMainMenu("shadowQuality.tooltip");
        
        // Indices 1 to 3 give detail levels -1, 0 and 1, which UpdateGeneralDetailLevel turns into
        // 0.5, 1 and 2.
        generalDetail.SetOptions(new List<DropdownData>{defaultPerQuantity[1], defaultPerQuantity[2], defaultPerQuantity[3]});
        int detailLevel = GlobalSave.instance.GetGenericSetting("generalDetailLevel", 0);
        generalDetail.SetCurrentDropdownData(new DropdownData(detailLevel, SS.Get("defaultSetting." + detailLevel)));
        generalDetail.SetTooltipMainMenu("generalDetailLevel.tooltip");

        // Camera mode options carry a string id instead of a number; the stored id defaults to
        // orthographic.
        cameraMode.SetOptions(new List<DropdownData>{new DropdownData("orthographic", SS.Get("cameraMode.orthographic")), new DropdownData("perspective", SS.Get("cameraMode.perspective"))});
        string cameraModeString = GlobalSave.instance.GetGenericSetting("cameraMode", "orthographic");
        cameraMode.SetCurrentDropdownData(new DropdownData(detailLevel, SS.Get("cameraMode." + cameraModeString)));
        
        AddOnOffSettingDefaultOff("multiThreadedRendering", this);

    }

    public override void Style() {
        base.Style();

    }

    /*
        This function creates a label with the specified id, and below it a dropdown defaulting to off.
    */
    private void AddOnOffSettingDefaultOff(string id, Layout layout) {
        DropdownWrapper settingDropdown;

        layout.OpenStyle(StyleSheet.OptionsMenuLabels)
        .Add<TextWrapper>().Text(SS.Get(id + ".label").ToUpperInvariant()).Alignment(TextAlignmentOptions.BottomLeft).Height(40).Finish()
        .CloseStyle()
        .Add(out settingDropdown).SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground).SetItemStyle(StyleSheet.OptionsDropdown).SetItemHeight(40).SetOnSelected(delegate (DropdownData data) {OptionsTab.OnSelectOnOffSetting(id, data);}).Width(300).Height(40).Finish();

        // Stored values are 0 for off and 1 for on, while the labels are looked up one lower, so 0
        // shows the 'interfaceDefault.-1' text and 1 shows the 'interfaceDefault.0' text.
        List<DropdownData> defaultPerSetting = new List<DropdownData>();
        // Default is Off
        defaultPerSetting.Add(new DropdownData(0, SS.Get("interfaceDefault.-1")));
        defaultPerSetting.Add(new DropdownData(1, SS.Get("interfaceDefault.0")));

        settingDropdown.SetOptions(defaultPerSetting);
        int settingValue = GlobalSave.instance.GetGenericSetting(id, 0);
        // Example: a saved 1 becomes label key 'interfaceDefault.0'; an unset setting reads 0 and
        // shows the off entry.
        settingDropdown.SetCurrentDropdownData(new DropdownData(settingValue, SS.Get("interfaceDefault." + (settingValue - 1))));
        // The tooltip is attached only when a localized tooltip string exists for this id.
        if (SS.Exists(id + ".tooltip")) {
            settingDropdown.SetTooltipMainMenu(id + ".tooltip");
        }
    }

    /// <summary>
    /// Applies saved graphics values without a panel; it only ever switches shadows off, so for any
    /// other level Unity's current shadow setting is left alone.
    /// </summary>
    internal static void Init() {
        if (GlobalSave.instance.shadowDetailLevel == DisabledShadowLevel) {
            QualitySettings.shadows = ShadowQuality.Disable;
        }

        UpdateGeneralDetailLevel();

    }

    private static void UpdateGeneralDetailLevel() {
        // The simplfication is not linear
        generalDetailLevelFloat = Mathf.Pow(2, GlobalSave.instance.generalDetailLevel + 1) / 2;

        Debug.Log("generalDetailLevel = " + GlobalSave.instance.generalDetailLevel);
        Debug.Log("generalDetailLevelFloat = " + generalDetailLevelFloat);
    }

    private void OnSelectShadowQuality(DropdownData obj) {
        // Choosing the value that is already stored returns early and skips both the shadow toggle
        // and the object-wide notification below.
        if (GlobalSave.instance.GetGenericSetting("shadowDetailLevel", 0) == obj.number) {
            return;
        }

        GlobalSave.instance.SetGenericSetting("shadowDetailLevel", obj.number);

        // If set to the Disable option then turn them off completely
        if (GlobalSave.instance.shadowDetailLevel == DisabledShadowLevel) {
            QualitySettings.shadows = ShadowQuality.Disable;
        } else {
            QualitySettings.shadows = ShadowQuality.All;

            // Objects are notified only when both a game scene and a model exist.
            if (SingletonPrefab<Backbone>.instance.gameScene != null && ModelThread.model != null) {
                // The model's objects are copied into a new HashSet on the model thread, and the
                // render thread walks only that snapshot rather than the model's own collection.
                ModelThread.Do(() => {
                    HashSet<ObjectData> objs = new HashSet<ObjectData>(ModelThread.model.objects);
                    RenderThread.Do(() => {
                        foreach (ObjectData objectData in objs) {
                            objectData.Do(Events.ShadowSettingUpdate);
                        }
                    });
                });
                // This call runs on the calling thread right after the work is queued, not inside
                // the queued delegates.
                SingletonPrefab<Backbone>.instance.gameScene.voCollectionManager.ShadowSettingUpdated();
            }
        }
    }

    private void OnSelectDetailLevel(DropdownData obj) {
        // There is no same-value check here, so every selection saves the value and recomputes the
        // multiplier.
        GlobalSave.instance.SetGenericSetting("generalDetailLevel", obj.number);

        UpdateGeneralDetailLevel();
    }

    private void OnSelectCameraMode(DropdownData obj) {
        // Saves the option's string id, then has the world camera reread it.
        GlobalSave.instance.SetGenericSetting("cameraMode", obj.id);

        SingletonPrefab<Backbone>.instance.worldCamera.UpdateCameraMode();
    }
}
