/*
 * Builds a ConfirmationDialog with two buttons on the UI canvas and checks that Sell runs its own
 * callback only once, even when clicked twice, and that the dialog is destroyed within 120 frames.
 */
using UnityEngine;
using Xunit;

public class DialogTests {
    [Fact]
    public void ConfirmationDialogRunsTheClickedButtonsCallbackAndGoes() {
        Engine.Reset();
        // The styles are opened before the dialog is built and closed after it, in the same
        // number.
        UIKit.OpenStyle(StyleSheet.Global);
        UIKit.OpenStyle(StyleSheet.ConfirmationDialog);
        string clicked = null;
        int sells = 0;
        var dialog = UIKit.uiCanvas.Add<ConfirmationDialog>()
            .Title("Sell the tank?").Text("It holds three fish.")
            .FlatTextButton("Keep", () => clicked = "keep")
            .FlatTextButton("Sell", () => { clicked = "sell"; sells++; });
        UIKit.CloseStyle();
        UIKit.CloseStyle();
        Assert.Same(UIKit.uiCanvas.transform, dialog.transform.parent);

        TestGame.ClickButton(dialog, "Sell");
        // A second click while the dialog fades out runs nothing.
        TestGame.ClickButton(dialog, "Sell");
        Engine.RunUntil(() => dialog == null, 120);

        Assert.Equal("sell", clicked);
        Assert.Equal(1, sells);
        Assert.True(dialog == null);
    }
}
