using UnityEngine;

/// <summary>
/// The view toggles at the top right of the game screen: hide the points that float up from
/// attractions, hide the staff's task bubbles, and drop the walls and objects that drop away by
/// hand. Each toggle is on while its setting is on; the values are read by the parts they affect
/// (task bubbles, drop-aways, first-person mode).
/// </summary>
public class TopRightBar : Layout {
    public FlatImageToggleButton pointBubbleToggle;
    public FlatImageToggleButton taskBubbleToggle;
    public FlatImageToggleButton dropdownToggle;

    // Whether task bubbles are hidden.
    public bool currentTaskBubbleValue { get { return taskBubbleToggle != null && taskBubbleToggle.isOn; } }

    // Whether the objects that drop away by hand are dropped.
    public bool currentDropdownValue { get { return dropdownToggle != null && dropdownToggle.isOn; } }

    public override void CreateUI() {
        base.CreateUI();
        ScaleBy(UIKit.ScaleType.ScreenHeight);
        // Left of the objective toggles, which take the right edge.
        Anchor(UIAnchor.TopRight).Pivot(UIAnchor.TopRight);
        Horizontal().Spacing(1).DisableChildForceExpandWidth();
        X(-(59f + 30f + 10f)).Y(-30f);
        OpenStyle(StyleSheet.GameBarButtons);
        Add(out pointBubbleToggle)
            .OnValueChanged(OnPointBubblesChanged)
            .Image("point_bubbles", 0.45f)
            .Tooltip("hidePointBubblesTooltip")
            .Width(55f).Height(55f, false)
            .Finish();
        // The task bubble manager reads the value every frame.
        Add(out taskBubbleToggle)
            .Image("task_bubbles", 0.45f)
            .Tooltip("hideTaskBubblesTooltip")
            .Width(55f).Height(55f, false)
            .Finish();
        Add(out dropdownToggle)
            .OnValueChanged(OnDropdownChanged)
            .Image("dropaway", 0.45f)
            .Tooltip("dropawayTooltip")
            .Width(55f).Height(55f, false)
            .Finish();
        CloseStyle();
    }

    public override void Style() {
        base.Style();
    }

    void OnPointBubblesChanged(bool hidden) {
        var gameScene = Backbone.instance.gameScene;
        if (gameScene != null) {
            // SetPointFloatOff(true) shows the points.
            gameScene.SetPointFloatOff(!hidden);
        }
    }

    void OnDropdownChanged(bool dropped) {
        ModelThread.Do(() => {
            Model model = ModelThread.model;
            if (model == null) {
                return;
            }
            foreach (ObjectData o in model.objects.ToArray()) {
                if (o.dropaway != null && o.inGameWorld) {
                    o.dropaway.SetDropped(dropped);
                }
            }
        });
    }
}
