using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The bar along the top of the game screen: the money, the clock (which pauses and opens the
/// aquarium), fast forward, the research gauges (ecology and science) and prestige, and the
/// buttons of the messages, staff, ledger and cashflow windows. It reads the model when it is
/// made, so the game UI makes it once the model is shown in the game UI.
/// </summary>
public class GameBar : Layout {
    // The game speed while fast forward is on.
    public const int FastForwardSpeed = 3;

    public DateAndTimeControls dateAndTimeControls;
    public FlatImageToggleButton fastForwardButton;
    public ResearchBar ecologyBar;
    public ResearchBar scienceBar;
    public PrestigeBar prestigeBar;
    public Dictionary<PointType, ResearchBar> barByPoint = new Dictionary<PointType, ResearchBar>();
    public MessageWindowButton messageButton;
    TextWrapper moneyText;

    public override void CreateUI() {
        base.CreateUI();
        ScaleBy(UIKit.ScaleType.ScreenHeight);
        Anchor(UIAnchor.TopCenter).Pivot(UIAnchor.TopCenter);
        Horizontal().Spacing(1).ChildAlignment(TextAnchor.UpperCenter).DisableChildForceExpandWidth();
        Y(0f);
        OpenStyle(StyleSheet.GameBarButtons);

        var money = Add<BackgroundImage>();
        money.Width(190f).Height(72f, false);
        money.Add(out moneyText).Alignment(TextAlignmentOptions.Midline).Anchor(UIAnchor.Stretch).Finish();

        Add(out dateAndTimeControls).Width(230f).Height(72f, false).Finish();

        Add(out fastForwardButton)
            .OnValueChanged(SetFastForward)
            .Image("fast_forward", 0.5f)
            .Tooltip("fastForwardTooltip", Backbone.instance.control.GetTranslatedHotkeyFor(Control.Key.TOGGLE_SPEED))
            .Width(72f)
            .Height(72f, false)
            .Finish();

        Add(out ecologyBar).SetPointType(PointType.Ecology).Width(230f).Height(72f, false).Finish();
        Add(out scienceBar).SetPointType(PointType.Science).Width(230f).Height(72f, false).Finish();
        Add(out prestigeBar).Width(230f).Height(72f, false).Finish();
        barByPoint[PointType.Ecology] = ecologyBar;
        barByPoint[PointType.Science] = scienceBar;

        Add(out messageButton).OnClick(OpenMessages).Tooltip("messagesTooltip").Width(72f).Height(72f, false).Finish();
        messageButton.SetNumberOfNewMessages(0);
        Add<FlatImageButton>().Image("staff", 0.5f).OnClick(() => OpenWindow(Backbone.instance.gameUI.windowManager.staffWindow))
            .Tooltip("staffWindowTooltip").Width(72f).Height(72f, false).Finish();
        Add<FlatImageButton>().Image("ledger", 0.5f).OnClick(() => OpenWindow(Backbone.instance.gameUI.windowManager.ledgerWindow))
            .Tooltip("ledgerWindowTooltip").Width(72f).Height(72f, false).Finish();
        Add<FlatImageButton>().Image("cashflow", 0.5f).OnClick(() => OpenWindow(Backbone.instance.gameUI.windowManager.cashflowWindow))
            .Tooltip("cashflowWindowTooltip").Width(72f).Height(72f, false).Finish();

        CloseStyle();

        // A new game runs at normal speed (ModelThread.AssignNewModel); the button follows the
        // speed that runs now, as the bar is remade with the game UI.
        fastForwardButton.isOn = ModelThread.GetGameSpeed() > 1;

        ModelThread.Do(() => {
            Model m = ModelThread.model;
            if (m == null) {
                return;
            }
            int money = m.playerData.resources.money;
            RenderThread.Do(() => UpdateMoney(money));
            m.playerData.logManager.RefreshNewMessageCountModel();
        });
    }

    public override void Style() {
        base.Style();
    }

    public void UpdateMoney(int money) {
        moneyText.Text(money >= ResourceData.UnlimitedMoney ? SS.Get("unlimitedMoney") : Utility.GetMoneyString(money));
    }

    public void SetNumberOfNewMessages(int n) {
        messageButton.SetNumberOfNewMessages(n);
    }

    void SetFastForward(bool on) {
        ModelThread.SetSpeed(on ? FastForwardSpeed : 1);
    }

    void OpenMessages() {
        var gameUI = Backbone.instance.gameUI;
        if (gameUI.messageWindow.gameObject.activeSelf) {
            gameUI.messageWindow.Dismiss();
        }
        else {
            gameUI.messageWindow.Open();
        }
    }

    static void OpenWindow(IWindow window) {
        if (window != null) {
            Backbone.instance.gameUI.windowManager.OpenWindow(window);
        }
    }
}
