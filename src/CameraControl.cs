/*
 * Drives the game's camera rig: this object is the pan pivot, and a child "Camera" sits on a
 * sphere of radius CameraDepth around it, looking at it. Each Update reads held keys, ramps
 * per-key speeds up and down, and feeds them to Pan, Orbit and Zoom. LateUpdate tweens into and
 * out of a straight-down plan view. Zooming in at minimum zoom can switch to a first-person
 * mouse-look mode. Plan mode, mouse look and the whale-shark cutscene snapshot the view in
 * lastCameraData and restore it on exit. Facing quarters and tutorial flags go to the model thread
 * through ModelThread.Do.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using Vectrosity;
using UnityStandardAssets.ImageEffects;

public class CameraControl : BaseGameObject
{
	/// <summary>
	/// Added once per frame, not scaled by Time.deltaTime, as a fraction of the speed cap. About 15
	/// increments reach the cap, and the last one may overshoot it by up to one step.
	/// </summary>
	const float KeySpeedUp = 0.066666f;  // Seconds taken to travel at full speed.
	/// <summary>
	/// Equals 0.15, so a released key's speed falls from the cap to zero in about 7 frames. A value
	/// driven just below zero is set to 0 on the next frame.
	/// </summary>
	const float KeySpeedDown = 60.0f / 400;
    /// <summary>
    /// Distance of the camera from the rig pivot. The tilt and orbit setters, Init and the
    /// SetCameraData fallback place the camera at this distance, and CenterOn restores it if it
    /// drifts by more than 5.
    /// </summary>
    public const float CameraDepth = 100.0f;

	const float StartingTilt = 45;	// {45, 90}
	const float StartingOrbit = 45;	// {0, 360}
	const float StartingZoom = 12;  // {0.5, 20}

	const float TiltSpeed = 0.2f;	// Looks better the same for all zoom levels, strangely.
    /// <summary>
    /// Orbit clamps tilt into this range. Plan mode tweens tilt to MaxTilt, which looks straight
    /// down.
    /// </summary>
    const float MinTilt = 23;
    const float MaxTilt = 90;

    const float ZoomSpeed = 1;	// Variable by zoom level.
    /// <summary>
    /// A zoom-in request at or below this value does not zoom. It can switch to mouse look instead.
    /// </summary>
    const float MinZoom = 0.5f;
    public const float MaxZoom = 20;

    const float OrbitSpeed = 0.2f;

    /// <summary>
    /// Height of the horizontal plane that the mouse ray hits when entering mouse look; the rig
    /// jumps to that hit point.
    /// </summary>
    const float MouseLookHeight = 1.2f;
    const float MouseLookZoom = 2;

    #region variables
    /// <summary>
    /// Found as the child "Camera" in Awake. The lazily cached properties below all hang off it.
    /// </summary>
    public Camera cameraInstance;
    Camera _worldUICamera;
    LineManager _lineManager;
	TakeScreenshotCamera _takeScreenshotCamera;
	CameraListener _cameraListener;
    AudioSource _audioSource;
    AudioSource _musicSource;
    BlurOptimized _blur;
    ColorCorrectionCurves _colorCorrection;

    /// <summary>
    /// Both are recomputed every Update as hits on the y = 0 ground plane. Keyboard orbit and zoom
    /// use centreWorldPos as their target.
    /// </summary>
    public Vector3 centreWorldPos;
    public Vector3 mouseWorldPos;

    /// <summary>
    /// Gates all keyboard camera controls in Update. SwitchToMenuMode sets it to the opposite of
    /// its argument.
    /// </summary>
    public bool movementEnabled;

	public int xCount;
	public int zCount;

    /// <summary>
    /// Indices: 0 left, 1 right, 2 down, 3 up, 4 clockwise, 5 anticlockwise, 6 zoom in, 7 zoom out.
    /// DoWalking reuses indices 0 to 3 in mouse look, so speeds carry over between modes.
    /// </summary>
    float[] keyScrollSpeed = new float[8];

    float updateQuartersTimer;

    public bool mouseLook = false;
    /// <summary>
    /// Snapshot taken before entering plan mode, mouse look or the cutscene, and used to restore
    /// the view on exit. GetCameraDataForSave returns it while in mouse look.
    /// </summary>
    CameraData lastCameraData;
    /// <summary>
    /// Stays true while the tween out of mouse look runs. Pan, Orbit, Zoom and plan-mode changes do
    /// nothing until it clears.
    /// </summary>
    bool mouseLookTransitioning;

    FadeManager.FadeSet fadeSet;

    /// <summary>
    /// Null until the first UpdateCameraQuarters call, which therefore always reports to the model.
    /// </summary>
    bool[] oldQuarters = null;

    /// <summary>
    /// An axis set to 360 or more is not clamped. The defaults give unlimited yaw and pitch within
    /// ±90 degrees.
    /// </summary>
    public Vector2 clampInDegrees = new Vector2(360, 180);
    public Vector2 sensitivity = new Vector2(2, 2);
    public Vector2 smoothing = new Vector2(3, 3);

    /// <summary>
    /// planModeTarget is the requested state and planMode the reached one. LateUpdate tweens
    /// between them while planModeTransitioning is set. planTargetY holds the signed yaw change
    /// used by the orbit tween.
    /// </summary>
    public bool planMode;
    public bool planModeTarget;
    public bool planModeTransitioning;
    public float planTargetY;

    bool pointBubblesWereOn;

    /// <summary>
    /// Threshold for IsZoomedOutLOD, set each frame in Update.
    /// </summary>
    public float hideObjectsSmallerThan;
    #endregion

    #region properties
    /// <summary>
    /// The same number is orthographic size in one projection and field of view in the other. The
    /// setter mirrors it to the world-UI camera, the listener and the water material. Tweens name
    /// this property as "zoomFactor", so the name must not change.
    /// </summary>
    public float zoomFactor {
		get { return cameraInstance.orthographic ? cameraInstance.orthographicSize : cameraInstance.fieldOfView; }
		set {
            if (cameraInstance.orthographic) {
				cameraInstance.orthographicSize = value;
                worldUICamera.orthographicSize = value;
            }
            else {
				cameraInstance.fieldOfView = value;
                worldUICamera.fieldOfView = value;
            }
            cameraListener.UpdateZoomLevel(value);
            UpdateWaterMaterial(value);
        }
	}

    /// <summary>
    /// Looked up on first use and cached. A destroyed component compares equal to null in Unity,
    /// which triggers a new lookup; the other lazy properties below work the same way.
    /// </summary>
    public Camera worldUICamera {
        get {
            if (_worldUICamera == null) {
                _worldUICamera = cameraInstance.transform.Find("WorldUICamera").GetComponent<Camera>();
            }
            return _worldUICamera;
        }
    }

    public LineManager lineManager {
        get {
            if (_lineManager == null) {
                _lineManager = GetComponent<LineManager>();
            }
            return _lineManager;
        }
    }

	public TakeScreenshotCamera takeScreenshotCamera {
		get {
			if (_takeScreenshotCamera == null) {
				_takeScreenshotCamera = cameraInstance.GetComponent<TakeScreenshotCamera>();
			}
			return _takeScreenshotCamera;
		}
	}

	public CameraListener cameraListener {
		get {
			if (_cameraListener == null) {
				_cameraListener = cameraInstance.transform.Find("Listener").GetComponent<CameraListener>();
			}
			return _cameraListener;
		}
	}

    /// <summary>
    /// Taken from the listener's own GameObject, so it depends on cameraListener resolving first.
    /// </summary>
    public AudioSource audioSource {
        get {
            if (_audioSource == null) {
                _audioSource = cameraListener.gameObject.GetComponent<AudioSource>();
            }
            return _audioSource;
        }
    }

    public AudioSource musicSource {
        get {
            if (_musicSource == null) {
                // Child "MusicSource" of the listener object.
                _musicSource = cameraListener.transform.Find("MusicSource").GetComponent<AudioSource>();
            }
            return _musicSource;
        }
    }

    public BlurOptimized blur {
        get {
            if (_blur == null) {
                _blur = cameraInstance.GetComponent<BlurOptimized>();
            }
            return _blur;
        }
    }

    public ColorCorrectionCurves colorCorrection {
        get {
            if (_colorCorrection == null) {
                _colorCorrection = cameraInstance.GetComponent<ColorCorrectionCurves>();
            }
            return _colorCorrection;
        }
    }

    /// <summary>
    /// Keeps yaw and sets roll to zero, then moves the camera CameraDepth back along its new
    /// forward so it still faces the pivot. With tilt 90, (0, 0, -100) rotates to (0, 100, 0),
    /// directly above the pivot. The world rotation sets a local position, which matches while the
    /// rig itself is unrotated. Plan mode tweens this property by the name "tilt".
    /// </summary>
    public float tilt
    {
        get
        {
            return cameraInstance.transform.eulerAngles.x;
        }
        set
        {
            cameraInstance.transform.eulerAngles = new Vector3(value, cameraInstance.transform.eulerAngles.y, 0);
            cameraInstance.transform.localPosition = cameraInstance.transform.rotation * new Vector3(0, 0, -CameraDepth);
        }
    }

    /// <summary>
    /// Same as tilt, but orbits at distance 3. The cutscene uses it to circle close to the whale
    /// shark.
    /// </summary>
    public float firstPersonTilt {
        get {
            return cameraInstance.transform.eulerAngles.x;
        }
        set {
            cameraInstance.transform.eulerAngles = new Vector3(value, cameraInstance.transform.eulerAngles.y, 0);
            cameraInstance.transform.localPosition = cameraInstance.transform.rotation * new Vector3(0, 0, -3);
        }
    }

    /// <summary>
    /// Sets yaw and re-places the camera as tilt does. Plan mode tweens it relatively by the name
    /// "orbit".
    /// </summary>
    public float orbit
    {
        get
        {
            return cameraInstance.transform.eulerAngles.y;
        }
        set
        {
            cameraInstance.transform.eulerAngles = new Vector3(cameraInstance.transform.eulerAngles.x, value, 0);
            cameraInstance.transform.localPosition = cameraInstance.transform.rotation * new Vector3(0, 0, -CameraDepth);
        }
    }

    public float firstPersonOrbit {
        get {
            return cameraInstance.transform.eulerAngles.y;
        }
        set {
            cameraInstance.transform.eulerAngles = new Vector3(cameraInstance.transform.eulerAngles.x, value, 0);
            cameraInstance.transform.localPosition = cameraInstance.transform.rotation * new Vector3(0, 0, -3);
        }
    }
    #endregion

    #region initialisation
    /// <summary>
    /// Must run before anything that touches cameraInstance or the lazy properties.
    /// </summary>
    void Awake()
    {
		cameraInstance = transform.Find("Camera").GetComponent<Camera>();
    }

	/// <summary>
	/// Translate moves in the camera's own space after the rotation is set, so the offset runs back
	/// along the tilted view. It is relative to the current position, so localPosition needs to
	/// start at zero.
	/// </summary>
	public void Init() {
		cameraInstance.transform.localRotation = Quaternion.Euler(StartingTilt, StartingOrbit, 0);
		cameraInstance.transform.Translate(0, 0, -CameraDepth);
		zoomFactor = StartingZoom;
	}
    #endregion

    /// <summary>
    /// Blur is only toggled where supported. Colour correction is always toggled.
    /// </summary>
    internal void SwitchToMenuMode(bool value) {
        // Color correction is drawn to rendertexture for any camera so it must be disabled for all cameras. However, World UI screenshots can still work.
        if (blur.IsSupported()) blur.enabled = value;
        colorCorrection.enabled = value;
        // We want this camera to work when the rest of the game is disabled.
        movementEnabled = !value;
        // Other cameras will be enabled/disabled as required by their own classes.
    }

    /// <summary>
    /// Order per frame: report facing quarters once a model exists, run mouse look or restore the
    /// cursor and LOD threshold, refresh the ground hit points, then handle keyboard controls.
    /// </summary>
    void Update () {
        if (ModelThread.model != null) {
            updateQuartersTimer += Time.deltaTime;
            UpdateCameraQuarters();
            updateQuartersTimer = 0;
        }
        if (mouseLook) {
            UpdateMouseLook();
            hideObjectsSmallerThan = 0;
        }
        else {
            // Outside mouse look, the cursor lock from settings is reapplied each frame, which
            // undoes the lock that UpdateMouseLook sets.
            Cursor.lockState = GlobalSave.instance.GetCursorMode();
            Cursor.visible = true;
            hideObjectsSmallerThan = zoomFactor / 35.0f;
        }

        UpdateWorldPositions();

        // Other controls.
        if (movementEnabled && !mouseLook && !mouseLookTransitioning) {
            // Tweens to (-14, 0, 0), the same default pan that SetCameraData falls back to, and
            // flags didHome on the model thread.
            if (backbone.control.IsKeyDown(Control.Key.CENTER_CAMERA)) {
                CenterOn(new Vector3(-14, 0, 0));
                ModelThread.Do(() => {
                    ModelThread.model.playerData.scenario.didHome = true;
                });
            }

            // The pan and orbit speed cap grows with zoom. Pan later divides by zoomFactor, so
            // panning keeps a steady on-screen speed.
            float zoomScrollScale = (float) GlobalSave.instance.GetGenericSetting<double>("keyScrollSensitivity", 0.3f) * zoomFactor;
            // This unscaled cap is the one applied to the zoom keys at indices 6 and 7.
            float orbitTiltScrollScale = (float)GlobalSave.instance.GetGenericSetting<double>("keyScrollSensitivity", 0.3f);

            // Scrolling
            if (backbone.control.IsKey(Control.Key.LEFT)) { if (keyScrollSpeed[0] < zoomScrollScale) { keyScrollSpeed[0] += zoomScrollScale * KeySpeedUp; } }
            else if (keyScrollSpeed[0] > 0) { keyScrollSpeed[0] -= zoomScrollScale * KeySpeedDown; }
            else { keyScrollSpeed[0] = 0; }

            // Each key uses the same ramp. With a cap of 3.6 (sensitivity 0.3 at zoom 12), speed
            // rises 0.24 per frame while held and falls 0.54 per frame once released, then snaps
            // to 0.
            if (backbone.control.IsKey(Control.Key.RIGHT)) { if (keyScrollSpeed[1] < zoomScrollScale) { keyScrollSpeed[1] += zoomScrollScale * KeySpeedUp; } }
            else if (keyScrollSpeed[1] > 0) { keyScrollSpeed[1] -= zoomScrollScale * KeySpeedDown; }
            else { keyScrollSpeed[1] = 0; }

            if (backbone.control.IsKey(Control.Key.DOWN)) { if (keyScrollSpeed[2] < zoomScrollScale) { keyScrollSpeed[2] += zoomScrollScale * KeySpeedUp; } }
            else if (keyScrollSpeed[2] > 0) { keyScrollSpeed[2] -= zoomScrollScale * KeySpeedDown; }
            else { keyScrollSpeed[2] = 0; }

            if (backbone.control.IsKey(Control.Key.UP)) { if (keyScrollSpeed[3] < zoomScrollScale) { keyScrollSpeed[3] += zoomScrollScale * KeySpeedUp; } }
            else if (keyScrollSpeed[3] > 0) { keyScrollSpeed[3] -= zoomScrollScale * KeySpeedDown; }
            else { keyScrollSpeed[3] = 0; }

            // x is left minus right, y is down minus up, in screen pixels. At sensitivity 0.3 and
            // 60 fps, full speed is 0.3 × 1800 / 60 = 9 pixels per frame whatever the zoom.
            Pan(new Vector2(keyScrollSpeed[0] - keyScrollSpeed[1], keyScrollSpeed[2] - keyScrollSpeed[3]) / zoomFactor * 1800 * Time.deltaTime);

            #region orbit controls
            if (backbone.control.IsKey(Control.Key.ROTATE_CAMERA_CLOCKWISE)) { if (keyScrollSpeed[4] < zoomScrollScale) { keyScrollSpeed[4] += zoomScrollScale * KeySpeedUp; } }
            else if (keyScrollSpeed[4] > 0) { keyScrollSpeed[4] -= zoomScrollScale * KeySpeedDown; }
            else { keyScrollSpeed[4] = 0; }

            // Only the yaw component is set, so keyboard orbit never changes tilt. Orbit pivots on
            // the rig position.
            Orbit(new Vector2(keyScrollSpeed[4], 0), centreWorldPos);

            if (backbone.control.IsKey(Control.Key.ROTATE_CAMERA_ANTICLOCKWISE)) { if (keyScrollSpeed[5] < zoomScrollScale) { keyScrollSpeed[5] += zoomScrollScale * KeySpeedUp; } }
            else if (keyScrollSpeed[5] > 0) { keyScrollSpeed[5] -= zoomScrollScale * KeySpeedDown; }
            else { keyScrollSpeed[5] = 0; }

            Orbit(new Vector2(-keyScrollSpeed[5], 0), centreWorldPos);
            #endregion

            #region zoom controls
            // Capped by sensitivity alone. Zoom rescales the step by zoomFactor itself.
            if (backbone.control.IsKey(Control.Key.ZOOM_IN)) { if (keyScrollSpeed[6] < orbitTiltScrollScale) { keyScrollSpeed[6] += orbitTiltScrollScale * KeySpeedUp; } }
            else if (keyScrollSpeed[6] > 0) { keyScrollSpeed[6] -= orbitTiltScrollScale * KeySpeedDown; }
            else { keyScrollSpeed[6] = 0; }
            if (backbone.control.IsKey(Control.Key.ZOOM_OUT)) { if (keyScrollSpeed[7] < orbitTiltScrollScale) { keyScrollSpeed[7] += orbitTiltScrollScale * KeySpeedUp; } }
            else if (keyScrollSpeed[7] > 0) { keyScrollSpeed[7] -= orbitTiltScrollScale * KeySpeedDown; }
            else { keyScrollSpeed[7] = 0; }

            // A positive value zooms in toward the screen-centre ground point. At full speed with
            // sensitivity 0.3, the value passed is 0.09 per frame, with no deltaTime scaling.
            Zoom(centreWorldPos, (keyScrollSpeed[6] - keyScrollSpeed[7]) * 0.3f);
            #endregion
        }
    }

    /// <summary>
    /// The spec lookup result is used without a null check, so the whale shark must exist. The
    /// whole sequence runs on the render thread behind a transition screen, and another transition
    /// restores the normal view when the 78-second orbit tween completes.
    /// </summary>
    internal void DoWhaleSharkCutscene() {
        ObjectData whaleShark = ModelThread.model.GetObjectBySpecId("88_whale_shark");
        VisualObject whaleVO = whaleShark.GetVisualObject();
        RenderThread.Do(() => {
            SingletonPrefab<Backbone>.instance.transitionScreen.DoTransition(1, () => {
                // Hide game UI and world UI.
                SingletonPrefab<Backbone>.instance.gameUI.gameObject.SetActive(false);
                worldUICamera.enabled = false;
                SwitchToMenuMode(true);
                // The model runs unpaused at speed 1 during the cutscene, while the update handler
                // below keeps the rig on the whale's moving position.
                ModelThread.model.isPaused = false;
                ModelThread.SetSpeed(1);
                SingletonPrefab<Backbone>.instance.control.hotkeyAndToolsDisabled = true;
                // Snapshot before the projection changes, so the SetCameraData call at the end
                // restores pan, zoom and position.
                lastCameraData = GetCameraData();
                cameraInstance.orthographic = false;
                cameraInstance.fieldOfView = 60;
                cameraListener.SetFirstPerson();
                transform.position = whaleVO.transform.position;
                firstPersonTilt = 30;
                firstPersonOrbit = 45;

                // Start music for first time.
                SingletonPrefab<Backbone>.instance.soundManager.PlayGameMusic(4);

                // Hide UI
                SingletonPrefab<Backbone>.instance.uiBaseLayer.enabled = false;
                NoTool.instance.HideHighlight();

                // Roll credits
                TextWrapper credits;
                UIKit.OpenStyle(StyleSheet.Credits);
                UIKit.uiCanvas.Add(out credits, null).Text(SS.Get("credits")).Alignment(TMPro.TextAlignmentOptions.Top).Anchor(UIAnchor.TopLeft, false).Pivot(UIAnchor.TopCenter).Width(UIKit.screenWidth).Finish();
                UIKit.CloseStyle();
                // Scrolls the credits up by 3.2 screen heights, relative to their start, over 75
                // seconds.
                Go.to(credits.rectTransform, 75, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(0, UIKit.screenHeight * 3.2f), true).setEaseType(GoEaseType.Linear));

                // Camera animation
                GoTween t = Go.to(this, 78, new GoTweenConfig().floatProp("firstPersonOrbit", 360, true).setEaseType(GoEaseType.Linear));
                // Re-centres the rig on the whale every tween step, so the close orbit follows it.
                t.setOnUpdateHandler((t2) => { 
                    transform.position = whaleVO.transform.position; 
                });
                t.setOnCompleteHandler((t2) => {
                    SingletonPrefab<Backbone>.instance.transitionScreen.DoTransition(1, () => {
                        // Reset camera.
                        SwitchToMenuMode(false);
                        // The saved projection is restored first, so the zoom level applied by
                        // SetCameraData lands on the correct camera property.
                        UpdateCameraMode();
                        SetCameraData(lastCameraData);

                        // Show UI.
                        worldUICamera.enabled = true;
                        SingletonPrefab<Backbone>.instance.gameUI.gameObject.SetActive(true);
                        SingletonPrefab<Backbone>.instance.uiBaseLayer.enabled = true;

                        // Remove credits.
                        UnityEngine.Object.Destroy(credits.gameObject);
                        SingletonPrefab<Backbone>.instance.control.hotkeyAndToolsDisabled = false;
                    }, true);
                });
            }, true);
        });
    }

    /// <summary>
    /// The coordinate is read on the model thread and the camera moves on the render thread. A null
    /// object or position does nothing.
    /// </summary>
    internal void CenterOnObject(ObjectData obj) {
        if (obj == null) return;
        ModelThread.Do(() => {
            Coord coord = obj.Get<Coord>(Events.GetPositionCoord);
            if (coord == null) return;
            RenderThread.Do(() => {
                CenterOn(coord.ToVector());
            });
        });
    }

    /// <summary>
    /// Tweens the rig over 0.4 s. The camera offset is checked separately.
    /// </summary>
    internal void CenterOn(Vector3 p) {
        Go.to(transform, 0.4f, new GoTweenConfig().position(p).setEaseType(GoEaseType.CubicInOut));

        // Position camera relative to coords direction, which may change with new model.
        Vector3 localPos = cameraInstance.transform.localPosition;
        float mag = localPos.magnitude;
        // Example: an offset of length 94 is outside 95 to 105, so it tweens back to length 100
        // along the same direction.
        if (mag < CameraControl.CameraDepth - 5 || mag > CameraControl.CameraDepth + 5) {
            Debug.LogWarning("Camera localPosition does not have magnitude of " + CameraControl.CameraDepth + ". Resetting to " + CameraControl.CameraDepth + ".");
            Go.to(cameraInstance.transform, 0.4f, new GoTweenConfig().localPosition(localPos.normalized * CameraControl.CameraDepth).setEaseType(GoEaseType.CubicInOut));
        }
        // Applied at once from the current offset, so the camera faces the pivot whatever its
        // earlier rotation. Rescaling the offset keeps its direction, so the tween above doesn't
        // change this.
        cameraInstance.transform.localEulerAngles = Quaternion.LookRotation(-localPos).eulerAngles;

    }

    internal CameraData GetCameraData() {
        return new CameraData() { pan = transform.position, zoomLevel = zoomFactor, localPosition = cameraInstance.transform.localPosition };
    }

    /// <summary>
    /// In mouse look, the pre-mouse-look snapshot is returned, so a save stores the overhead view.
    /// </summary>
    internal CameraData GetCameraDataForSave() {
        if (mouseLook) {
            return lastCameraData;
        }
        else {
            return GetCameraData();
        }
    }

    /// <summary>
    /// Null or invalid data falls back to the default view used before a new game starts.
    /// </summary>
    internal void SetCameraData(CameraData data) {
        if (data != null && data.IsValid()) {
            transform.position = data.pan;
            zoomFactor = data.zoomLevel;
            cameraInstance.transform.localPosition = data.localPosition;
            cameraInstance.transform.localEulerAngles = data.localRotation;
        }
        else {
            Debug.LogWarning("Saved camera position invalid. Repositioning camera to default.");
            // Reset to default position (for before a new game starts).
            transform.position = new Vector3(-14, 0, 0);
            cameraInstance.transform.localRotation = Quaternion.Euler(StartingTilt, StartingOrbit, 0);
            // Zeroed first because Translate below adds to the current position.
            cameraInstance.transform.localPosition = new Vector3(0, 0, 0);
            cameraInstance.transform.Translate(0, 0, -CameraDepth);
            zoomFactor = StartingZoom;
        }
    }

    /// <summary>
    /// Pixel coordinates are divided into 0 to 1 viewport units before casting.
    /// </summary>
    void UpdateWorldPositions() {
        Vector3 mousePos = Input.mousePosition;
        mousePos.x /= cameraInstance.pixelWidth;
        mousePos.y /= cameraInstance.pixelHeight;

        Ray fromCentre = cameraInstance.ViewportPointToRay(new Vector3(0.5f, 0.5f));
        Ray fromMouse = cameraInstance.ViewportPointToRay(mousePos);
        Plane floor = new Plane(Vector3.up, Vector3.zero);
        float enter;
        // The Raycast result is ignored. For a ray that runs parallel to or away from the ground,
        // Unity gives a non-positive enter, so the stored point lies at or behind the camera.
        floor.Raycast(fromCentre, out enter);
        centreWorldPos = fromCentre.GetPoint(enter);
        floor.Raycast(fromMouse, out enter);
        mouseWorldPos = fromMouse.GetPoint(enter);
    }

    /// <summary>
    /// Only records the request. LateUpdate starts the tween once no other transition is running,
    /// so requests made mid-transition take effect afterwards.
    /// </summary>
    public void SetPlanMode(bool value) {
        planModeTarget = value;
    }

	/// <summary>
	/// Runs after Update's input handling. It does nothing while in mouse look or during any
	/// transition.
	/// </summary>
	void LateUpdate() {
        if (mouseLook || mouseLookTransitioning || planModeTransitioning) { return; }

        // Plan mode transitions
        if (planMode != planModeTarget) {
            planModeTransitioning = true;
            if (planModeTarget) {
                lastCameraData = GetCameraData();
                UITransitions.FadeOut(SingletonPrefab<Backbone>.instance.worldUI.gameObject);
                Go.to(this, 0.5f, new GoTweenConfig().floatProp("tilt", MaxTilt).setEaseType(GoEaseType.QuadInOut));
                // Yaw snaps to the nearest multiple of 90 along the shorter way. Yaw 130 rounds to
                // 90, giving -40. RoundToInt sends halves to even, so the starting yaw of 45
                // rounds to 0.
                planTargetY = Mathf.DeltaAngle(cameraInstance.transform.eulerAngles.y, Mathf.RoundToInt(cameraInstance.transform.eulerAngles.y / 90) * 90);
                // The next LateUpdate compares planMode with planModeTarget again, so a request
                // made during the tween starts then.
                Go.to(this, 0.5f, new GoTweenConfig().floatProp("orbit", planTargetY, true).setEaseType(GoEaseType.QuadInOut)).setOnCompleteHandler((t2) => {
                    planMode = true;
                    planModeTransitioning = false;
                    if (planModeTarget != planMode) { SetPlanMode(planModeTarget); }
                });
            }
            else {
                // Only tilt and yaw come back from the snapshot. Pan and zoom changes made in plan
                // mode remain. DeltaAngle makes the yaw tween take the shorter way.
                Vector3 rotation = lastCameraData.localRotation;
                planTargetY = Mathf.DeltaAngle(cameraInstance.transform.eulerAngles.y, rotation.y);
                UITransitions.FadeIn(SingletonPrefab<Backbone>.instance.worldUI.gameObject);
                Go.to(this, 0.5f, new GoTweenConfig().floatProp("orbit", planTargetY, true).setEaseType(GoEaseType.QuadInOut));
                Go.to(this, 0.5f, new GoTweenConfig().floatProp("tilt", rotation.x).setEaseType(GoEaseType.QuadInOut)).setOnCompleteHandler((t2) => {
                    planMode = false;
                    planModeTransitioning = false;
                    if (planModeTarget != planMode) { SetPlanMode(planModeTarget); }
                });
            }
        }
    }

    /// <summary>
    /// Skipped in mouse look. Allowed in plan mode, unlike Orbit.
    /// </summary>
    public void Pan(Vector2 scrollDelta) {
        if (mouseLook || mouseLookTransitioning) return;
		if (scrollDelta != Vector2.zero) {
            // Pixel delta as a viewport fraction. The bottom-left corner ray and the offset ray
            // are cast to the ground.
            Vector3 v = new Vector3(scrollDelta.x / cameraInstance.pixelWidth, scrollDelta.y / cameraInstance.pixelHeight);
            Ray centre = cameraInstance.ViewportPointToRay(Vector3.zero);
            Ray toDelta = cameraInstance.ViewportPointToRay(v);
            Plane floor = new Plane(Vector3.up, Vector3.zero);
            float enter1;
            floor.Raycast(centre, out enter1);
            float enter2;
            floor.Raycast(toDelta, out enter2);
            // Moves the rig by the ground distance between the two hits, opposite to the delta. A
            // positive x from the LEFT key moves the view left.
            transform.Translate(centre.GetPoint(enter1) - toDelta.GetPoint(enter2));

            #region tutorial scenario
            ModelThread.Do(() => {
                ModelThread.model.playerData.scenario.didPan = true;
            });
            #endregion
        }
	}

	/// <summary>
	/// Rotation happens around the rig position. orbitAround is not used in the body.
	/// </summary>
	internal void Orbit(Vector2 delta, Vector3 orbitAround) {
        if (mouseLook || mouseLookTransitioning || planMode || planModeTransitioning) return;
		if (delta != Vector2.zero) {
            // Because the clamped value is then scaled by TiltSpeed, each step covers at most a
            // fifth of the remaining way to a limit. At tilt 85, a large downward drag clamps to
            // -5 and turns +1 degree to 86.
            delta.y = Mathf.Clamp(delta.y, cameraInstance.transform.localEulerAngles.x - MaxTilt, cameraInstance.transform.localEulerAngles.x - MinTilt);
            cameraInstance.transform.RotateAround(transform.position, cameraInstance.transform.localRotation * Vector3.right, -delta.y * TiltSpeed);
			// Yaw turns about world up through the pivot. A keyboard speed of 3.6 turns 0.72
			// degrees per frame.
			cameraInstance.transform.RotateAround(transform.position, Vector3.up, delta.x * OrbitSpeed);

            #region tutorial scenario
            ModelThread.Do(() => {
                ModelThread.model.playerData.scenario.didOrbit = true;
            });
            #endregion
        }
    }

    /// <summary>
    /// The rounded yaw sets two adjacent flags, for example yaw 45 sets [0] and [3]. At exactly 90,
    /// 180 or 270 only one flag is set; at 0 two are set.
    /// </summary>
    void UpdateCameraQuarters() {
        int ceiling = Mathf.RoundToInt(cameraInstance.transform.localEulerAngles.y) % 360;
        bool[] quarters = new bool[4];
        if (ceiling < 90 || ceiling > 270) quarters[3] = true;
        if (ceiling < 180) quarters[0] = true;
        if (ceiling > 90 && ceiling < 270) quarters[1] = true;
        if (ceiling > 180) quarters[2] = true;

        // The model is told only when the set changes. A fresh array is built each call, so the
        // one stored and the one sent are not modified here afterwards.
        if (oldQuarters == null || QuartersNotEqual(oldQuarters, quarters)) {
            oldQuarters = quarters;
            ModelThread.Do("UpdateCameraQuarters", () => {
                ModelThread.model.CameraUpdated(quarters);
            });
        }
    }

    /// <summary>
    /// Null until the first report in Update.
    /// </summary>
    internal bool[] GetOldQuarters() {
        return oldQuarters;
    }

    /// <summary>
    /// Both arrays are expected to have at least as many entries as quarters, which is four.
    /// </summary>
    static bool QuartersNotEqual(bool[] oldQuarters, bool[] quarters) {
        for (int i = 0; i < quarters.Length; i++) {
            if (oldQuarters[i] != quarters[i]) return true;
        }
        return false;
    }

    /// <summary>
    /// Positive zoomDelta zooms in. In mouse look, or while leaving it, the call does nothing.
    /// </summary>
    public void Zoom(Vector3 zoomTowards, float zoomDelta) {
        if (mouseLookTransitioning) return;
        if (zoomDelta == 0 || mouseLook) return;
        // At the zoom limits, no zoom happens. Zooming in at the minimum enters mouse look only
        // when first-person mode is enabled in Parameters.
        if (zoomDelta > 0 && zoomFactor <= MinZoom) {
            if (!mouseLook) {
                // First person mode enabled
                if (Parameters.values.firstPersonMode) {
                    TransitionToMouseLook();
                }
            }
            return;
        }
        else if (zoomDelta < 0 && zoomFactor >= MaxZoom) {
            return;
        }
		// Scaling by zoomFactor makes each step proportional to the current zoom. At zoom 12, 0.09
		// becomes 0.216.
		zoomDelta = zoomDelta * zoomFactor / 5;

		float factor = 1.0f / zoomFactor * zoomDelta;
		transform.position += (zoomTowards - transform.position) * factor;

		float endZoom = Mathf.Clamp(zoomFactor - zoomDelta, MinZoom, MaxZoom);
		zoomFactor = endZoom;

        #region tutorial scenario
        ModelThread.Do(() => {
            ModelThread.model.playerData.scenario.didZoom = true;
        });
        #endregion
    }

    /// <summary>
    /// mouseLook clears at once, while mouseLookTransitioning blocks other controls until the
    /// rotation tween finishes.
    /// </summary>
    void TransitionFromMouseLook() {
        MouseLookTransition(lastCameraData.pan, lastCameraData.localPosition, lastCameraData.localRotation, lastCameraData.zoomLevel, false);
        mouseLook = false;
        SingletonPrefab<Backbone>.instance.FadeInGameUI();
        if (pointBubblesWereOn) SingletonPrefab<Backbone>.instance.gameScene.SetPointFloatOff(true);
    }

    /// <summary>
    /// Mouse look starts where the mouse ray meets the plane at MouseLookHeight, with the camera
    /// placed at the rig and given zero local rotation.
    /// </summary>
    void TransitionToMouseLook() {
        lastCameraData = GetCameraData();
        Vector3 mousePos = Input.mousePosition;
        mousePos.x /= cameraInstance.pixelWidth;
        mousePos.y /= cameraInstance.pixelHeight;
        Ray fromMouse = cameraInstance.ViewportPointToRay(mousePos);
        Plane floor = new Plane(Vector3.up, new Vector3(0, MouseLookHeight, 0));
        float enter;
        floor.Raycast(fromMouse, out enter);
        Vector3 fromMouseWorldPos = fromMouse.GetPoint(enter);
        MouseLookTransition(fromMouseWorldPos, Vector3.zero, Vector3.zero, MouseLookZoom, true);
        SingletonPrefab<Backbone>.instance.FadeOutGameUI();
        // The inverted toggle state is stored. When it is set, SetPointFloatOff(false) is called
        // here and SetPointFloatOff(true) on exit.
        pointBubblesWereOn = !SingletonPrefab<Backbone>.instance.gameUI.topRightBar.pointBubbleToggle.isOn;
        if (pointBubblesWereOn) SingletonPrefab<Backbone>.instance.gameScene.SetPointFloatOff(false);
        mouseLook = true;
        SingletonPrefab<Backbone>.instance.control.currentTool = FirstPersonTool.instance;
    }

    /// <summary>
    /// Going in is immediate, with no tween. Going out tweens the rotation for 0.5 s and then
    /// restores the rest in the completion handler. rotation is used only when going out.
    /// </summary>
    void MouseLookTransition(Vector3 position, Vector3 localPosition, Vector3 rotation, float zoom, bool goingIn) {
        mouseLookTransitioning = true;
        if (goingIn) {
            cameraInstance.orthographic = false;
            cameraInstance.fieldOfView = 60;
            // The Vector2 conversion drops roll. UpdateMouseLook builds its base orientation from
            // this, so looking starts from the current view.
            targetDirection = cameraInstance.transform.localRotation.eulerAngles;
            _mouseAbsolute = Vector2.zero;
            transform.position = position;
            cameraInstance.transform.localPosition = localPosition;
            mouseLookTransitioning = false;
            cameraListener.SetFirstPerson();
            ModelThread.Do(() => {
                foreach (ObjectData dropaway in ModelThread.model.GetObjectsByHasSpec("dropaway")) {
                    dropaway.dropaway.FirstPersonMode(true);
                }
            });
        }
        else {
            // Projection is restored before zoomFactor is set, so the saved zoom goes to the right
            // property.
            Go.to(cameraInstance.transform, 0.5f, new GoTweenConfig().rotation(Quaternion.Euler(rotation)).setEaseType(GoEaseType.QuadInOut)).setOnCompleteHandler((t) => {
                UpdateCameraMode();
                transform.position = position;
                cameraInstance.transform.localPosition = localPosition;
                mouseLookTransitioning = false;
                SingletonPrefab<Backbone>.instance.control.currentTool = NoTool.instance;
                zoomFactor = lastCameraData.zoomLevel;
                ModelThread.Do(() => {
                    foreach (ObjectData dropaway in ModelThread.model.GetObjectsByHasSpec("dropaway")) {
                        dropaway.dropaway.FirstPersonMode(false);
                    }
                });
            });
        }
    }

    /// <summary>
    /// Allows a 20% margin past each screen edge. In mouse look, the vertical range widens, and z
    /// must exceed -1, so points more than a unit behind the camera are out.
    /// </summary>
    internal bool IsInView(Vector3 position) {
        Vector3 viewPort = cameraInstance.WorldToViewportPoint(position);
        if (!mouseLook) {
            return viewPort.x >= -0.2f && viewPort.x <= 1.2f && viewPort.y >= -0.2f && viewPort.y <= 1.2f;
        }
        else {
            return viewPort.x >= -0.2f && viewPort.x <= 1.2f && viewPort.y >= -1 && viewPort.y <= 1.5f && viewPort.z > -1;
        }
    }

    /// <summary>
    /// At zoom 12 the threshold is about 0.343, so a size of 0.3 counts as zoomed out. In mouse
    /// look the threshold is 0, so no positive size does.
    /// </summary>
    internal bool IsZoomedOutLOD(float roughSize) {
        return roughSize < hideObjectsSmallerThan;
    }

    #region mouse look
    /// <summary>
    /// Base orientation that mouse offsets are applied to, set when mouse look starts.
    /// </summary>
    public Vector2 targetDirection;

    Vector2 _mouseAbsolute;
    Vector2 _smoothMouse;

    public bool lockCursor;

    /// <summary>
    /// Scrolling down, releasing the right button or pressing Escape leaves mouse look before any
    /// rotation this frame.
    /// </summary>
    void UpdateMouseLook() {
        if (Input.mouseScrollDelta.y < 0 || Input.GetMouseButtonUp(1) || Input.GetKeyDown(KeyCode.Escape)) {
            TransitionFromMouseLook();
            return;
        }

        // Locked and hidden every frame while looking.
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        // Allow the script to clamp based on a desired target value.
        var targetOrientation = Quaternion.Euler(targetDirection);

        // Get raw mouse input for a cleaner reading on more sensitive mice.
        var mouseDelta = new Vector2(Input.GetAxisRaw("Mouse X"), Input.GetAxisRaw("Mouse Y"));

        // Scale input against the sensitivity setting and multiply that against the smoothing value.
        mouseDelta = Vector2.Scale(mouseDelta, new Vector2(sensitivity.x * smoothing.x, sensitivity.y * smoothing.y));

        // Interpolate mouse movment over time to apply smoothing delta.
        _smoothMouse.x = Mathf.Lerp(_smoothMouse.x, mouseDelta.x, 1f / smoothing.x);
        // Raw input is scaled by sensitivity × smoothing, then lerped a third of the way per frame
        // at smoothing 3. With raw 1 and sensitivity 2, the first frame adds 2 and a held motion
        // builds toward 6.
        _smoothMouse.y = Mathf.Lerp(_smoothMouse.y, mouseDelta.y, 1f / smoothing.y);

        // Find the absolute mouse movement value from point zero.
        _mouseAbsolute += _smoothMouse;

        // Clamp and apply the local x value first, so as not to be affected by world transforms.
        if (clampInDegrees.x < 360)
            _mouseAbsolute.x = Mathf.Clamp(_mouseAbsolute.x, -clampInDegrees.x * 0.5f, clampInDegrees.x * 0.5f);

        // Then clamp and apply the global y value.
        if (clampInDegrees.y < 360)
            _mouseAbsolute.y = Mathf.Clamp(_mouseAbsolute.y, -clampInDegrees.y * 0.5f, clampInDegrees.y * 0.5f);
        // Pitch turns about the base orientation's right axis, and yaw below turns about world up
        // expressed in camera space, so the view stays level.
        cameraInstance.transform.localRotation = Quaternion.AngleAxis(-_mouseAbsolute.y, targetOrientation * Vector3.right) * targetOrientation;

        var yRotation = Quaternion.AngleAxis(_mouseAbsolute.x, cameraInstance.transform.InverseTransformDirection(Vector3.up));
        cameraInstance.transform.localRotation *= yRotation;

        // Walking runs after rotation, so it uses this frame's yaw.
        DoWalking();
    }

    /// <summary>
    /// The cap is applied exactly by Mathf.Min, unlike the keyboard ramp in Update.
    /// </summary>
    void DoWalking() {
        float max = 0.03f;
        if (backbone.control.IsKey(Control.Key.LEFT)) { keyScrollSpeed[0] = Mathf.Min(max, keyScrollSpeed[0] + max * KeySpeedUp); }
        else if (keyScrollSpeed[0] > 0) { keyScrollSpeed[0] -= max * KeySpeedDown; }
        else { keyScrollSpeed[0] = 0; }

        if (backbone.control.IsKey(Control.Key.RIGHT)) { keyScrollSpeed[1] = Mathf.Min(max, keyScrollSpeed[1] + max * KeySpeedUp); }
        else if (keyScrollSpeed[1] > 0) { keyScrollSpeed[1] -= max * KeySpeedDown; }
        else { keyScrollSpeed[1] = 0; }

        if (backbone.control.IsKey(Control.Key.DOWN)) { keyScrollSpeed[2] = Mathf.Min(max, keyScrollSpeed[2] + max * KeySpeedUp); }
        else if (keyScrollSpeed[2] > 0) { keyScrollSpeed[2] -= max * KeySpeedDown; }
        else { keyScrollSpeed[2] = 0; }

        if (backbone.control.IsKey(Control.Key.UP)) { keyScrollSpeed[3] = Mathf.Min(max, keyScrollSpeed[3] + max * KeySpeedUp); }
        else if (keyScrollSpeed[3] > 0) { keyScrollSpeed[3] -= max * KeySpeedDown; }
        else { keyScrollSpeed[3] = 0; }

        Vector3 forwards = new Vector3(keyScrollSpeed[1] - keyScrollSpeed[0], 0, keyScrollSpeed[3] - keyScrollSpeed[2]);
        // Only the camera's yaw turns the step, so walking stays horizontal. At 60 fps, full speed
        // moves 0.03 units per frame, 1.8 units per second.
        forwards = Quaternion.Euler(0, cameraInstance.transform.eulerAngles.y, 0) * forwards * Time.deltaTime * 60;
        gameObject.transform.Translate(forwards);
    }

    /// <summary>
    /// Wobble shrinks as zoom grows. Zoom 12 gives about 3.33, 0.5 gives 80 and 20 gives 2.
    /// </summary>
    void UpdateWaterMaterial(float value) {
        backbone.resourceManager.materialByName["WaterTransparentWobble"].SetFloat("_Magnitude", 40 / value);
    }
    #endregion

    /// <summary>
    /// Three chained tweens set the property directly, so Zoom's limits don't apply. Current 12,
    /// level 20, duration 2 gives 0.3 s to 10.8, 1.4 s to about 22.2, then 0.3 s to 20.
    /// </summary>
    public void ZoomOutTo(float level, float duration) {
        Go.to(this, duration * 0.15f, new GoTweenConfig().floatProp("zoomFactor", zoomFactor * 0.9f).setEaseType(GoEaseType.CubicInOut)).setOnCompleteHandler((t) => {
            Go.to(this, duration * 0.7f, new GoTweenConfig().floatProp("zoomFactor", level / 0.9f).setEaseType(GoEaseType.CubicInOut)).setOnCompleteHandler((t2) => {
                Go.to(this, duration * 0.15f, new GoTweenConfig().floatProp("zoomFactor", level).setEaseType(GoEaseType.CubicInOut));
            });
        });
    }

	string GetCurrentCameraMode() {
		return cameraInstance.orthographic ? "orthographic" : "perspective";
	}

	bool ConvertModeToOrthoBool(string mode) {
		return mode == "orthographic";
	}

    /// <summary>
    /// The setting defaults to orthographic. Any value other than "orthographic" selects
    /// perspective.
    /// </summary>
    internal void UpdateCameraMode() {
		string newMode = GlobalSave.instance.GetGenericSetting("cameraMode", "orthographic");
		if (newMode != GetCurrentCameraMode()) {
			float oldZoom = zoomFactor;
			cameraInstance.orthographic = ConvertModeToOrthoBool(newMode);
            worldUICamera.orthographic = cameraInstance.orthographic;
			// Reapplying the old number through the setter writes it to the newly active property
			// on both cameras. An orthographic size of 12 becomes a 12-degree field of view.
			zoomFactor = oldZoom;
		}
    }
}
