/*
 * Shows one control binding as a row: a localized label for the Control.Key and a toggle button
 * whose text names the bound key. The button's toggle events and toggle group are passed through
 * to the caller. SetKey both saves the combination to GlobalSave and updates the button text.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class KeyButton : Layout {
    private FlatTextToggleButton b;
    private TextWrapperPanel label;
    private Control.Key key;
    
    public override void CreateUI() {
        base.CreateUI();
        Horizontal().DisableChildForceExpandWidth().Height(45);
        OpenStyle(StyleSheet.DifficultyTitle);
        Add(out label).Alignment(TMPro.TextAlignmentOptions.MidlineLeft).Margin(30, 0, 0, 0).Width(550).Finish();
        CloseStyle();
        OpenStyle(StyleSheet.DifficultyButtons);
        Add(out b).Width(400).Finish();
        CloseStyle();
    }

    public override void Style() {
        base.Style();
    }

    /// <summary>
    /// label and b are created in CreateUI, so this depends on CreateUI having run; the stored key
    /// is used later by SetKey and by refreshes.
    /// </summary>
    public KeyButton Key(Control.Key k) {
        label.Text(SS.Get("key." + k.ToString()));
        key = k;

        UpdateButtonText(GlobalSave.instance.GetKeyCombination(k));

        return this;
    }

    public void SetKey(KeyCombination keyComb) {
        GlobalSave.instance.SaveKeyCombination(key, keyComb);
        UpdateButtonText(keyComb);
    }

    public void UpdateButtonTextFromSettings() {
        UpdateButtonText(GlobalSave.instance.GetKeyCombination(key));
    }

    /// <summary>
    /// Null means unbound and shows empty text; otherwise the row shows the localized
    /// 'keyName.&lt;KeyCode&gt;' string when one exists, and the KeyCode's enum name when it does
    /// not.
    /// </summary>
    private void UpdateButtonText(KeyCombination keyComb) {
        string buttonText;
        if (keyComb == null) {
            buttonText = string.Empty;
        }else{
            string keyNameString = "keyName." + keyComb.key.ToString();
            if(SS.Exists(keyNameString)){
                buttonText = SS.Get(keyNameString);
            }else{
                buttonText = keyComb.key.ToString();            
            }
        }
        b.Text(buttonText);
    }

    public KeyButton OnValueChanged(UnityAction<bool> v) {
        b.OnValueChanged(v);
        return this;
    }

    internal KeyButton SetToggleGroup(ToggleGroup buttonGroup) {
        b.SetToggleGroup(buttonGroup);
        return this;
    }

}
