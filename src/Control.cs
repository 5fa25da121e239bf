/*
 * Reads rebindable hotkeys and runs per-frame input handling. Update first forwards to the
 * selected mouse tool, unless tools are disabled or another tool holds the lock, then polls
 * hotkeys for cheats, Escape, screenshots, build-window toggles and camera actions.
 * LoadControlSettings must run before any query because it fills the per-Key table of primary and
 * secondary KeyCombinations from GlobalSave, and SaveKeyCombination keeps that table and the store
 * in step. IsKeyDown and IsKeyUp set latches so each reports at most one hit per frame until
 * LateUpdate clears them. Helper raycasts map screen pixels to world points or visual objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/**
* Handles input.
*/
public class Control : MonoBehaviour {
    /// <summary>
    /// LoadControlSettings iterates every value of this enum, so a new value automatically gets a
    /// primary and a secondary slot read from GlobalSave.
    /// </summary>
    public enum Key {
        UP, DOWN, LEFT, RIGHT, ZOOM_IN, ZOOM_OUT, PRINT_SCREEN, PRINT_SCREEN_NO_UI,
        ROTATE_CLOCKWISE, ROTATE_ANTICLOCKWISE,
        SAVE_GAME_1, SAVE_GAME_2, SAVE_GAME_3, SAVE_GAME_4, SAVE_GAME_5,
        SAVE_GAME_6, SAVE_GAME_7, SAVE_GAME_8, SAVE_GAME_9, SAVE_GAME_0,
        LOAD_GAME_1, LOAD_GAME_2, LOAD_GAME_3, LOAD_GAME_4, LOAD_GAME_5,
        LOAD_GAME_6, LOAD_GAME_7, LOAD_GAME_8, LOAD_GAME_9, LOAD_GAME_0,
        PAUSE, SPEED_UP, SPEED_DOWN,
        ROTATE_CAMERA_CLOCKWISE, ROTATE_CAMERA_ANTICLOCKWISE, CENTER_CAMERA,
        MONEY, ECOLOGY, SCIENCE, TEST_SOMETHING,
        ORBIT_MODIFIER,
        ZOOM_MODIFIER,
        DELETE,
        MOVE,
        EXPAND,
        FILL_IN,
        WALLS,
        PLATFORMS,
        STAIRS,
        RETURN_TO_MENU,
        ZOOM_OUT_SLIDE,
        TOGGLE_UI,
        TOGGLE_SPEED,
        BUILD_MENU_SEARCH,
        CLOSE_ALL_WINDOWS
    }

    /// <summary>
    /// These three strings are compared against KeyCombination.mod to decide which modifier a
    /// binding needs.
    /// </summary>
    public const string COMMAND = "command";
    public const string SHIFT = "shift";
    public const string CONTROL = "control";

    /// <summary>
    /// Lookup order for the query methods: false is the primary slot and is tried before true, the
    /// secondary slot, so a matching primary binding wins.
    /// </summary>
    private bool[] primarySecondary = { false, true };
    /// <summary>
    /// Latches set once IsKeyUp or IsKeyDown has reported a hit; they stay set for the rest of the
    /// frame and are cleared in LateUpdate.
    /// </summary>
    private bool keyUpAlready;
    private bool keyDownAlready;

    /*
    * Multiple tools may be active at once, althought only one is selected at a time.
    * Trade off between safety and complexity.
    */
    private MouseTool currentLock;
    private MouseTool _currentTool = NoTool.instance;

    /// <summary>
    /// Maps each Key to a secondary-flag to KeyCombination map; it stays null until
    /// LoadControlSettings builds it.
    /// </summary>
    private Dictionary<Key, Dictionary<bool, KeyCombination>> keyCombinations;

    public MouseTool currentTool {
        get {
            return _currentTool;
        }
        // Switching to a different tool calls OnDeselectTool on the old one before OnSelectTool on
        // the new one; assigning the tool already selected fires neither callback.
        set {
            if (value != _currentTool) {
                _currentTool.OnDeselectTool();
                value.OnSelectTool();
            }
            _currentTool = value;
        }
    }

    /// <summary>
    /// When true, IsKey, IsKeyDown and IsKeyUp all return false and the selected tool receives no
    /// Update.
    /// </summary>
    public bool hotkeyAndToolsDisabled;
    /// <summary>
    /// When set, Update skips every hotkey check for one frame and clears the flag; the tool update
    /// above still runs in that frame.
    /// </summary>
    public bool inputJustFinishedEditing;
    private UIBaseLayer uiBaseLayer;

