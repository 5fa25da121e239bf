/// <summary>
/// A check box that shows a plus while checked and a minus while not, for a heading that collapses
/// (plus: collapsed) and expands (minus).
/// </summary>
public class CheckBoxPlusMinus : CheckBox {
    public bool IsPlus() {
        return IsChecked();
    }

    public void SetPlus(bool value, bool ignoreCallback) {
        SetChecked(value, ignoreCallback);
    }

    // Flips it, running the callbacks.
    public void Toggle() {
        SetChecked(!IsChecked(), false);
    }

    protected override void UpdateIcon() {
        if (icon == null || toggle == null) { return; }
        icon.BackgroundImage(toggle.isOn ? "plus" : "minus");
        icon.gameObject.SetActive(true);
        icon.Color(hovered && toggle.interactable ? iconColors.highlightedColor : iconColors.normalColor);
    }
}
