using UnityEngine.UI;

/// <summary>
/// A ToggleSkillBar that is also a button (OnClick), on a background tinted by the style's
/// buttonColorBlock; ShowBar hides the segments and check box for a row that only offers a
/// choice, such as learning a new skill.
/// </summary>
public class ToggleSkillBarButton : ToggleSkillBar {
    public Image background;
    public Button button;

    public override void CreateUI() {
        background = GetOrAdd<Image>();
        button = GetOrAddButton();
        button.targetGraphic = background;
        base.CreateUI();
    }

    public override void Style() {
        base.Style();
        button.colors = style.buttonColorBlock;
        background.color = style.buttonColorBlock.normalColor;
    }

    public virtual ToggleSkillBarButton ShowBar(bool show) {
        SetBarVisible(show);
        SetToggleVisible(show);
        return this;
    }

    public override ToggleSkillBarButton Tooltip(string tooltip) {
        base.Tooltip(tooltip);
        return this;
    }
}
