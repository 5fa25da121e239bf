/*
 * Builds a scrollable list of rebindable controls with one KeyButton for each entry in keyList,
 * and their toggles share a ToggleGroup that can be entirely off. Turning a button on makes it the
 * capture target, shows the 'press escape' hint and sets the main menu's escapeDisabled flag.
 * While a target is set, Update polls the keyboard every frame until it sees a key, Escape or a
 * mouse button. A key saves a new single-key combination, Escape saves none, and a mouse button
 * cancels; each of these ends by switching all toggles off. A reset button opens a confirmation
 * dialog that restores the default bindings and refreshes every row.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class KeyAssignmentOptions : UIObject {
    /// <summary>
    /// The order of this list is the order of the rows on screen.
    /// </summary>
    private List<Control.Key> keyList = new List<Control.Key> {
        Control.Key.UP,
        Control.Key.LEFT,
        Control.Key.DOWN,
        Control.Key.RIGHT,
        Control.Key.ROTATE_CAMERA_CLOCKWISE,
        Control.Key.ROTATE_CAMERA_ANTICLOCKWISE,
        Control.Key.ORBIT_MODIFIER,
        Control.Key.ZOOM_IN,
        Control.Key.ZOOM_OUT,
        Control.Key.ZOOM_MODIFIER,
        Control.Key.CENTER_CAMERA,
        Control.Key.ROTATE_ANTICLOCKWISE,
        Control.Key.ROTATE_CLOCKWISE,
        Control.Key.DELETE,
        Control.Key.MOVE,
        Control.Key.EXPAND,
        Control.Key.FILL_IN,
        Control.Key.WALLS,
        Control.Key.PLATFORMS,
        Control.Key.STAIRS,
        Control.Key.PAUSE,
        Control.Key.TOGGLE_SPEED,
        Control.Key.PRINT_SCREEN,
        Control.Key.PRINT_SCREEN_NO_UI,
        Control.Key.BUILD_MENU_SEARCH,
        Control.Key.CLOSE_ALL_WINDOWS
    };
    /// <summary>
    /// Every KeyCode except the three mouse buttons, because Update treats those as a cancel rather
    /// than a binding.
    /// </summary>
    private List<KeyCode> allKeyCodes;
    private ToggleGroup buttonGroup;
    /// <summary>
    /// The button currently waiting for a key press, or null when no capture is active.
    /// </summary>
    private KeyButton currentButton;
    private Layout container;
    private ScrollViewWrapper scrollView;
    private List<KeyButton> buttons = new List<KeyButton>();
    private TextWrapperPanel pressEscape;

    public override void CreateUI() {
        buttonGroup = gameObject.AddComponent<ToggleGroup>();

        Add(out scrollView).AddScrollBar(18).Anchor(UIAnchor.StretchAll).Finish();
        Add(out container).Vertical().DisableChildForceExpandWidth().Padding(200, 200, 80, 80).ScaledSpacing(5).Anchor(UIAnchor.StretchAll).Finish();
        container.contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        scrollView.SetScrollableArea(container.rectTransform);
        foreach (Control.Key k in keyList) {
            KeyButton kb;
            // kb is declared inside the loop, so each lambda captures its own row.
            container.Add(out kb).OnValueChanged((bool b) => {OnValueChanged(kb, b);}).Key(k).SetToggleGroup(buttonGroup).Finish();
            buttons.Add(kb);
        }
        // Lets the group end with no toggle on, which is the idle state after a capture ends.
        buttonGroup.allowSwitchOff = true;

        allKeyCodes = new List<KeyCode>((KeyCode[])System.Enum.GetValues(typeof(KeyCode)));
        allKeyCodes.Remove(KeyCode.Mouse0);
        allKeyCodes.Remove(KeyCode.Mouse1);
        allKeyCodes.Remove(KeyCode.Mouse2);
        container.Add<Spacer>().Height(45).Finish();

        OpenStyle(StyleSheet.DifficultyButtons);
        container.Add<FlatTextButton>().Text(SS.Get("resetToDefault")).OnClick(OpenResetToDefaultDialog).Width(950).Height(45).Finish();
        CloseStyle();

        OpenStyle(StyleSheet.KeyAssignmentEscapeTooltip);
        Add(out pressEscape).Text(SS.Get("keyAssignmentPressEscapeToUnbind")).Alignment(TextAlignmentOptions.Center).Margin(22, 22, 11, 11).Anchor(UIAnchor.BottomCenter).Pivot(UIAnchor.BottomCenter).Width(1000).Height(45).Y(14).Finish();
        CloseStyle();
        pressEscape.AddComponent<VerticalLayoutGroup>();
        pressEscape.contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        pressEscape.contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        pressEscape.gameObject.SetActive(false);
    }

    public override void Style() {
    }

    private void OnValueChanged(KeyButton k, bool b) {
        // Only the button being captured ends the capture when it turns off; any other button
        // turning off leaves the state unchanged.
        if (!b && currentButton == k) {
            currentButton = null;
            SingletonPrefab<Backbone>.instance.mainMenu.escapeDisabled = false;
            pressEscape.gameObject.SetActive(false);
            return;
        }
        // Turning a button on makes it the capture target and replaces any earlier target.
        if (b) {
            SingletonPrefab<Backbone>.instance.mainMenu.escapeDisabled = true;
            currentButton = k;
            pressEscape.gameObject.SetActive(true);
        }
    }

    private void Update() {
        if (currentButton == null) {
            return;
        }
        bool pressed = false;
        KeyCombination newCombination = null;
        // A held mouse button cancels without saving anything, and it clears escapeDisabled
        // directly.
        if (Input.GetKey(KeyCode.Mouse0) || Input.GetKey(KeyCode.Mouse1) || Input.GetKey(KeyCode.Mouse2)) {
            buttonGroup.SetAllTogglesOff(true);
            SingletonPrefab<Backbone>.instance.mainMenu.escapeDisabled = false;
            return;
        }
        // Escape unbinds the control: the null combination makes the row show empty text.
        if (Input.GetKey(KeyCode.Escape)) {
            pressed = true;
            newCombination = null;
        }
        else {
            // The scan has no break, so if several keys are held, the one that comes latest in
            // enum order is saved.
            foreach (KeyCode k in allKeyCodes) {
                if (Input.GetKey(k)) {
                    pressed = true;
                    newCombination = new KeyCombination(k);
                }
            }
        }
        // currentButton is not cleared here; that happens in OnValueChanged when the row's toggle
        // reports false.
        if (pressed) {
            currentButton.SetKey(newCombination);
            buttonGroup.SetAllTogglesOff(true);
            SingletonPrefab<Backbone>.instance.mainMenu.escapeDisabled = false;
        }
    }

    /// <summary>
    /// The dialog opens three styles and closes the same three afterwards, so the style stack ends
    /// as it began.
    /// </summary>
    private void OpenResetToDefaultDialog() {
        OpenStyle(StyleSheet.Global);
        OpenStyle(StyleSheet.MainMenu);
        OpenStyle(StyleSheet.ConfirmationDialog);
        ConfirmationDialog dialog;
        SingletonPrefab<Backbone>.instance.mainMenu.Add<ConfirmationDialog>(out dialog)
            .Title(SS.Get("resetToDefault"))
            .Text(SS.Get("resetToDefaultText"))
            .FlatTextButton(SS.Get("cancel"))
            .FlatTextButton(SS.Get("confirm"), delegate {
                // Each row caches its text, so after the reset every row rereads its binding.
                GlobalSave.instance.ResetKeyBindingsToDefault();
                foreach (KeyButton k in buttons) {k.UpdateButtonTextFromSettings();}
            }, true)
        .Finish();
        CloseStyle();
        CloseStyle();
        CloseStyle();
        UITransitions.FadeIn(dialog.gameObject);
    }
}