    void Update() {

        //Delegate update to the current tool.
        if (!hotkeyAndToolsDisabled && currentTool != null && !IsToolLocked()) {
            currentTool.Update();
        }

        if (inputJustFinishedEditing) {
            inputJustFinishedEditing = false;
            return;
        }

        // Cheat changes are queued through ModelThread.Do, so they run as delegates against
        // ModelThread.model rather than directly inside this Update.
        if (Parameters.values.cheats) {
            if (this.IsKeyUp(Control.Key.MONEY)) {
                ModelThread.Do(delegate () {
                    ModelThread.model.playerData.resources.ChangeMoneyAtMouse(500, ResourceData.MoneyType.None, 0);
                });
            }
            if (this.IsKeyUp(Control.Key.ECOLOGY)) {
                ModelThread.Do(delegate () {
                    ModelThread.model.playerData.resources.ChangePointsAtMouse(PointType.Ecology, 1000, 0);
                });
            }
            if (this.IsKeyUp(Control.Key.SCIENCE)) {
                ModelThread.Do(delegate () {
                    ModelThread.model.playerData.resources.ChangePointsAtMouse(PointType.Science, 1000, 0);
                });
            }
            if (this.IsKeyUp(Control.Key.TEST_SOMETHING)) {
                ModelThread.Do(delegate () {
                    ModelThread.model.playerData.resources.AddBasePrestige(100);
                });
            }
        }
        // Escape is read straight from Input rather than through the rebindable table, and it is
        // ignored in any frame where IsKeyDown has already reported a hotkey.
        if (Input.GetKeyDown(KeyCode.Escape) && !keyDownAlready) {

            // Escape only acts when no build window, dialog or mouse look is active. The first
            // press drops the selected tool back to NoTool, and a press with no tool selected
            // autosaves and goes to the menu.
            if (!hotkeyAndToolsDisabled && Backbone.instance.gameUI != null && !Backbone.instance.gameUI.buildWindow.IsOpen()
				&& Backbone.instance.gameUI.dialog == null && !Backbone.instance.worldCamera.mouseLook) {
                if (currentTool != NoTool.instance) {
                    currentTool = NoTool.instance;
                } else {
                    Backbone.instance.AutosaveThenGotoMenu(true);
                }
            }
        }

        if (IsKeyUp(Key.PAUSE)) {
            Backbone.instance.gameUI.gameBar.dateAndTimeControls.ButtonClicked();
        }
        if (IsKeyUp(Key.PRINT_SCREEN)) {
            // The file name is built from the current date and time, with '/' and ':' replaced by
            // '-' so that neither character ends up in the name.
            UnityEngine.ScreenCapture.CaptureScreenshot(TakeScreenshotCamera.Path + System.DateTime.Now.ToShortDateString().Replace('/','-') + ' ' + System.DateTime.Now.ToLongTimeString().Replace(':', '-') + ".png");
        }
        if (IsKeyUp(Key.PRINT_SCREEN_NO_UI)) {
            // The no-UI capture is not taken here: the path is handed to the screenshot camera and
            // that camera is enabled.
            Backbone.instance.worldCamera.takeScreenshotCamera.captureSaveScreen = TakeScreenshotCamera.Path + System.DateTime.Now.ToShortDateString().Replace('/', '-') + ' ' + System.DateTime.Now.ToLongTimeString().Replace(':', '-') + ".png";
            Backbone.instance.worldCamera.takeScreenshotCamera.enabled = true;

        }
        
		// Because of the keyDownAlready latch, at most one of the IsKeyDown toggles in this block
		// can fire per frame, and the first one checked takes precedence.
		if (Backbone.instance.gameUI != null) {
			if (this.IsKeyDown(Key.DELETE)) {
				Backbone.instance.gameUI.buildWindow.deleteTool.isOn = !Backbone.instance.gameUI.buildWindow.deleteTool.isOn;
			}
			if (this.IsKeyDown(Key.MOVE)) {
				Backbone.instance.gameUI.buildWindow.moveTool.isOn = !Backbone.instance.gameUI.buildWindow.moveTool.isOn;
			}
			if (this.IsKeyDown(Key.EXPAND)) {
				// Expand and fill-in toggle only when a model exists and its floorspace is not
				// fixed; otherwise a notification is shown and the toggle stays unchanged.
				if (ModelThread.model != null && !ModelThread.model.gameParameters.fixedFloorspace) {
					Backbone.instance.gameUI.buildWindow.expandTool.isOn = !Backbone.instance.gameUI.buildWindow.expandTool.isOn;
				} else {
					Backbone.instance.gameUI.notificationBox.SetNotification(SS.Get("expandFillInDisabled"));
				}
			}
			if (this.IsKeyDown(Key.FILL_IN)) {
				if (ModelThread.model != null && !ModelThread.model.gameParameters.fixedFloorspace) {
					Backbone.instance.gameUI.buildWindow.fillInTool.isOn = !Backbone.instance.gameUI.buildWindow.fillInTool.isOn;
				} else {
					Backbone.instance.gameUI.notificationBox.SetNotification(SS.Get("expandFillInDisabled"));
				}
			}
			if (this.IsKeyDown(Key.WALLS)) {
				Backbone.instance.gameUI.buildWindow.wallTool.isOn = !Backbone.instance.gameUI.buildWindow.wallTool.isOn;
			}
            if (this.IsKeyDown(Key.PLATFORMS)) {
				Backbone.instance.gameUI.buildWindow.platformTool.isOn = !Backbone.instance.gameUI.buildWindow.platformTool.isOn;
			}
			if (this.IsKeyDown(Key.STAIRS)) {
				Backbone.instance.gameUI.buildWindow.stairsTool.isOn = !Backbone.instance.gameUI.buildWindow.stairsTool.isOn;
			}
			if (Parameters.values.cheats && this.IsKeyUp(Key.RETURN_TO_MENU)) {
				Backbone.instance.ExitGameAndReturnToMenu(null);
			}
            if (this.IsKeyUp(Key.ZOOM_OUT_SLIDE)) {
				Backbone.instance.worldCamera.ZoomOutTo(13, 0.66f);
			}
			if (this.IsKeyUp(Key.TOGGLE_SPEED)) {
				Backbone.instance.gameUI.gameBar.fastForwardButton.isOn = !Backbone.instance.gameUI.gameBar.fastForwardButton.isOn;
			}
            if (this.IsKeyDown(Key.BUILD_MENU_SEARCH)) {
                Backbone.instance.gameUI.buildWindow.searchButton.isOn = !Backbone.instance.gameUI.buildWindow.searchButton.isOn;
            }
            if (this.IsKeyUp(Key.CLOSE_ALL_WINDOWS)) {
                Backbone.instance.gameUI.windowManager.CloseAllWindows();
            }
        }
        // This check sits outside the gameUI null guard, so the UI-camera toggle also works when
        // no game UI exists.
        if (Parameters.values.cheats && IsKeyUp(Key.TOGGLE_UI)) {
            Backbone.instance.uiCamera.enabled = !Backbone.instance.uiCamera.enabled;
        }
    }

