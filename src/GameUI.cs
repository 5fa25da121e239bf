using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

/// <summary>
/// The in-game UI: every window, bar and panel of the game screen, on the UI canvas, made by
/// Backbone when a game starts (and again when the language or resolution changes). It drives
/// the per-frame refresh of the game's views (the window manager, the world overlay, the scene's
/// shader clock) and tidies the UI as objects leave the game (Backbone hands it every object as
/// the object is given to or taken from the game UI, on the model thread).
///
/// The model sets itself up lazily on the model thread, the first time it is shown. So the parts
/// that read the model as they are made (the game bar, whose clock reads the date) are made once
/// the model is being shown in the game UI: the model thread waits, in the model's
/// OnAssignToGameUI, for the render thread to make them. A game UI made for a model that is
/// already shown (the UI remade while a game runs) makes everything at once.
/// </summary>
public class GameUI : UIObject {
    public Tooltip tooltip;
    public StaffTooltip staffTooltip;
    public WindowManager windowManager;
    public BuildWindow buildWindow;
    public ZoneUI zoneUI;
    public GameBar gameBar;
    public TopRightBar topRightBar;
    public ObjectiveToggles objectiveToggles;
    public NotificationBox notificationBox;
    public MessageWindow messageWindow;
    public NewMessage newMessage;
    public ResearchWindow scienceWindow;
    public ResearchWindow ecologyWindow;
    public Dictionary<PointType, ResearchWindow> researchWindowByPointType = new Dictionary<PointType, ResearchWindow>();
    public PrestigeWindow prestigeWindow;
    public LevelUpWindow levelUpWindow;
    public DayAnnouncer dayAnnouncer;
    public FloatTextManager floatTextManager;
    public HandUI hand;
    public ChangeHover changeHover;
    public HighlightManager highlightManager = new HighlightManager();
    // The confirmation dialog open over the game, if any (set by whoever opens one).
    public ConfirmationDialog dialog;

    // Frames between refreshes of the prestige window.
    const int PrestigeRefreshFrames = 30;

    // The model whose OnAssignToGameUI this UI waits for, until it comes.
    Model waitingFor;
    Action onModelAssigned;
    readonly ManualResetEventSlim gamePartsReady = new ManualResetEventSlim(false);
    volatile bool gamePartsBuilt;
    volatile bool cleared;
    int prestigeTimer;
    bool zoneUIOpen;

    public override void CreateUI() {
        // Set first: the parts made below find the game UI through Backbone as they are made.
        Backbone.instance.gameUI = this;
        Anchor(UIAnchor.Stretch);
        ScaleBy(UIKit.ScaleType.ScreenHeight);
        gameObject.name = "GameUI";

        OpenStyle(StyleSheet.GameUI);

        Add(out windowManager).Finish();
        Add(out buildWindow).Finish();
        Add(out zoneUI).Finish();
        Add(out topRightBar).Finish();
        Add(out objectiveToggles).Finish();
        Add(out dayAnnouncer).Finish();

        OpenStyle(StyleSheet.Window);
        Add(out ecologyWindow).PointType(PointType.Ecology).Finish();
        Add(out scienceWindow).PointType(PointType.Science).Finish();
        Add(out prestigeWindow).Finish();
        Add(out levelUpWindow).Finish();
        Add(out messageWindow).Finish();
        Add(out newMessage).Finish();
        CloseStyle();
        researchWindowByPointType[PointType.Ecology] = ecologyWindow;
        researchWindowByPointType[PointType.Science] = scienceWindow;

        Add(out notificationBox).Anchor(UIAnchor.BottomCenter, false).Finish();
        Add(out floatTextManager).Finish();
        Add(out hand).Finish();
        Add(out staffTooltip).Finish();
        Add(out changeHover).Finish();
        Add(out tooltip).Z(-200f).Finish();

        CloseStyle();

        // The windows and pop-ups show when they are opened.
        ecologyWindow.gameObject.SetActive(false);
        scienceWindow.gameObject.SetActive(false);
        prestigeWindow.gameObject.SetActive(false);
        levelUpWindow.gameObject.SetActive(false);
        messageWindow.gameObject.SetActive(false);
        newMessage.gameObject.SetActive(false);
        dayAnnouncer.gameObject.SetActive(false);
        notificationBox.gameObject.SetActive(false);
        staffTooltip.gameObject.SetActive(false);
        changeHover.gameObject.SetActive(false);
        tooltip.gameObject.SetActive(false);

        Model model = ModelThread.model;
        if (model != null && model.assignedToGameUI) {
            BuildGameParts();
        }
        else if (model != null) {
            // A game being set up, before its model thread runs: the handler goes on the model
            // as model-thread work.
            waitingFor = model;
            onModelAssigned = OnModelAssignedToGameUI;
            ModelThread.Do(() => model.OnAssignToGameUI += onModelAssigned);
        }
    }

    public override void Style() {
    }

