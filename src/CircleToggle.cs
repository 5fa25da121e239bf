/// <summary>
/// A round toggle: a circle with a dot in it that shows while it is on.
/// </summary>
public class CircleToggle : BasicToggleButton {
    // The gap between the circle's edge and the dot, in native-screen units.
    const float DotInset = 5f;

    public override void CreateUI() {
        base.CreateUI();
        background.sprite = ImageWrapper.GetSprite("circle");
        toggleOnGraphic.BackgroundImage("circle").Offset(DotInset, DotInset, DotInset, DotInset);
    }
}
