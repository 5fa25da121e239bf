using ZalsaRix.Fbx;
using System;
using Vectrosity;
using System.Collections;
using UnityEngine;
using System.IO;

public class Backbone : SingletonPrefab<Backbone> {
    public const string GAME_NAME = "Megaquarium";
    public const int CHAR_LENGTH = 2;
    public const float NATIVE_SCREEN_HEIGHT = 1080f, NATIVE_SCREEN_WIDTH = 1920f;
    public static string USER_DATA_PATH, GAME_DATA_PATH;

    private Camera _uiCamera;
    private ResourceManager _resourceManager;
    private MeshStore _meshStore;
    private CameraControl _worldCamera;

    public WorkerThreadManager workerThreadManager;
    public UIBaseLayer uiBaseLayer;
    public MainMenu mainMenu;
    public DropdownAtHand dropdownAtHand;
    public GameScene gameScene;
    public GameUI gameUI;
    public WorldUI worldUI;
    public ImageWrapper background;
    public DiagnosticUI diagnosticUI;
    public LoadingScreen loadingScreen;
    public Control control;
    public Store store;
    public MeshControllerManager meshControllerManager = new MeshControllerManager();
    public FBXImporter fbxImporter;
    public TransitionScreen transitionScreen;
    public SoundManager soundManager;
    public StorefrontManager storefront;

    public bool initialisingNewGame;
    [HideInInspector]
    public bool reachedMainMenu;

    private int reloadSoundTimer;
    private float lastRealTime;
    private float autosaveTimer;
    private int[] nativeRes;
    private float aspectRatio;

    [HideInInspector]
    public bool autosaving;

