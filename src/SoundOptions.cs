/*
 * Builds the sound options panel with four labelled sliders for main, music, interface and
 * atmosphere volume, each positioned from its saved generic setting. Slider changes go through
 * OnValueChanged, which rounds and saves the value. It then tells the sound manager when the
 * change affects atmosphere sounds or music. A main volume change counts for both, because the
 * atmosphere level used is the product of atmosphere and main volume.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class SoundOptions : Layout {
    private TextWrapper mainVolumeLabel;
    private TextWrapper musicVolumeLabel;
    private TextWrapper interfaceVolumeLabel;
    private TextWrapper voiceVolumeLabel;
    private TextWrapper atmosphereVolumeLabel;
    private Slider mainVolume;
    private Slider musicVolume;
    private Slider interfaceVolume;
    private Slider voiceVolume;
    private Slider atmosphereVolume;

    public override void CreateUI() {
        base.CreateUI();
        Vertical().ScaledSpacing(10).Padding(100, 100, 100, 100).DisableChildForceExpandWidth().DisableChildForceExpandHeight();
        OpenStyle(StyleSheet.OptionsMenuLabels)
        .Add(out mainVolumeLabel).Alignment(TMPro.TextAlignmentOptions.BottomLeft).Height(40).Finish()
        .OpenStyle(StyleSheet.OptionsSlider).Add(out mainVolume).SetLabel(mainVolumeLabel, "mainVolume").SetValueChangedVisualOnly((float v) => {OnValueChanged("mainVolume", v);}).Width(300).Height(25).Finish().CloseStyle()
        .Add(out musicVolumeLabel).Alignment(TMPro.TextAlignmentOptions.BottomLeft).Height(40).Finish()
        .OpenStyle(StyleSheet.OptionsSlider).Add(out musicVolume).SetLabel(musicVolumeLabel, "musicVolume").SetValueChangedVisualOnly((float v) => {OnValueChanged("musicVolume", v);}).Width(300).Height(25).Finish().CloseStyle()
        .Add(out interfaceVolumeLabel).Alignment(TMPro.TextAlignmentOptions.BottomLeft).Height(40).Finish()
        .OpenStyle(StyleSheet.OptionsSlider).Add(out interfaceVolume).SetLabel(interfaceVolumeLabel, "interfaceVolume").SetValueChangedVisualOnly((float v) => {OnValueChanged("interfaceVolume", v);}).Width(300).Height(25).Finish().CloseStyle()
        .Add(out atmosphereVolumeLabel).Alignment(TMPro.TextAlignmentOptions.BottomLeft).Height(40).Finish()
        .OpenStyle(StyleSheet.OptionsSlider).Add(out atmosphereVolume).SetLabel(atmosphereVolumeLabel, "atmosphereVolume").SetValueChangedVisualOnly((float v) => {OnValueChanged("atmosphereVolume", v);}).Width(300).Height(25).Finish().CloseStyle()
        .CloseStyle();

        // Slider positions come from the saved values and default to 0 when a setting is unset.
        mainVolume.SetPositionExternal(GlobalSave.instance.GetGenericSetting("mainVolume", 0f));
        musicVolume.SetPositionExternal(GlobalSave.instance.GetGenericSetting("musicVolume", 0f));
        interfaceVolume.SetPositionExternal(GlobalSave.instance.GetGenericSetting("interfaceVolume", 0f));
        atmosphereVolume.SetPositionExternal(GlobalSave.instance.GetGenericSetting("atmosphereVolume", 0f));
    }
    public override void Style() {
        base.Style();
    }

    private void OnValueChanged(string which, float volume) {
        // The effective atmosphere level (atmosphere times main) has to be read before saving,
        // because the sound manager is given both the old and the new product.
        float oldAtmosphereVolume = GlobalSave.instance.GetGenericSetting("atmosphereVolume", 0f) * GlobalSave.instance.GetGenericSetting("mainVolume", 0f);


        // Rounds to two decimals: 0.456 becomes 45.6, then 46, then 0.46.
        volume = Mathf.Round(volume * 100) / 100;

        GlobalSave.instance.SetGenericSetting(which, volume);
        // Example: with main at 0.5, moving atmosphere from 0.8 to 0.4 passes 0.4 as the old level
        // and 0.2 as the new one.
        if (which == "atmosphereVolume" || which == "mainVolume") {
            SingletonPrefab<Backbone>.instance.soundManager.UpdateAllAtmosphereSounds(oldAtmosphereVolume, (GlobalSave.instance.GetGenericSetting("atmosphereVolume", 0f) * GlobalSave.instance.GetGenericSetting("mainVolume", 0f)));
        }
        // An interface volume change is only saved; no update call follows it.
        if (which == "musicVolume" || which == "mainVolume") {
            SingletonPrefab<Backbone>.instance.soundManager.UpdateMusicVolume();
        }
    }
}
