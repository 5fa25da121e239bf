using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A SkillBar with a check box before its label that turns the skill's priority on or off for
/// the staff member it was set up for: a change by the player is sent to the staff's data on the
/// model thread (priority 1 for on, 0 for off).
/// </summary>
public class ToggleSkillBar : SkillBar {
    public Toggle priorityToggle;
    public Image checkMark;
    ObjectData staffObject;
    string skillName;

    public override void CreateUI() {
        base.CreateUI();
        float size = ScaleYDimension(DefaultHeight);
        Add(out Panel box).Anchor(UIAnchor.StretchLeft).Pivot(0f, 0.5f).Finish();
        box.FixedWidth(size);
        priorityToggle = box.AddComponent<Toggle>();
        priorityToggle.targetGraphic = box.image;
        box.Add(out Panel check).Anchor(0.25f, 0.75f, 0.25f, 0.75f).Finish();
        checkMark = check.image;
        priorityToggle.onValueChanged.AddListener(OnToggleChanged);
        label.rectTransform.offsetMin = new Vector2(size * 1.25f, 0f);
        ShowCheck();
    }

    public override void Style() {
        base.Style();
        checkMark.color = style.toggleOnColor;
    }

    /// <summary>
    /// Shows the staff member's priority for the skill (on when above 0), which the check box
    /// then changes.
    /// </summary>
    public virtual ToggleSkillBar SetupToggle(ObjectData staffObject, int priority, string skillName) {
        this.staffObject = staffObject;
        this.skillName = skillName;
        priorityToggle.SetIsOnWithoutNotify(priority > 0);
        ShowCheck();
        return this;
    }

    // Only the check box and label show.
    public virtual ToggleSkillBar HideBar() {
        SetBarVisible(false);
        return this;
    }

    public override ToggleSkillBar Max(int max) {
        base.Max(max);
        return this;
    }

    public override ToggleSkillBar Value(int value, int bonus = 0) {
        base.Value(value, bonus);
        return this;
    }

    public override ToggleSkillBar Label(string text) {
        base.Label(text);
        return this;
    }

    protected void SetToggleVisible(bool visible) {
        priorityToggle.gameObject.SetActive(visible);
    }

    void OnToggleChanged(bool on) {
        ShowCheck();
        if (staffObject == null || skillName == null) { return; }
        var cachedStaff = staffObject;
        var cachedSkill = skillName;
        ModelThread.Do(() => cachedStaff.staff.ChangePriority(cachedSkill, on ? 1 : 0));
    }

    void ShowCheck() {
        checkMark.enabled = priorityToggle.isOn;
    }
}