    /// <summary>
    /// Unity calls LateUpdate after every Update, so clearing the latches here lets the next frame
    /// report new key presses and releases.
    /// </summary>
    public void LateUpdate() {
        keyUpAlready = false;
        keyDownAlready = false;
    }

    /// <summary>
    /// Rebuilds the whole table from GlobalSave, filling both slots for each Key; a slot left null
    /// is treated as unbound by the query methods.
    /// </summary>
    public void LoadControlSettings() {
        keyCombinations = new Dictionary<Key, Dictionary<bool, KeyCombination>>();
        GlobalSave gs = GlobalSave.instance;
        foreach (Key key in Enum.GetValues(typeof(Key))) {
            keyCombinations[key] = new Dictionary<bool, KeyCombination>();
            keyCombinations[key][false] = gs.GetKeyCombination(key, false);
            keyCombinations[key][true] = gs.GetKeyCombination(key, true);
        }
    }

    /// <summary>
    /// Writes to GlobalSave first and then to the in-memory table, so later queries immediately use
    /// the new binding.
    /// </summary>
    public void SaveKeyCombination(Key key, KeyCombination keyCombination, bool secondary) {
        GlobalSave.instance.SaveKeyCombination(key, keyCombination, secondary);
        keyCombinations[key][secondary] = keyCombination;
    }