    #region Made once the model is shown
    // Model thread, from the model's AssignToGameUI: the game parts are made before the model
    // goes on to use them.
    void OnModelAssignedToGameUI() {
        Model model = waitingFor;
        if (model != null) {
            model.OnAssignToGameUI -= onModelAssigned;
        }
        if (gamePartsBuilt || cleared) {
            return;
        }
        RenderThread.Do(() => {
            try {
                if (!cleared && this != null) {
                    BuildGameParts();
                }
            }
            finally {
                gamePartsReady.Set();
            }
        });
        // Gives up when the game is left meanwhile (the UI cleared, or another model runs).
        while (!gamePartsReady.Wait(50)) {
            if (cleared || ModelThread.model != model) {
                return;
            }
        }
    }

    // Render thread.
    void BuildGameParts() {
        if (gamePartsBuilt) {
            return;
        }
        UIKit.OpenStyle(StyleSheet.GameUI);
        Add(out gameBar).Finish();
        UIKit.CloseStyle();
        // Among the other bars, under the windows and pop-ups made before it.
        gameBar.rectTransform.SetSiblingIndex(buildWindow.rectTransform.GetSiblingIndex() + 1);
        gamePartsBuilt = true;
    }
    #endregion

    #region Objects
    // Model thread: the object is shown in the game UI. Its bubbles are the world UI's; the
    // game UI's lists read the model when they show.
    internal void AssignToGameUI(ObjectData o) {
    }

    /// <summary>
    /// Model thread: the object leaves the game UI (it is deleted, sold or picked up). Its window
    /// closes, nothing waits to hear about its highlight, and no tooltip or zone panel shows it.
    /// </summary>
    internal void UnassignFromGameUI(ObjectData o) {
        if (o == null) {
            return;
        }
        RenderThread.Do(() => {
            if (cleared || this == null) {
                return;
            }
            ObjectWindow window = windowManager.GetObjectWindowAssociatedWithObject(o);
            if (window != null) {
                window.Dismiss();
            }
            highlightManager.doOnHighlight.Remove(o);
            tooltip.HideTooltip(o);
            staffTooltip.HideTooltip(o);
            if (zoneUI.currentStaff == o) {
                zoneUI.currentStaff = null;
            }
        });
    }
    #endregion

    void Update() {
        // A dialog that has gone (closed by its buttons) no longer blocks the game's keys.
        if ((object)dialog != null && (dialog == null || !dialog.gameObject.activeInHierarchy)) {
            dialog = null;
        }
        if (!gamePartsBuilt) {
            return;
        }
        windowManager.UpdateValues();
        if (prestigeWindow.gameObject.activeSelf && --prestigeTimer <= 0) {
            prestigeTimer = PrestigeRefreshFrames;
            prestigeWindow.UpdateValues();
        }
        Backbone backbone = Backbone.instance;
        if (backbone.worldUI != null) {
            backbone.worldUI.UpdateValues();
        }
        if (backbone.gameScene != null) {
            backbone.gameScene.UpdateValues();
        }
        // The zone panel belongs to the zone tool: it goes when another tool is chosen.
        if (zoneUIOpen && backbone.control != null && backbone.control.currentTool != ZoneTool.instance) {
            CloseZoneUI();
        }
    }

    /// <summary>
    /// Opens the zone panel with the staff member chosen, on their zone, and picks up the zone
    /// tool; the build window makes way for it until another tool is chosen.
    /// </summary>
    public void OpenZoneUI(ObjectData staff) {
        if (staff == null) {
            return;
        }
        ModelThread.Do(() => {
            if (staff.staff == null) {
                return;
            }
            Zone zone = staff.staff.GetZone();
            RenderThread.Do(() => {
                if (cleared || this == null) {
                    return;
                }
                buildWindow.DeselectAllTools();
                zoneUI.SetCurrentZoneFirst(zone);
                zoneUI.currentStaff = staff;
                ZoneTool.instance.SetCurrentZone(zone);
                Backbone.instance.control.currentTool = ZoneTool.instance;
                zoneUIOpen = true;
                UITransitions.FadeOut(buildWindow.gameObject, 0.1f);
                UITransitions.FadeIn(zoneUI.gameObject, 0.1f);
                zoneUI.Populate();
            });
        });
    }

    void CloseZoneUI() {
        zoneUIOpen = false;
        UITransitions.FadeOut(zoneUI.gameObject, 0.1f);
        UITransitions.FadeIn(buildWindow.gameObject, 0.1f);
    }

    // A rank up makes more things available: the build menu and the research windows show them.
    public void UpdateOnRankUp() {
        buildWindow.UpdateOnRankUp();
        scienceWindow.RefreshOnNextOpen();
        ecologyWindow.RefreshOnNextOpen();
        if (gameBar != null) {
            gameBar.ecologyBar.Init();
            gameBar.scienceBar.Init();
        }
    }

    /// <summary>
    /// Before the game UI is destroyed (the game is left or the UI is remade): nothing stays
    /// highlighted or waits for it.
    /// </summary>
    public void ClearUp() {
        cleared = true;
        gamePartsReady.Set();
        StopAllCoroutines();
        highlightManager.RemoveAllHighlights();
        highlightManager.doOnHighlight.Clear();
        dialog = null;
        Model model = waitingFor;
        if (model != null && onModelAssigned != null) {
            ModelThread.Do(() => model.OnAssignToGameUI -= onModelAssigned);
        }
        waitingFor = null;
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        cleared = true;
        gamePartsReady.Set();
    }
}
