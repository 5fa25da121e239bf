/// <summary>
/// The tool while the camera looks through the player's eyes (CameraControl's mouse look): the
/// camera has the mouse, so the world is neither pointed at nor clicked.
/// </summary>
public class FirstPersonTool : MouseTool {
    public static readonly FirstPersonTool instance = new FirstPersonTool();

    public override void OnSelectTool() {
        base.OnSelectTool();
        NoTool.instance.HideHighlight();
    }

    public override void Update() {
    }
}
