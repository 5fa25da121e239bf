/// <summary>
/// The game UI's side of the player's hand (what is picked up, or chosen to be placed, and
/// follows the mouse). CancelAllActions ends whatever the hand is doing before the game UI is
/// rebuilt: what is carried goes back where it came from, and the mouse goes back to no tool.
/// </summary>
public class HandUI : UIObject {
    public override void CreateUI() {
        Anchor(UIAnchor.Stretch);
        gameObject.name = "Hand";
    }

    public override void Style() {
    }

    public void CancelAllActions() {
        Control control = Backbone.instance.control;
        // Deselecting the carry tool puts its object back; with another tool current the hand is
        // emptied here.
        if (control != null && control.currentTool != NoTool.instance) {
            control.currentTool = NoTool.instance;
        }
        CarryTool.instance.DeselectToolExternal();
        ModelThread.Do(() => {
            Model model = ModelThread.model;
            if (model != null && model.playerData.handData.hand.Count > 0) {
                model.playerData.handData.ReturnAll();
            }
        });
    }
}
