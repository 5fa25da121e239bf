using System;
using TMPro;

/// <summary>
/// A flat text toggle button whose label can be edited: SelectInput swaps the label for an input
/// field holding its text, and when editing ends the label comes back and the SetOnFinished
/// callbacks get the new text (a blank one is dropped and the label kept).
/// </summary>
public class FlatTextToggleInputButton : FlatTextToggleButton {
    public TMP_InputField input;
    TextWrapper inputText;
    Action<string> onFinished;

    public override void CreateUI() {
        base.CreateUI();
        Add(out inputText).Anchor(UIAnchor.Stretch).Finish();
        inputText.Alignment(TextAlignmentOptions.Midline);
        input = inputText.AddComponent<TMP_InputField>();
        input.onValueChanged.AddListener(value => inputText.Text(value));
        input.onEndEdit.AddListener(EndEdit);
        inputText.gameObject.SetActive(false);
    }

    public FlatTextToggleInputButton SetOnFinished(Action<string> callback) {
        onFinished += callback;
        return this;
    }

    // The margin of the label and of the input.
    public override FlatTextToggleInputButton Margin(float left, float right, float top, float bottom) {
        base.Margin(left, right, top, bottom);
        inputText.Margin(left, right, top, bottom);
        return this;
    }

    // Starts editing the label.
    public void SelectInput() {
        input.text = textWrapper.text.text;
        textWrapper.gameObject.SetActive(false);
        inputText.gameObject.SetActive(true);
        input.ActivateInputField();
    }

    void EndEdit(string value) {
        inputText.gameObject.SetActive(false);
        textWrapper.gameObject.SetActive(true);
        if (value == null || value.Trim().Length == 0) { return; }
        if (onFinished != null) { onFinished(value); }
    }
}