    /// <summary>
    /// Any failed lookup, including one made before LoadControlSettings has run, yields null
    /// instead of throwing.
    /// </summary>
    public KeyCombination GetKeyCombination(Key key, bool secondary) {
        try {
            return keyCombinations[key][secondary];
        } catch (Exception) {
            return null;
        }
    }

    /// <summary>
    /// For each of Shift, Control and Command, a held modifier only allows bindings that use it or
    /// are that modifier key itself, and a released modifier rejects bindings that need it. For
    /// example, a binding of S with mod SHIFT fires only while Shift is held, and a plain S binding
    /// is skipped while Shift is down.
    /// </summary>
    public bool IsKeyDown(Key key) {
        if (keyDownAlready || hotkeyAndToolsDisabled) {
            return false;
        }
        KeyCombination kc = null;
        foreach (bool secondary in primarySecondary) {
            try {
                kc = keyCombinations[key][secondary];
            } catch (Exception) {
                kc = null;
            }
            if (kc != null) {
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
                    if (kc.mod != SHIFT && kc.key != KeyCode.LeftShift && kc.key != KeyCode.RightShift) {
                        continue;
                    }
                } else if (kc.mod == SHIFT) {
                    continue;
                }
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) {
                    if (kc.mod != CONTROL && kc.key != KeyCode.LeftControl && kc.key != KeyCode.RightControl) {
                        continue;
                    }
                } else if (kc.mod == CONTROL) {
                    continue;
                }
                if (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand)) {
                    if (kc.mod != COMMAND && kc.key != KeyCode.LeftCommand && kc.key != KeyCode.RightCommand) {
                        continue;
                    }
                } else if (kc.mod == COMMAND) {
                    continue;
                }

