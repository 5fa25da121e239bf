using TMPro;
using UnityEngine.Events;

/// <summary>
/// A text field: an engine TMP_InputField whose text is shown by a TextWrapper child styled like
/// any text. Its value is what was typed or set; OnFinished callbacks get it when editing ends.
/// </summary>
public class InputWrapper : UIObject {
    public TMP_InputField input;
    public TextWrapper textWrapper;

    public override void CreateUI() {
        base.CreateUI();
        input = GetOrAdd<TMP_InputField>();
        Add(out textWrapper).Anchor(UIAnchor.Stretch).Finish();
        input.onValueChanged.AddListener(value => textWrapper.Text(value));
    }

    public virtual InputWrapper Text(string value) {
        input.text = value;
        textWrapper.Text(input.text);
        return this;
    }

    public string GetText() {
        return input.text;
    }

    // Starts editing, with the keyboard's typing going to the field.
    public virtual InputWrapper Select() {
        input.ActivateInputField();
        return this;
    }

    // Called with the text when editing ends.
    public virtual InputWrapper OnFinished(UnityAction<string> callback) {
        input.onEndEdit.AddListener(callback);
        return this;
    }

    // The most characters the text can have (0 for no limit).
    public virtual InputWrapper SetCharLimit(int limit) {
        input.characterLimit = limit;
        return this;
    }

    public virtual InputWrapper Alignment(TextAlignmentOptions alignment) {
        textWrapper.Alignment(alignment);
        return this;
    }

    // The space between the text and the field's edges.
    public override InputWrapper Margin(float left, float right, float top, float bottom) {
        textWrapper.Margin(left, right, top, bottom);
        return this;
    }
}