    public static void SetUpUserDataPath() {
        try {
            string path = GAME_DATA_PATH + "/manual save location.txt";
            if (File.Exists(path)) {
                string manualPath = File.ReadAllText(path).Replace("\\", "/");
                if (manualPath == null || manualPath == string.Empty || manualPath[1] != ':' || manualPath[2] != '/') {
                    throw new Exception("Error: Manual save location.txt found but path was invalid: " + manualPath);
                }
                if (manualPath.EndsWith("/")) {
                    manualPath = manualPath.TrimEnd(1);
                }
                USER_DATA_PATH = manualPath + "/" + GAME_NAME + "/";
                Model.GetSavePath();
                Debug.Log("User data path is: " + USER_DATA_PATH);
                return;
            }
        }
        catch (Exception e) {
            Debug.LogException(new Exception("Error: Could not process manual save location.", e));
        }
        USER_DATA_PATH = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal).Replace("\\", "/") + "/My Games/" + GAME_NAME + "/";
        Debug.Log("User data path is: " + USER_DATA_PATH);
    }

    public Camera uiCamera { get {
            if (_uiCamera == null) {
                _uiCamera = GameObject.Find("UICamera").GetComponent<Camera>();
            }
            return _uiCamera;
        }
    }

    public ResourceManager resourceManager { get {
            if (_resourceManager == null) {
                _resourceManager = GetComponent<ResourceManager>();
            }
            return _resourceManager;
        }
    }
    public MeshStore meshStore { get {
            if (_meshStore == null) {
                _meshStore = GetComponent<MeshStore>();
            }
            return _meshStore;
        }
    }
    public CameraControl worldCamera { get {
            if (_worldCamera == null) {
                _worldCamera = GameObject.Find("WorldCamera").GetComponent<CameraControl>();
            }
            return _worldCamera;
        }
    }

    #region Menus
    void Start() {
        Physics.autoSimulation = false;  // We only want physics to simualate when we want it to simulate.
        PrintMemoryUsage("Start");
        ThreadProfiler.Init();
        GAME_DATA_PATH = (Application.dataPath.Replace("\\", "/") + "/GameData/");
        Debug.Log("Game data path is: " + GAME_DATA_PATH);
        SetUpUserDataPath();
        Go.duplicatePropertyRule = GoDuplicatePropertyRuleType.DestroyOldTween;

        TestCode.DoTestCodePreLoad();
        DetectNativeResolution();
        string resTag = GlobalSave.instance.GetGenericSetting("resolution", (string)null);
        if (resTag == null) {
            // we're starting on the first time, save the current resolution
            resTag = Utility.GetIdFromResolution(Screen.currentResolution);
            GlobalSave.instance.SetGenericSetting("resolution", resTag);
        }
        ChangeResolutionAndScreenMode(resTag, GlobalSave.instance.GetGenericSetting("screenMode", "fullscreenWindow"), true);
        PrintMemoryUsage("After changing resolution");

        Cursor.lockState = GlobalSave.instance.GetCursorMode();
        ModelThread.limitModelThread = GlobalSave.instance.GetLimitModelThread();
        Application.targetFrameRate = 60;
        GraphicsOptions.Init();
        RenderThread.Start();
        PrintMemoryUsage("Before resourceManager.Init");
        resourceManager.Init();
        PrintMemoryUsage("After resourceManager.Init");
        SetupVectrosity();
        GameObject.Find("WorldCamera").GetComponent<CameraControl>();

        StartCoroutine(Utility.DoInOneFrame(() => {
            UIKit.Init();
            StyleSheet.Init();
            UIKit.OpenStyle(StyleSheet.Global);
            PrintMemoryUsage("Before creating SoundManager");
            soundManager = new SoundManager();
            soundManager.SetUIAudioSource(worldCamera.audioSource);
            soundManager.SetMusicSource(worldCamera.musicSource);
            soundManager.Init();

            soundManager.PlayTitleMusic();
            PrintMemoryUsage("After creating SoundManager (loaded title music)");
            if (UIKit.screenWidth / UIKit.screenHeight >= 2.332574f) {
                UIKit.backCanvas.Add(out background).BackgroundImage("sharpbackground").Anchor(UIAnchor.Right).Pivot(UIAnchor.CenterRight).
                                                          FitHeightToWidth(0.42871097f).Finish();
            }
            else {
                UIKit.backCanvas.Add(out background).BackgroundImage("sharpbackground").Anchor(UIAnchor.CenterLeft).Pivot(UIAnchor.CenterRight).
                                                          FitWidthToHeight(2.332574f).Finish();
            }
            background.gameObject.layer = LayerMask.NameToLayer("BackUI");
            background.gameObject.name = "Background";

            StartCoroutine(Utility.DoInOneFrame(()=> {
                storefront = new StorefrontManager();
                store = new Store();
                PrintMemoryUsage("Store created");
                store.LoadVanillaData();
                PrintMemoryUsage("Store.LoadGameData");
                UIKit.uiCanvas.Add(out diagnosticUI).Finish();
                diagnosticUI.gameObject.SetActive(store.parameters.showDebugInfo);

                UIKit.uiCanvas.Add(out loadingScreen).Finish();

                UIKit.OpenStyle(StyleSheet.TransitionScreen);
                UIKit.uiCanvas.Add(out transitionScreen).Finish();
                UIKit.CloseStyle();
                transitionScreen.gameObject.SetActive(false);

                if (GlobalSave.instance.loadFailed) {
                    UIKit.OpenStyle(StyleSheet.Global);
                    UIKit.OpenStyle(StyleSheet.MainMenu);
                    UIKit.OpenStyle(StyleSheet.ConfirmationDialog);
                    string p = (USER_DATA_PATH + "Saves").Replace('\\', '/');
                    loadingScreen.Add<ConfirmationDialog>().Title(SS.Get("saveWarningTitle")).Text(SS.Get("saveWarningTitleText", p)).
                        FlatTextButton(SS.Get("quit"), () => {
                            StartCoroutine(Utility.DoWithDelay(0.1f, () => {
                                Debug.Log("Quit");
                                Application.Quit();
                            }));
                        }, true).WidthAndHeight(500, 400).Finish();
                    UIKit.CloseStyle();
                    UIKit.CloseStyle();
                    UIKit.CloseStyle();
                    return;
                }
                loadingScreen.FadeIn(() => {
                    this.Cochain(LoadGameData).Then(LoadControlSettingsSaveRecoveryAndCloudSave).ThenAction(() => {
                        loadingScreen.FadeOut(() => {
                            StartCoroutine(BringUpMainMenuAfterLoading());
                        });
                    });
                });
            }));
        }));
    }

    internal void ReloadEntireGameWithDelay(float delay) {
        if (loadingScreen.gameObject.activeSelf) {
            UITransitions.FadeOut(loadingScreen.gameObject, () => {
                StartCoroutine(ReloadEntireGameWithDelayCo());
            }, delay);
        }
        else {
            UITransitions.FadeOut(mainMenu.gameObject, () => {
                StartCoroutine(ReloadEntireGameWithDelayCo());
            }, delay);
        }
    }

    IEnumerator ReloadEntireGameWithDelayCo() {
        if (mainMenu != null) {
            Destroy(mainMenu.gameObject);
        }
        reachedMainMenu = false;
        ModelThread.inMenu = false;

        MeshWorkerThreadManager.StopAllThreads();
        yield return ModelThread.StopCurrentModel();
        yield return MeshWorkerThreadManager.AreAllThreadsFinished();
        ClearUp(false);
        yield return new WaitForSeconds(0.1f);
        loadingScreen.Clear();
        loadingScreen.FadeIn(() => {
            store.ClearStore();
            store.LoadVanillaData();
            meshStore.ClearStore();
            soundManager.ClearStore();

            this.Cochain(LoadGameData).ThenAction(() => {
                loadingScreen.FadeOut(() => {
                    StartCoroutine(BringUpMainMenuAfterLoading());
                });
            });
        });
    }

    IEnumerator BringUpMainMenuAfterLoading() {
        // Ensure this we don't bring up the main menu before the loading screen disappears:
        yield return new WaitForSeconds(0.05f);
        if (gameScene == null) {
            CreateGameScene();
            UIKit.backCanvas.Add(out uiBaseLayer).Anchor(UIAnchor.Left);
        }

        TestCode.DoTestCodePostLoad();
        UIKit.uiCanvas.Add(out mainMenu);
        mainMenu.gameObject.SetActive(false);
        yield return null;
        storefront.CheckAllAchievements();
        reachedMainMenu = true;
        ModelThread.inMenu = true;
        uiBaseLayer.gameObject.SetActive(false);
        if (dropdownAtHand == null) {
            UIKit.uiCanvas.Add(out dropdownAtHand).Finish();
        }
        dropdownAtHand.gameObject.SetActive(false);
        PrintMemoryUsage("Reached main menu");
        UIKit.CheckStyleStackGlobalOnly();
        if (loadingScreen.disableModsAndTryAgain) {
            loadingScreen.disableModsAndTryAgain = false;
            UIKit.OpenStyle(StyleSheet.Global);
            UIKit.OpenStyle(StyleSheet.MainMenu);
            UIKit.OpenStyle(StyleSheet.ConfirmationDialog);
            ConfirmationDialog d;
            mainMenu.Add(out d).
                Title(SS.Get("loadSuccessfulAfterModsDisabledTitle")).
                Text(SS.Get("loadSuccessfulAfterModsDisabledText")).
                FlatTextButton(SS.Get("ok"), null, true).
                WidthAndHeight(500, 350).
                Finish();
            UIKit.CloseStyle();
            UIKit.CloseStyle();
            UIKit.CloseStyle();
            UITransitions.FadeIn(d.gameObject);
        }
        if (GlobalSave.instance.IsLastVersionOlderOrEqualTo(1, 2, 2) && GlobalSave.instance.language == "en") {
            mainMenu.ShowUpdateNotes();
        }
        mainMenu.ShowDLCErrorsIfAny();
        GlobalSave.instance.SetGenericSetting("lastVersionRun", Parameters.values.version);
        yield return new WaitForSeconds(0.1f);
        UITransitions.FadeIn(mainMenu.gameObject);
    }

    private void DetectNativeResolution() {
        nativeRes = new int[2];
        foreach (var r in Screen.resolutions) {
            if (r.height > nativeRes[1]) {
                nativeRes[0] = r.width;
                nativeRes[1] = r.height;
            }
        }
        aspectRatio = (float)nativeRes[0] / (float)nativeRes[1];
        Debug.Log("Estimated native resolution is: {0}x{1}, aspect ratio: {2}".Insert(nativeRes[0], nativeRes[1], aspectRatio));
    }

    internal bool AspectRatioMatchesNative(string s) {
        int[] v = Utility.GetResolutionFromId(s);
        return v != null && aspectRatio.RoughlyEquals((float)v[0] / (float)v[1], 0.01f);
    }

    public string GetNativeResolutionAsString() {
        if (nativeRes == null) {
            Debug.LogError("Error: Native resolution not set. Returning null.");
            return null;
        }
        return Utility.GetResolutionIdFromValues(nativeRes[0], nativeRes[1]);
    }

    void PrintMemoryUsage(string label) {
    }

    public void ChangeResolutionAndScreenMode(string resString, string screenMode, bool instant) {
        ChangeResolutionAndScreenMode(Utility.GetResolutionFromId(resString), screenMode, instant);
    }

    public void ChangeResolutionAndScreenMode(int[] res, string screenMode, bool instant, int count = 0) {
        float transitionDelay = 0.05f;
        try {
            if (Screen.fullScreenMode != GeneralOptions.screenModeByString[screenMode]) {
                transitionDelay = 1.5f;
            }
            else if (UIKit.screenWidth == res[0] && UIKit.screenHeight == res[1]) {
                Debug.Log("Current resolution and screen mode match desired resolution and screen mode.");
                return; // Don't do the whole thing if we don't need to.
            }
            if (Screen.fullScreenMode != FullScreenMode.ExclusiveFullScreen && screenMode == "exclusiveFullscreen") {
                string r = GetNativeResolutionAsString();
                if (r != null) {
                    GlobalSave.instance.SetGenericSetting("resolution", r);
                    res[0] = nativeRes[0];
                    res[1] = nativeRes[1];
                }
            }
        }
        catch (Exception e) {
            Debug.LogException(new Exception("Error switching resolutions. ", e));
            return;
        }
        Debug.Log("Switching res and screen mode: {0}x{1}, {2}".Insert(res[0], res[1], screenMode));
        if (instant) {
            SetResolution(res, screenMode);
            return;
        }
        transitionScreen.DoTransition(() => {
            SetResolution(res, screenMode);
            if (transitionScreen != null) {
                transitionScreen.widthAndHeightFitter.enabled = false;
                transitionScreen.FixedWidth(res[0]).FixedHeight(res[1]);
                transitionScreen.rectTransform.SetAsLastSibling();
            }

            // When we change from a 4:3 to 16:9 screen aspect res, there seems to be a delay in the UI updating: 
            StartCoroutine(Utility.DoWithDelay(transitionDelay, () => {
                UIKit.UpdateScales();
                if (background != null) {
                    Destroy(background.gameObject);
                }
                if (UIKit.screenWidth / UIKit.screenHeight >= 2.332574f) {
                    UIKit.backCanvas.Add(out background).BackgroundImage("sharpbackground").Anchor(UIAnchor.Right).Pivot(UIAnchor.CenterRight).
                                                              FitHeightToWidth(0.42871097f).Finish();
                }
                else {
                    UIKit.backCanvas.Add(out background).BackgroundImage("sharpbackground").Anchor(UIAnchor.CenterLeft).Pivot(UIAnchor.CenterRight).
                                                              FitWidthToHeight(2.332574f).Finish();
                }
                background.gameObject.layer = LayerMask.NameToLayer("BackUI");
                background.gameObject.name = "Background";
                background.rectTransform.SetAsFirstSibling();
                

                // remake the transition screen since the width and height may not have updated correctly
                if (transitionScreen != null) {
                    Destroy(transitionScreen.gameObject);
                }
                UIKit.OpenStyle(StyleSheet.TransitionScreen);
                UIKit.uiCanvas.Add(out transitionScreen).Finish();
                UIKit.CloseStyle();
                transitionScreen.rectTransform.SetAsLastSibling();

                Destroy(mainMenu.gameObject);
                if (gameUI != null) {
                    gameUI.hand.CancelAllActions();
                    Destroy(gameUI.gameObject);
                    UIKit.uiCanvas.Add(out gameUI).Finish();
                    gameUI.gameObject.SetActive(false);
                    ModelThread.Do(() => {
                        if (ModelThread.model != null && ModelThread.model.playerData.scenario != null) {
                            ModelThread.model.playerData.scenario.UIRecreated();
                        }
                    });
                }
                UIKit.uiCanvas.Add(out mainMenu);
                mainMenu.JumpToOptionsWindowGeneralOptions();
                UITransitions.FadeOut(transitionScreen.gameObject);
            }));
        }, false);
    }

    public void UpdateLanguage() {
        transitionScreen.DoTransition(() => {
            Destroy(mainMenu.gameObject);
            if (gameUI != null) {
                gameUI.hand.CancelAllActions();
                Destroy(gameUI.gameObject);
                UIKit.uiCanvas.Add(out gameUI).Finish();
                gameUI.gameObject.SetActive(false);
                ModelThread.Do(() => {
                    if (ModelThread.model != null && ModelThread.model.playerData.scenario != null) {
                        ModelThread.model.playerData.scenario.UIRecreated();
                    }
                });
            }
            UIKit.uiCanvas.Add(out mainMenu);
            loadingScreen.UpdateLanguage();
            mainMenu.JumpToOptionsWindowGeneralOptions();
            UITransitions.FadeOut(transitionScreen.gameObject);
        }, false);
    }

    void SetResolution(int[] res, string screenMode) {
        try {
            Screen.SetResolution(res[0], res[1], GeneralOptions.screenModeByString[screenMode]);
        }
        catch (Exception e) {
            Debug.LogException(e);
        }
    }

    #region Load
    IEnumerator LoadGameData() {
        ThreadProfiler.StartProfile("Load time");
        PrintMemoryUsage("After creating loading screen, about to load models, sounds and textures");

        loadingScreen.AddLoadingTextThreadSafe(SS.Get("loading") + ":" + SS.Get("gameData"));
        yield return new WaitForSeconds(0.2f);
        if (workerThreadManager == null) {
            workerThreadManager = new WorkerThreadManager();
        }

        yield return new WaitForSeconds(0.05f);
        yield return new WaitForSeconds(0.05f);
        if (GlobalSave.instance.IsLastVersionOlderOrEqualTo(1, 0, 0)) {
            // Delete the model cache if the user comes from a version older than 1.0.0:
            FBXImporter.WipeCache();
        }
        yield return new WaitForSeconds(0.05f);
        fbxImporter = new FBXImporter(45f);
        yield return fbxImporter.LoadVanillaFBX();
        PrintMemoryUsage("Loaded FBX files");

        yield return new WaitForSeconds(0.05f);
        yield return meshStore.LoadVanillaTextures();
        PrintMemoryUsage("Loaded textures files");

        yield return new WaitForSeconds(0.05f);
        yield return soundManager.LoadAudioFiles();
        PrintMemoryUsage("Loaded sound files");

        yield return ModInfo.LoadMods();
        PrintMemoryUsage("Loaded mods");

        yield return new WaitForSeconds(0.05f);
        yield return fbxImporter.TransferDataToMeshStore();
        yield return new WaitForSeconds(0.02f);
        PrintMemoryUsage("Combined textures");
        ThreadProfiler.StartProfile("PostProcessData");
        yield return store.PostProcessData();
        ThreadProfiler.StopProfile("PostProcessData");
        yield return null;
        fbxImporter = null;

        yield return new WaitForSeconds(0.05f);
        GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
        Resources.UnloadUnusedAssets();
        yield return null;

        worldCamera.UpdateCameraMode();  // In CameraControl Awake, bootstrapmanager is null for some reason.
        yield return null;
        ThreadProfiler.StopProfile("Load time");
    }

    IEnumerator LoadControlSettingsSaveRecoveryAndCloudSave() {
        ThreadProfiler.StartProfile("LoadControlSettingsSaveRecoveryAndCloudSave time");
        control = gameObject.AddComponent<Control>();
        control.LoadControlSettings();
        PrintMemoryUsage("Control settings loaded");
        yield return null;
        Model.CheckForCorruptAutosave();
        yield return null;
        GlobalSave.instance.UpgradeWithCloudSave();
        yield return null;
        storefront.ReadAndWriteToCloud();
        yield return null;
        ThreadProfiler.StopProfile("LoadControlSettingsSaveRecoveryAndCloudSave time");
    }
    #endregion

    void CreateGameScene() {
        GameObject gameSceneObj = new GameObject();
        gameSceneObj.name = "GameScene";
        gameScene = gameSceneObj.AddComponent<GameScene>();
        worldCamera.Init();
    }
    #endregion Menus

    #region Update
    void Update() {
        if (!reachedMainMenu) {
            return;
        }
        RenderThread.Update();
        if (reachedMainMenu && store.parameters.reloadSoundsAtRuntime) {
            reloadSoundTimer++;
            if (reloadSoundTimer > 180 && !soundManager.isReloading) {
                soundManager.ReloadSoundData();
                reloadSoundTimer = 0;
            }
        }

        if (ModelThread.model != null && !ModelThread.inMenu && GlobalSave.instance.GetGenericSetting("autosave", "on") == "on") {
            autosaveTimer += Time.deltaTime;
            if (autosaveTimer > GlobalSave.instance.GetGenericSetting("autosavePeriod", 60) && ModelThread.model.playerData.handData.hand.Count == 0) {
                AutosaveThenGotoMenu(false);
                autosaveTimer = 0f;
            }
        }

        if (ModelThread.model != null && !ModelThread.inMenu) {
            ModelThread.model.realSeconds += Time.realtimeSinceStartup - lastRealTime;
            lastRealTime = Time.realtimeSinceStartup;
        }

        if (ModelThread.model != null) {
            meshControllerManager.Update();
        }
        if (soundManager != null) {
            soundManager.Update();
        }
        if (diagnosticUI != null) {
            diagnosticUI.UpdateDiagnostics();
        }
        GlobalSave.instance.Update();
    }

    void LateUpdate() {
        RenderThread.LateUpdate();
    }
    #endregion Update

    #region Start/End game
    public void Load(string saveName, bool fromGameData = false, bool switchToMainMenu = false) {
        if (initialisingNewGame) {
            return;
        }
        initialisingNewGame = true;
        soundManager.FadeMusic();
        transitionScreen.DoTransition(() => {
            if (switchToMainMenu) {
                mainMenu.GotoMainMenuInstant();
            }
            StartCoroutine(Utility.DoInOneFrame(() => {
                // In case of multithread wierdness, let the transition screen properly fade in before doing anything.
                StartCoroutine(StartGame(Model.Load(saveName, fromGameData)));
            }));
        }, false);
    }

    public void Load(Model model) {
        if (initialisingNewGame) {
            return;
        }
        initialisingNewGame = true;
        soundManager.FadeMusic();
        transitionScreen.DoTransition(() => {
            mainMenu.GotoMainMenuInstant();
            StartCoroutine(StartGame(model));
        }, false);
    }

    IEnumerator StartGame(Model model) {
        MeshWorkerThreadManager.StopAllThreads();
        yield return ModelThread.StopCurrentModel();
        yield return MeshWorkerThreadManager.AreAllThreadsFinished();
        ModelThread.AssignNewModel(model);
        ClearUp();
        mainMenu.gameObject.SetActive(false);
        worldCamera.SwitchToMenuMode(false);
        uiBaseLayer.gameObject.SetActive(true);
        control.hotkeyAndToolsDisabled = false;
        UIKit.uiCanvas.Add(out gameUI).Finish();
        UIKit.worldCanvas.Add(out worldUI).Finish();
        transitionScreen.rectTransform.SetAsLastSibling();
        worldCamera.movementEnabled = true;
        ModelThread.StartModel();
        MeshWorkerThreadManager.StartAllThreads();
        ModelThread.Do(() => {
            ModelThread.model.AssignToScene();
            ModelThread.model.AssignToGameUI();
            ModelThread.inMenu = false;
            RenderThread.Do(() => {
                StartCoroutine(Utility.DoWithDelay(0.1f, () => {
                    lastRealTime = Time.realtimeSinceStartup;
                    UITransitions.FadeOut(transitionScreen.gameObject, () => {
                        initialisingNewGame = false;
                        ModelThread.Do(() => {
                            ModelThread.SetRenderThreadReady();
                        });
                    });
                    StartCoroutine(Utility.DoWithDelay(0.5f, () => {
                        soundManager.PlayGameMusic();
                    }));
                }));
            });
        });
    }

    internal void ExitGameAndReturnToMenu(string returnToCampaign) {
        ExitGameAnd(() => {
            mainMenu.gameObject.SetActive(true);
            mainMenu.SetSaveMenuAndResumeEnabled(false, false);
            ModelThread.inMenu = true;
            if (returnToCampaign != null) {
                mainMenu.JumpToCampaignMenu(returnToCampaign);
            }
            soundManager.PlayTitleMusic();
            UITransitions.FadeOut(transitionScreen.gameObject);
        });
    }

    internal void ExitGameAnd(Action callback) {
        soundManager.FadeMusic();
        transitionScreen.DoTransition(() => {
            StartCoroutine(ExitGameAndCo(callback));
        }, false);
    }

    IEnumerator ExitGameAndCo(Action callback) {
        MeshWorkerThreadManager.StopAllThreads();

        yield return ModelThread.StopCurrentModel();
        yield return MeshWorkerThreadManager.AreAllThreadsFinished();
        ClearUp();
        worldCamera.SwitchToMenuMode(true);
        uiBaseLayer.gameObject.SetActive(false);
        MouseTool.Clear();
        control.hotkeyAndToolsDisabled = true;
        transitionScreen.rectTransform.SetAsLastSibling();
        worldCamera.movementEnabled = false;
        callback();
    }
    #endregion

    public void GoToMainMenuFromGame() {
        ModelThread.inMenu = true;
        uiBaseLayer.gameObject.SetActive(false);
        MouseTool.Clear();
        control.hotkeyAndToolsDisabled = true;
        worldCamera.SwitchToMenuMode(true);
        FadeOutGameUI();
        UITransitions.FadeIn(mainMenu.gameObject);
        mainMenu.SetSaveMenuAndResumeEnabled(true, true);
    }

    internal void ResumeGame() {
        worldCamera.SwitchToMenuMode(false);
        FadeInGameUI();
        UITransitions.FadeOut(mainMenu.gameObject);
        ModelThread.inMenu = false;
        lastRealTime = Time.realtimeSinceStartup;
        uiBaseLayer.gameObject.SetActive(true);
        control.hotkeyAndToolsDisabled = false;
    }

    public void FadeOutGameUI() {
        UITransitions.FadeOut(gameUI.gameObject);
        UITransitions.FadeOut(worldUI.gameObject);
        gameUI.highlightManager.RemoveAllHighlights();
    }

    public void FadeInGameUI() {
        UITransitions.FadeIn(gameUI.gameObject);
        UITransitions.FadeIn(worldUI.gameObject);
    }
    
    void ClearUp(bool stopCoroutines = true) {
        if (stopCoroutines) {
            StopAllCoroutines();
        }
        soundManager.isReloading = false;
        if (gameUI != null) {
            gameUI.ClearUp();
            Destroy(gameUI.gameObject);
        }
        if (worldUI != null) {
            Destroy(worldUI.gameObject);
        }
        if (gameScene != null) {
            gameScene.Clear();
        }
        meshStore.ClearDynamicMaterials();
        Resources.UnloadUnusedAssets();
        GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
    }

    void OnApplicationQuit() {
        GlobalSave.instance.ForceSave();
        ModelThread.StopExistingThreadIfAny();
        MeshWorkerThreadManager.StopAllThreads();
    }

    void OnApplicationPause(bool pauseStatus) {
        ModelThread.inMenu = pauseStatus;
    }

    #region Threading Helpers
    public void PlaySound(string id) {
        PlaySound(SoundData.Create(id));
    }

    public void PlaySound(SoundData data) {
        soundManager.PlaySound(data);
    }

    public void AssignToGameUI(ObjectData o) {
        gameUI.AssignToGameUI(o);
        worldUI.AssignToGameUI(o);
    }

    public void UnassignFromGameUI(ObjectData o) {
        gameUI.UnassignFromGameUI(o);
        worldUI.UnassignFromGameUI(o);
    }
    #endregion

    #region Autosave
    

    public void AutosaveThenGotoMenu(bool gotoMenu) {
        StartCoroutine(SaveAutosave());
        if (gotoMenu) {
            StartCoroutine(Utility.DoInOneFrame(() => {
                GoToMainMenuFromGame();
            }));
        }
    }

    IEnumerator SaveAutosave() {
        autosaving = true;
        worldCamera.takeScreenshotCamera.captureNewThumb = true;
        worldCamera.takeScreenshotCamera.enabled = true;
        yield return new WaitForSeconds(0.21f);
        try {
            ModelThread.model.saveName = "autosave";
        }
        catch (Exception) {
        }
        ModelThread.model.SaveFromRenderThread("autosave", worldCamera.takeScreenshotCamera.currentThumb, () => {
            autosaving = false;
        });
    }
    #endregion

    private void SetupVectrosity() {
        VectorLine.SetEndCap("PipeLine", EndCap.Both, -0.5f, resourceManager.textureByName["pipeLine"], resourceManager.textureByName["pipeStart"], resourceManager.textureByName["pipeEnd"]);
        VectorLine.SetEndCap("TankLine", EndCap.Both, -0.5f, resourceManager.textureByName["tankLine"], resourceManager.textureByName["tankStart"], resourceManager.textureByName["tankEnd"]);
    }
}