                if (Input.GetKeyDown(kc.key)) {
                    // Enter belongs to an open confirmation dialog.
                    if (kc.key == KeyCode.Return || kc.key == KeyCode.KeypadEnter) {
                        // Returning here ends the whole search, so the secondary slot is not tried
                        // and the latch is not set.
                        if (FindObjectOfType<ConfirmationDialog>() != null) {
                            return false;
                        }
                    }
                    // this will prevent eg. double rotation when using secondary hotkeys
                    keyDownAlready = true;
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Uses the same modifier rules as IsKeyDown but checks them in the release frame. If Shift is
    /// let go before S, a Shift+S binding does not fire, because Shift is no longer held when S
    /// comes up.
    /// </summary>
    public bool IsKeyUp(Key key) {
        if (keyUpAlready || hotkeyAndToolsDisabled) {
            return false;
        }
        KeyCombination kc = null;
        foreach (bool secondary in primarySecondary)
        {
            try {
                kc = keyCombinations[key][secondary];
            } catch (Exception) {
                kc = null;
            }
        
            if (kc != null) {
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
                    if (kc.mod != SHIFT && kc.key != KeyCode.LeftShift && kc.key != KeyCode.RightShift) {
                        continue;
                    }
                } else if (kc.mod == SHIFT) {
                    continue;
                }
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) {
                    if (kc.mod != CONTROL && kc.key != KeyCode.LeftControl && kc.key != KeyCode.RightControl) {
                        continue;
                    }
                } else if (kc.mod == CONTROL) {
                    continue;
                }
                if (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand)) {
                    if (kc.mod != COMMAND && kc.key != KeyCode.LeftCommand && kc.key != KeyCode.RightCommand) {
                        continue;
                    }
                } else if (kc.mod == COMMAND) {
                    continue;
                }

                if (Input.GetKeyUp(kc.key))
                {
                    // Enter belongs to an open confirmation dialog.
                    if (kc.key == KeyCode.Return || kc.key == KeyCode.KeypadEnter) {
                        if (FindObjectOfType<ConfirmationDialog>() != null) {
                            return false;
                        }
                    }
                    // this will prevent eg. double rotation when using secondary hotkeys
                    keyUpAlready = true;
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Reports the held state and sets no latch, so several keys can be true in the same frame and
    /// keyDownAlready does not block it. The Enter-with-dialog rule still applies.
    /// </summary>
    public bool IsKey(Key key) {
        if (hotkeyAndToolsDisabled) {
            return false;
        }
        KeyCombination kc = null;

        foreach (bool secondary in primarySecondary)
        {
            try
            {
                kc = keyCombinations[key][secondary];
            }
            catch (Exception)
            {
                kc = null;
            }
            if (kc != null)
            {
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
                    if (kc.mod != SHIFT && kc.key != KeyCode.LeftShift && kc.key != KeyCode.RightShift) {
                        continue;
                    }
                } else if (kc.mod == SHIFT) {
                    continue;
                }
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) {
                    if (kc.mod != CONTROL && kc.key != KeyCode.LeftControl && kc.key != KeyCode.RightControl) {
                        continue;
                    }
                } else if (kc.mod == CONTROL) {
                    continue;
                }
                if (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand)) {
                    if (kc.mod != COMMAND && kc.key != KeyCode.LeftCommand && kc.key != KeyCode.RightCommand) {
                        continue;
                    }
                } else if (kc.mod == COMMAND) {
                    continue;
                }

                if (Input.GetKey(kc.key))
                {
                    // Enter belongs to an open confirmation dialog.
                    if (kc.key == KeyCode.Return || kc.key == KeyCode.KeypadEnter) {
                        if (FindObjectOfType<ConfirmationDialog>() != null) {
                            return false;
                        }
                    }
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Divides the pixel position by the canvas pixel size to get viewport coordinates, so on a
    /// 1920x1080 canvas the pixel (960, 540) becomes (0.5, 0.5). It then casts a camera ray onto
    /// the horizontal plane at height y.
    /// </summary>
    public Vector3 CalculateWorldPosition(Vector2 pixelPos, float y = 0) {
        pixelPos.x = pixelPos.x / UIKit.uiCanvas.pixelRect.width;
        pixelPos.y = pixelPos.y / UIKit.uiCanvas.pixelRect.height;

        Ray ray = Backbone.instance.worldCamera.cameraInstance.ViewportPointToRay(pixelPos);
        Plane wallPlane = new Plane(Vector3.up, new Vector3(0, y, 0));

        float distance;
        wallPlane.Raycast(ray, out distance);
        return ray.GetPoint(distance);
    }

    /// <summary>
    /// Only the first physics hit is examined, and it yields an object only when its transform
    /// carries a SubCollider; any other outcome returns null.
    /// </summary>
    public VisualObject RayCastForVisualObject(Vector2 pixelPos) {
        pixelPos.x = pixelPos.x / UIKit.uiCanvas.pixelRect.width;
        pixelPos.y = pixelPos.y / UIKit.uiCanvas.pixelRect.height;

        Ray ray = Backbone.instance.worldCamera.cameraInstance.ViewportPointToRay(pixelPos);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit)) {
            SubCollider sc = hit.transform.GetComponent<SubCollider>();
            if (sc != null) {
                return sc.GetVisualObject();
            }
        }
        return null;
    }

    /// <summary>
    /// A lock held by the selected tool itself does not count as locked, so the lock holder keeps
    /// receiving updates.
    /// </summary>
    public bool IsToolLocked() {
        return currentLock != null && currentLock != currentTool;
    }

    /// <summary>
    /// Locking replaces any previous holder without checking it. Unlocking clears the lock only
    /// when the caller is the current holder; any other caller is just logged.
    /// </summary>
    public void SetToolLocked(MouseTool tool, bool value) {
        if (value) {
            currentLock = tool;
        } else {
            if (currentLock == tool) {
                currentLock = null;
            } else {
                Debug.Log(tool.ToString() + " is no longer the current tool, ignoring call to unlock.");
            }
        }
    }

    /// <summary>
    /// Returns the primary binding's name if one exists, otherwise the secondary's, formatted as "
    /// (name)" with a leading space. The name is looked up as "keyName." plus the KeyCode name and
    /// falls back to the raw KeyCode text. Modifiers are not shown, and an empty string means
    /// neither slot is bound.
    /// </summary>
    internal string GetTranslatedHotkeyFor(Key key) {
        KeyCombination kc;
        foreach (bool secondary in primarySecondary) {
            try {
                kc = keyCombinations[key][secondary];
            } catch (Exception) {
                kc = null;
            }
            // return primary if it exists, otherwise the secondary
            if (kc != null) {
                string keyNameKey = "keyName." + kc.key;
                string translatedName;
                if (SS.Exists(keyNameKey)) {
                    translatedName = SS.Get(keyNameKey);
                } else {
                    translatedName = kc.key.ToString();
                }
                return " (" + translatedName + ")";
            }
        }
        return string.Empty;
    }

}
