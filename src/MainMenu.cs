/*
 * Builds the menu screen: a left column holding a logo banner and a vertical button container, a
 * back button, an exit button and four tabs. Each menu state is a list of buttons (main, options,
 * save/load, mod manager, new game), and switching states hides one list, activates the other, and
 * moves the container and logo bar to a height computed from the button count. currentTab and
 * currentButtons record what is open, so ReturnClick, Escape and GotoMainMenuInstant can restore
 * the main list. CreateUI must run first, because it fills the lists and ends in the main menu
 * state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainMenu : UIObject {
	/// <summary>
	/// Unscaled height; every height sum scales it with UIKit.ScaleYDimension and rounds each
	/// button before adding.
	/// </summary>
	const float ButtonHeight = 77f;
	const float LogoBarHeight = 909f; // must be higher than (ButtonHeight + 1) * 4 + ButtonHeight
	
	Spacer menuLayout;
	Layout buttonContainer;
	Spacer spacer;
	BackgroundImage logoBar;
	public Tooltip mainMenuTooltip;

	FlatImageTextButton resumeButton;
	public FlatImageTextButton saveButton;
	FlatImageTextButton loadButton;
	FlatImageTextButton newGameButton;
	FlatImageTextButton optionsButton;
	FlatImageTextButton modManagerButton;
	FlatImageButton exitButton;
	FlatTextImageToggleButton generalButton;
	FlatTextImageToggleButton graphicsButton;
	FlatTextImageToggleButton keyAssignmentButton;
	FlatTextImageToggleButton soundButton;
	FlatTextImageToggleButton interfaceButton;
	FlatTextImageToggleButton selectMod;
	public FlatTextImageToggleButton campaign;
	FlatTextImageToggleButton ffCampaign;
	FlatTextImageToggleButton customMaps;
	FlatTextImageToggleButton sandbox;

	/// <summary>
	/// Each list holds only the buttons shown in one menu state, and its count drives the logo bar
	/// height. Nothing is added to saveLoadButtons here, so the save and load states show an empty
	/// button column.
	/// </summary>
	List<UIObject> mainMenuButtons = new List<UIObject>();
	List<UIObject> optionsButtons = new List<UIObject>();
	List<UIObject> saveLoadButtons = new List<UIObject>();
	List<UIObject> modManagerButtons = new List<UIObject>();
	List<UIObject> newGameButtons = new List<UIObject>();

	OptionsTab optionsTab;
	SaveLoadTab saveLoadTab;
	public ModManagerTab modManagerTab;
	public NewGameTab newGameTab;
	FlatImageTextButton returnButton;

	// This is used to keep track of the
	// current buttons for the back buttons
	List<UIObject> currentButtons;

	/// <summary>
	/// Null means the main menu state; Update and GotoMainMenuInstant branch on it.
	/// </summary>
	UIObject currentTab;

	/// <summary>
	/// Set by other code to stop Escape from going back or resuming the game.
	/// </summary>
	public bool escapeDisabled;

	/// <summary>
	/// When set and it returns false, ReturnClick does nothing, so an open tab can refuse to be
	/// left.
	/// </summary>
	public Func<bool> ReturnCheck;

	/// <summary>
	/// The tabs are added before the buttons because the toggle buttons read
	/// optionsTab.optionsToggleGroup and newGameTab.buttonGroup while they are being built.
	/// </summary>
	public override void CreateUI () {

		Anchor (UIAnchor.Stretch).ScaleBy (UIKit.ScaleType.ScreenHeight);
		// One chained build; each OpenStyle is matched by a CloseStyle so the style stack ends
		// where it began.
		OpenStyle (StyleSheet.MainMenu)
			.OpenStyle (StyleSheet.MainMenuTabs)

			// In game container
			.Add<OptionsTab> (out optionsTab)
				.Finish ()
			.Add<SaveLoadTab> (out saveLoadTab)
				.Finish ()
			.Add<ModManagerTab> (out modManagerTab)
				.Finish ()
			.Add<NewGameTab> (out newGameTab)
				.Finish ()
		.CloseStyle ()

		// Version container
		.Add<TextWrapper> ()
			.Text (SingletonPrefab<Backbone>.instance.store.parameters.version + ModInfo.GetDLCInstalledInfo())
			.Margin (20f, 0f, 12f, 0f)
			.Width (200f)
			.Anchor (UIAnchor.BottomLeft)
			.Pivot (UIAnchor.BottomLeft)
		.Finish ()
		
		// Exit button container
		.Add<FlatImageButton> (out exitButton)
			.Image ("exit", .5f)
			.OnClick (Exit)
			.Width (83f)
			.Height (81f)
			.Anchor (UIAnchor.UpperRight)
			.Pivot (UIAnchor.UpperRight)
		.Finish ()

		// Left container
		.Add<Spacer> (out menuLayout)
			.X (-186f)
			.Width (372f)
			.Anchor (UIAnchor.UpperLeft)
			.Y (0)
			.OpenStyle (StyleSheet.BackgroundBarTop)

			// Green banner
			.Add<BackgroundImage> (out logoBar)
				.Height (LogoBarHeight)
				.Anchor (UIAnchor.LowerCenter)

				// "CHALLENGES OF THE DEEP" Logo
				.Add<ImageWrapper> ()
					.Image ("logo-mainmenu", .5f, false)
					.Anchor (UIAnchor.LowerLeft)
					.Pivot (UIAnchor.LowerLeft)
				.Finish ()

			.Finish ()
		.CloseStyle ()
		.OpenStyle (StyleSheet.MainMenuButtons)

			// Buttons
			.Add<Layout> (out buttonContainer)
				.Vertical ()
				.Spacing (1)
				.X (-186f)
				.Width (372f)
				.Anchor (UIAnchor.MiddleLeft)

				// Resume
				.Add<FlatImageTextButton> (out resumeButton)
					.Image ("resume_game", .5f)
					.Text (SS.Get("continue"))
					.OnClick (ResumeGame)
					.Height (ButtonHeight)
				.Finish ()
				// New Game
				.Add<FlatImageTextButton> (out newGameButton)
					.Image ("play", .5f)
					.Text (SS.Get("newGame"))
					.OnClick (NewGame)
					.Height (ButtonHeight)
				.Finish ()
				// Save
				.Add<FlatImageTextButton> (out saveButton)
					.Image ("save_game", .5f)
					.Text (SS.Get("saveGame"))
					.OnClick (OpenSaveMenu)
					.Height (ButtonHeight)
				.Finish ()
				// Load
				.Add<FlatImageTextButton> (out loadButton)
					.Image ("load_game", .5f)
					.Text (SS.Get("loadGame"))
					.OnClick (OpenLoadMenu)
					.Height (ButtonHeight)
				.Finish ()
				// Options
				.Add<FlatImageTextButton> (out optionsButton)
					.Image ("options", .5f)
					.Text (SS.Get("options"))
					.OnClick (OpenOptionsWindow)
					.Height (ButtonHeight)
				.Finish ()
				// Mod Manager
				.Add<FlatImageTextButton> (out modManagerButton)
					.Image ("mod_icon", .42f)
					.Text (SS.Get("modManager"))
					.OnClick (OpenModManager)
					.Height (ButtonHeight)
				.Finish ()
				// General Options
				.Add<FlatTextImageToggleButton> (out generalButton)
					.SetToggleGroup (optionsTab.optionsToggleGroup)
					.Image ("options", .5f)
					.Text (SS.Get("generalOptions"))
					.OnValueChanged((bool b) => optionsTab.OnTabChanged(optionsTab.generalOptions, b))
					.Height (ButtonHeight)
				.Finish ()
				// Graphics Options
				.Add<FlatTextImageToggleButton> (out graphicsButton)
					.SetToggleGroup (optionsTab.optionsToggleGroup)
					.Image ("graphics", .5f)
					.Text (SS.Get("graphicsOptions"))
					.OnValueChanged((bool b) => optionsTab.OnTabChanged(optionsTab.graphicsOptions, b))
					.Height (ButtonHeight)
				.Finish ()
				// Key Assignment Options
				.Add<FlatTextImageToggleButton> (out keyAssignmentButton)
					.SetToggleGroup (optionsTab.optionsToggleGroup)
					.Image ("key_assignments", .5f)
					.Text (SS.Get("keyAssignment"))
					.OnValueChanged((bool b) => optionsTab.OnTabChanged(optionsTab.keyAssignment, b))
					.Height (ButtonHeight)
				.Finish ()
				// Sound Options
				.Add<FlatTextImageToggleButton> (out soundButton)
					.SetToggleGroup (optionsTab.optionsToggleGroup)
					.Image ("sound", .5f)
					.Text (SS.Get("soundOptions"))
					.OnValueChanged((bool b) => optionsTab.OnTabChanged(optionsTab.soundOptions, b))
					.Height (ButtonHeight)
				.Finish ()
				// Interface Options
				.Add<FlatTextImageToggleButton> (out interfaceButton)
					.SetToggleGroup (optionsTab.optionsToggleGroup)
					.Image ("interface", .5f)
					.Text (SS.Get("interfaceOptions"))
					.OnValueChanged((bool b) => optionsTab.OnTabChanged(optionsTab.interfaceOptions, b))
					.Height (ButtonHeight)
				.Finish ()
				// Mod Selection
				.Add<FlatTextImageToggleButton> (out selectMod)
					.SetToggleGroup (optionsTab.optionsToggleGroup)
					.Image ("mod_icon", .5f)
					.Text (SS.Get("selectMod"))
					.OnValueChanged((bool b) => modManagerTab.OnTabChanged(modManagerTab.selectMod, b))
					.Height (ButtonHeight)
				.Finish ()
				// Campaign
				.Add<FlatTextImageToggleButton> (out campaign)
					.SetToggleGroup (newGameTab.buttonGroup)
					.Image ("play", .5f)
					.Text (SS.Get("campaign"))
					.OnValueChanged((bool b) => {
						// Maps are loaded only when the toggle turns on; the tab is told about
						// both on and off.
						if (b) newGameTab.campaign.LoadCampaignMaps();
						newGameTab.OnTabChanged(newGameTab.campaign, b);
					})
					.Height (ButtonHeight)
				.Finish ()
				// Custom Maps
				.Add<FlatTextImageToggleButton> (out customMaps)
					.SetToggleGroup (newGameTab.buttonGroup)
					.Image ("mod_icon", .5f)
					.Text (SS.Get("customMaps"))
					.OnValueChanged((bool b) => {
						// Reuses the campaign panel, filled with custom maps instead of campaign
						// maps.
						if (b) newGameTab.campaign.LoadCustomMaps();
						newGameTab.OnTabChanged(newGameTab.campaign, b);
					})
					.Height (ButtonHeight)
				.Finish ()
				// Sandbox
				.Add<FlatTextImageToggleButton> (out sandbox)
					.SetToggleGroup (newGameTab.buttonGroup)
					.Image ("sandbox", .5f)
					.Text (SS.Get("sandbox"))
					.OnValueChanged((bool b) => newGameTab.OnTabChanged(newGameTab.sandbox, b))
					.Height (ButtonHeight)
				.Finish ()
			.Finish ()

		.CloseStyle ()
		.OpenStyle (StyleSheet.BackgroundBarBottom)

			// Back button container
			.Add<BackgroundImage> ()
				.Anchor (UIAnchor.BottomCenter)
				.Pivot (UIAnchor.LowerLeft)
				.Height (170f)
				.Y (0f)

				// Back button
				.Add<FlatImageTextButton> (out returnButton)
					.Image ("left_chevron", .5f)
					.Text (SS.Get("backToMainMenu"))
					.OnClick (ReturnClick)
					.Height (ButtonHeight)
					.Anchor (UIAnchor.LowerCenter)
				.Finish ()
			.Finish ()
		.CloseStyle ().Finish ()
		.CloseStyle ();
		
		// Resume is listed only when an autosave file exists and its DLC are installed; a button
		// left out of mainMenuButtons stays inactive, because SwitchInMenuItems only activates
		// listed buttons.
		if(IsAutosaveValid()) {
			mainMenuButtons.Add(resumeButton);
		} else {
			resumeButton.gameObject.SetActive(false);
		}
		// Which buttons these lists hold decides what is shown and how tall the column is.
		mainMenuButtons.Add(loadButton);
		mainMenuButtons.Add(newGameButton);
		mainMenuButtons.Add(optionsButton);
		mainMenuButtons.Add(modManagerButton);

		optionsButtons.Add(generalButton);
		optionsButtons.Add(graphicsButton);
		optionsButtons.Add(keyAssignmentButton);
		optionsButtons.Add(soundButton);
		optionsButtons.Add(interfaceButton);
		// Option, mod and new game buttons start hidden, so only the main list becomes visible.
		HideMenuItems(optionsButtons);
		
		modManagerButtons.Add(selectMod);
		HideMenuItems(modManagerButtons);

		newGameButtons.Add(campaign);

		// Custom maps get a button only if at least one custom map is stored when the menu is
		// built.
		if(SingletonPrefab<Backbone>.instance.store.customMaps.Count > 0) {
			newGameButtons.Add(customMaps);
		} else {
			customMaps.gameObject.SetActive(false);
		}
		// The DLC button is added after the main chain, so the two styles the other buttons were
		// built under are reopened here and closed again afterwards.
		if(ModInfo.IsDLCInstalled(ModInfo.DLCTagFreshwaterFrenzy)) {
			OpenStyle(StyleSheet.MainMenu);
			OpenStyle(StyleSheet.MainMenuButtons);

			buttonContainer.Add<FlatTextImageToggleButton> (out ffCampaign)
				.SetToggleGroup (newGameTab.buttonGroup)
				.Image ("freshwater frenzy mini logo", .5f)
				.Text (SS.Get(ModInfo.DLCTagFreshwaterFrenzy + "-campaign"))
				.OnValueChanged((bool b) => {
					if (b) newGameTab.campaign.LoadDLCMaps(ModInfo.DLCTagFreshwaterFrenzy);
					newGameTab.OnTabChanged(newGameTab.campaign, b);
				})
				.Height (ButtonHeight)
			.Finish ();
			CloseStyle();
			CloseStyle();
			// Moves the new button to sit right after the campaign button in the container instead
			// of at the end, after sandbox.
			ffCampaign.rectTransform.SetSiblingIndex(campaign.rectTransform.GetSiblingIndex() + 1);

			newGameButtons.Add(ffCampaign);
		}
		newGameButtons.Add(sandbox);
		HideMenuItems(newGameButtons);
		
		// Tabs, the back button and the save button start hidden; SetSaveMenuAndResumeEnabled adds
		// the save button later.
		optionsTab.gameObject.SetActive(false);
		saveLoadTab.gameObject.SetActive(false);
		modManagerTab.gameObject.SetActive(false);
		newGameTab.gameObject.SetActive(false);
		returnButton.gameObject.SetActive(false);
		saveButton.gameObject.SetActive(false);

		GotoMainMenuInstant();

		//Tooltip
		Add<Tooltip>(out mainMenuTooltip)
			.Z (-200f)
		.Finish ();
		// The tooltip is added after the rest of the menu and starts hidden.
		mainMenuTooltip.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Does nothing while an autosave is running. Otherwise builds a quit confirmation under the
	/// menu with the same three styles opened and closed, and fades it in.
	/// </summary>
	void Exit() {
		if(SingletonPrefab<Backbone>.instance.autosaving) {
			return;
		}
		OpenStyle (StyleSheet.Global);
		OpenStyle (StyleSheet.MainMenu);
		OpenStyle (StyleSheet.ConfirmationDialog);

		ConfirmationDialog confirmationDialog;
		SingletonPrefab<Backbone>.instance.mainMenu.Add<ConfirmationDialog> (out confirmationDialog)
			.Title (SS.Get("quitGameConfirmationTitle"))
			.Text (SS.Get("quitGameConfirmationText"))
			.FlatTextButton (SS.Get("cancel"))
			.FlatTextButton (SS.Get("quit"), () => {
				Debug.Log("Exit");
				// Application.Quit runs 0.1 seconds after the quit button, through a coroutine on
				// this object.
				StartCoroutine(Utility.DoWithDelay(.1f, () => {
					Application.Quit ();
				}));
			}, true)
		.Finish ();

		CloseStyle ();
		CloseStyle ();
		CloseStyle ();

		UITransitions.FadeIn (confirmationDialog.gameObject);
	}

	public override void Style () {
	}
	
	/// <summary>
	/// Escape with a tab open behaves like the back button; with no tab open it resumes only when a
	/// game model exists.
	/// </summary>
	void Update() {
		if(Input.GetKeyDown(KeyCode.Escape) && !escapeDisabled) {
			if(currentTab != null) {
				ReturnClick();
				return;
			}
			if(IsGameInBackground()) {
				SingletonPrefab<Backbone>.instance.ResumeGame();
			}
		}
	}
	
	/// <summary>
	/// Removing the save button also deactivates it, because SwitchInMenuItems never touches
	/// buttons outside the list. Always ends in GotoMainMenuInstant, which closes any open tab.
	/// </summary>
	public void SetSaveMenuAndResumeEnabled(bool save, bool resume) {
		SetResumeButtonEnabled(resume);
		if(save) {
			if(!mainMenuButtons.Contains(saveButton)) {
				mainMenuButtons.Add(saveButton);
			}
		} else if(mainMenuButtons.Contains(saveButton)) {
			mainMenuButtons.Remove(saveButton);
			saveButton.gameObject.SetActive(false);
		}
		GotoMainMenuInstant();
	}

	/// <summary>
	/// The Contains checks keep duplicates out; a duplicate would add another scaled ButtonHeight
	/// plus padding to the height sum.
	/// </summary>
	void SetResumeButtonEnabled(bool resume) {
		if(resume) {
			if(!mainMenuButtons.Contains(resumeButton)) {
				mainMenuButtons.Add(resumeButton);
				return;
			}
		} else if(mainMenuButtons.Contains(resumeButton)) {
			mainMenuButtons.Remove(resumeButton);
			resumeButton.gameObject.SetActive(false);
			return;
		}
	}

	/// <summary>
	/// Instant version of going back: no tweens, column reset to its centre X, main list shown,
	/// logo bar placed at the returned height and any open tab dismissed with its buttons hidden.
	/// </summary>
	public void GotoMainMenuInstant() {
		menuLayout.X (-186f);
		float newHeight = SwitchInMenuItems(mainMenuButtons);
		logoBar.FixedY(newHeight);
		if(currentTab != null) {
			currentTab.gameObject.SetActive(false);
			currentTab.Dismiss();
			HideMenuItems(currentButtons);
			currentTab = null;
		}
		returnButton.gameObject.SetActive(false);
		exitButton.gameObject.SetActive(true);
		exitButton.canvasGroup.alpha = 1;
		exitButton.canvasGroup.blocksRaycasts = true;
	}

	/// <summary>
	/// Activates every listed button and places the container from their total height. With a scale
	/// factor of 1 and four buttons: 4 × 77 = 308, plus 3 gaps = 311; the container goes to −909 +
	/// 311 = −598 and 312 is returned for the logo bar. An empty list gives −1 + 1 = 0.
	/// </summary>
	float SwitchInMenuItems(List<UIObject> list) {
		float logoBarHeight = 0f;
		foreach(UIObject button in list) {
			button.gameObject.SetActive(true);
			logoBarHeight += Mathf.RoundToInt(UIKit.ScaleYDimension(ButtonHeight));
		}
		logoBarHeight += list.Count - 1; // padding between buttons

		float resultingLogoBarHeight = -UIKit.ScaleYDimension(LogoBarHeight) + logoBarHeight;

		buttonContainer.FixedY(resultingLogoBarHeight);

		// The extra 1 makes the result equal to CalculateLogoBarHeight for the same list.
		return logoBarHeight + 1f;
	}

	void HideMenuItems(List<UIObject> list) {
		foreach(UIObject button in list) {
			button.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// With a game running behind the menu it just resumes; otherwise it loads the autosave and
	/// plays the load sound.
	/// </summary>
	void ResumeGame() {
		if(IsGameInBackground()) {
			SingletonPrefab<Backbone>.instance.ResumeGame();
		} else {
			SingletonPrefab<Backbone>.instance.Load("autosave");
			SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create ("do_load"));
		}
	}

	/// <summary>
	/// A non-null model is taken to mean a game is running behind the menu.
	/// </summary>
	bool IsGameInBackground() {
		return ModelThread.model != null;
	}
	
	/// <summary>
	/// Slides the column left while the buttons swap. If campaign is already on, the maps are
	/// loaded directly here; otherwise turning it on goes through its value-changed handler, which
	/// loads them.
	/// </summary>
	void NewGame() {
		SlideLeft(null);
		FadeSwapMenuItemsAllAtOnce(mainMenuButtons, newGameButtons, () => {
			if(campaign.isOn) {
				newGameTab.campaign.LoadCampaignMaps();
			}
			campaign.isOn = true;
			currentTab = newGameTab;
			UITransitions.FadeIn(newGameTab.gameObject);
		});
	}
	
	/// <summary>
	/// Instant jump with no tweens: positions are set directly and the options tab is shown at
	/// once.
	/// </summary>
	public void JumpToOptionsWindowGeneralOptions() {
		menuLayout.rectTransform.anchoredPosition = LeftPosition;
		HideMenuItems(mainMenuButtons);
		SwitchInMenuItems(optionsButtons);
		// The height from SwitchInMenuItems is discarded; CalculateLogoBarHeight gives the same
		// value for the logo bar.
		float logoBarHeight = CalculateLogoBarHeight(optionsButtons);
		logoBar.rectTransform.anchoredPosition = new Vector2(0, logoBarHeight);
		
		buttonContainer.gameObject.SetActive(true);
		returnButton.gameObject.SetActive(true);

		optionsTab.gameObject.SetActive(true);
		currentButtons = optionsButtons;
		currentTab = optionsTab;
		generalButton.isOn = true;
	}
	
	/// <summary>
	/// Instant jump to the new game tab. "campaign" selects the campaign maps, "ff" the DLC maps
	/// but only when that button was created, and any other value the custom maps. In each case the
	/// maps are loaded directly when the toggle is already on.
	/// </summary>
	internal void JumpToCampaignMenu(string returnToCampaign) {
		menuLayout.rectTransform.anchoredPosition = LeftPosition;
		HideMenuItems(mainMenuButtons);
		SwitchInMenuItems(newGameButtons);
		float logoBarHeight = CalculateLogoBarHeight(newGameButtons);
		logoBar.rectTransform.anchoredPosition = new Vector2(0, logoBarHeight);
		
		buttonContainer.gameObject.SetActive(true);
		returnButton.gameObject.SetActive(true);

		newGameTab.gameObject.SetActive(true);
		currentButtons = newGameButtons;
		currentTab = newGameTab;

		if(returnToCampaign == "campaign") {
			if(campaign.isOn) {
				newGameTab.campaign.LoadCampaignMaps();
			}
			campaign.isOn = true;
		} else if(returnToCampaign == "ff" && ffCampaign != null){
			if(ffCampaign.isOn) {
				newGameTab.campaign.LoadDLCMaps("freshwater frenzy");
			}
			ffCampaign.isOn = true;
		} else {
			if(customMaps.isOn) {
				newGameTab.campaign.LoadCustomMaps();
			}
			customMaps.isOn = true;
		}
	}
	
	/// <summary>
	/// Turning the general toggle on after the swap shows the general options page through its
	/// handler.
	/// </summary>
	void OpenOptionsWindow() {
		SlideLeft(null);
		FadeSwapMenuItemsAllAtOnce(mainMenuButtons, optionsButtons, () => {
			generalButton.isOn = true; // trigger this
			currentTab = optionsTab;
			UITransitions.FadeIn(optionsTab.gameObject);
		});
	}
	
	/// <summary>
	/// The mod list and the tab data are reloaded each time the mod manager opens.
	/// </summary>
	void OpenModManager() {
		SlideLeft(null);
		FadeSwapMenuItemsAllAtOnce(mainMenuButtons, modManagerButtons, () => {
			selectMod.isOn = true; // trigger this
			currentTab = modManagerTab;
			UITransitions.FadeIn(modManagerTab.gameObject);
			modManagerTab.selectMod.Load();
			modManagerTab.Load();
		});
	}
		
	/// <summary>
	/// Load and save share one tab; SetForLoad or SetForSave runs after the swap.
	/// </summary>
	void OpenLoadMenu() {
		SlideLeft(null);
		FadeSwapMenuItemsAllAtOnce(mainMenuButtons, saveLoadButtons, () => {
			currentTab = saveLoadTab;
			UITransitions.FadeIn(saveLoadTab.gameObject);
			saveLoadTab.SetForLoad();
		});
	}
	
	void OpenSaveMenu() {
		SlideLeft(null);
		FadeSwapMenuItemsAllAtOnce(mainMenuButtons, saveLoadButtons, () => {
			currentTab = saveLoadTab;
			UITransitions.FadeIn(saveLoadTab.gameObject);
			saveLoadTab.SetForSave();
		});
	}

	/// <summary>
	/// Fades out the tab and back button, slides the column back and swaps in the main list. The
	/// tab is dismissed and currentTab cleared only 0.1 seconds after the swap callback, so until
	/// then the menu still counts as having a tab open.
	/// </summary>
	public void ReturnClick() {
		if(ReturnCheck != null && !ReturnCheck()) {
			return;
		}
		UITransitions.FadeOut(returnButton.gameObject);
		
		UITransitions.FadeOut(currentTab.gameObject);
		UITransitions.FadeIn(exitButton.gameObject);
		
		SlideRight(null);
		FadeSwapMenuItemsAllAtOnce(currentButtons, mainMenuButtons, () => {
			StartCoroutine(Utility.DoWithDelay(.1f, () => {
				currentTab.Dismiss();
				currentTab = null;
			}));
		});
	}
	
	/// <summary>
	/// Computed on each read from UIKit.screenWidth, so it follows the current screen width.
	/// </summary>
	static Vector2 LeftPosition {
		get {
			return new Vector2(-UIKit.screenWidth / 2f, 0);
		}
	}
	
	/// <summary>
	/// Same X as CreateUI and GotoMainMenuInstant use for the column.
	/// </summary>
	static Vector2 CenterPosition {
		get {
			return new Vector2(-186f, 0);
		}
	}

	/// <summary>
	/// Tweens the column to the left over 0.44 s with QuadInOut easing; the callback is attached
	/// only when one is given.
	/// </summary>
	void SlideLeft(Action callback) {
		var tween = Go.to(menuLayout.rectTransform, .44f, new GoTweenConfig()
			.vector2Prop ("anchoredPosition", LeftPosition)
			.setEaseType (GoEaseType.QuadInOut));
		if(callback != null) {
			tween.setOnCompleteHandler(t => callback());
		}
	}

	/// <summary>
	/// Mirror of SlideLeft, tweening back to CenterPosition.
	/// </summary>
	void SlideRight(Action callback) {
		var tween = Go.to(menuLayout.rectTransform, .44f, new GoTweenConfig()
			.vector2Prop ("anchoredPosition", CenterPosition)
			.setEaseType (GoEaseType.QuadInOut));
		if(callback != null) {
			tween.setOnCompleteHandler(t => callback());
		}
	}
	
	/// <summary>
	/// Fades out the container and hides the list once the fade ends, while the logo bar tweens to
	/// y = 1 over 0.3 s after a 0.15 s delay; the callback runs when that tween completes.
	/// </summary>
	void CloseMenu(List<UIObject> outList, Action callback) {
		UITransitions.FadeOut(buttonContainer.gameObject, () => {
			HideMenuItems(outList);
		});

		float height = 1f;
		
		Go.to(logoBar.rectTransform, .3f, new GoTweenConfig()
			.vector2Prop ("anchoredPosition", new Vector2(0, height))
			.setEaseType (GoEaseType.QuadInOut)
			.setDelay (.15f)).setOnCompleteHandler(t => {
				if(callback != null) {
					callback();
				}
			});
	}
	
	/// <summary>
	/// Shows the list at once and tweens the logo bar to its height while the container fades in
	/// after 0.15 s. The back/exit swap and currentButtons wait for the bar tween to finish.
	/// </summary>
	void OpenMenu(List<UIObject> inList, Action callback) {
		UITransitions.FadeIn(buttonContainer.gameObject, .3f, callback, .15f, true);
		
		float height = SwitchInMenuItems(inList);
		
		Go.to(logoBar.rectTransform, .2f, new GoTweenConfig()
			.vector2Prop ("anchoredPosition", new Vector2(0, height))
			.setEaseType (GoEaseType.QuadInOut)).setOnCompleteHandler(t => {
			if(inList != mainMenuButtons) {
				UITransitions.FadeIn (returnButton.gameObject);
				UITransitions.FadeOut (exitButton.gameObject);
			}
			currentButtons = inList;
		});
	}

	/// <summary>
	/// Strictly sequential: fade out, swap lists, tween the logo bar for 0.22 s, then fade back in,
	/// so the bar never moves while buttons are visible.
	/// </summary>
	void FadeSwapMenuItems(List<UIObject> outList, List<UIObject> inList, Action callback) {
		UITransitions.FadeOut(buttonContainer.gameObject, () => {
			HideMenuItems(outList);

			float height = SwitchInMenuItems(inList);

			Go.to(logoBar.rectTransform, .22f, new GoTweenConfig()
				.vector2Prop ("anchoredPosition", new Vector2(0, height))
				.setEaseType (GoEaseType.QuadInOut)).setOnCompleteHandler(t => {
					UITransitions.FadeIn(buttonContainer.gameObject, callback, 0);
					if(inList != mainMenuButtons) {
						UITransitions.FadeIn (returnButton.gameObject);
						UITransitions.FadeOut (exitButton.gameObject);
					}
					currentButtons = inList;
				});
		});
	}

	/// <summary>
	/// The logo bar tween starts immediately, in parallel with the 0.1 s fade-out, so its height
	/// comes from CalculateLogoBarHeight because the new list has not been activated yet. Leaving
	/// the main list shows the back button and hides exit.
	/// </summary>
	void FadeSwapMenuItemsAllAtOnce(List<UIObject> outList, List<UIObject> inList, Action callback) {
		UITransitions.FadeOut(buttonContainer.gameObject, 0.1f, () => {
			HideMenuItems(outList);

			SwitchInMenuItems(inList);

			UITransitions.FadeIn(buttonContainer.gameObject, callback, 0);
			if(inList != mainMenuButtons) {
				UITransitions.FadeIn (returnButton.gameObject);
				UITransitions.FadeOut (exitButton.gameObject);
			}
			currentButtons = inList;
		}, 0, true);

		float height = CalculateLogoBarHeight(inList);
		Go.to(logoBar.rectTransform, .22f, new GoTweenConfig()
			.vector2Prop ("anchoredPosition", new Vector2(0, height))
			.setEaseType (GoEaseType.QuadInOut));
	}
	
	/// <summary>
	/// Returns the same value SwitchInMenuItems returns for the same list, without activating
	/// anything: sum plus Count equals sum plus (Count − 1) plus 1.
	/// </summary>
	float CalculateLogoBarHeight(List<UIObject> list) {
		float logoBarHeight = 0f;
		foreach(UIObject button in list) {
			logoBarHeight += Mathf.RoundToInt(UIKit.ScaleYDimension(ButtonHeight));
		}
		
		logoBarHeight += list.Count; // padding between buttons
		return logoBarHeight;
	}

	/// <summary>
	/// Title and notes are always taken in English, with the version in front of the title.
	/// </summary>
	public void ShowUpdateNotes() {
		OpenStyle(StyleSheet.Global);
		OpenStyle(StyleSheet.MainMenu);
		OpenStyle(StyleSheet.ConfirmationDialog);
		ConfirmationDialog updateDialog;
		SingletonPrefab<Backbone>.instance.mainMenu.Add<ConfirmationDialog>(out updateDialog)
			.Alignment(TextAlignmentOptions.Left)
			.Title (Parameters.values.version + " - " + SS.GetForLanguage("updateNotesTitle", "en"))
			.Text (SS.GetForLanguage("updateNotes", "en"))
			.FlatTextButton (SS.Get("letsgo"))
			.WidthAndHeight(800, 550)
		.Finish ();
		
		CloseStyle ();
		CloseStyle ();
		CloseStyle ();

		UITransitions.FadeIn (updateDialog.gameObject);
	}


	/// <summary>
	/// Shows a dialog only when a DLC error message is returned; a null message means no dialog.
	/// </summary>
	public void ShowDLCErrorsIfAny() {
		string errorMessage = ModInfo.GetDLCErrorMessageIfAny();
		if(errorMessage != null) {
			OpenStyle(StyleSheet.Global);
			OpenStyle(StyleSheet.MainMenu);
			OpenStyle(StyleSheet.ConfirmationDialog);
			ConfirmationDialog updateDialog;
			SingletonPrefab<Backbone>.instance.mainMenu.Add<ConfirmationDialog>(out updateDialog)
				.Alignment(TextAlignmentOptions.Left)
				.Title (SS.Get("dlcLoadedWithErrors.title"))
				.Text (SS.Get("dlcLoadedWithErrors", errorMessage))
				.FlatTextButton (SS.Get("ok"))
				.WidthAndHeight(550, 310)
			.Finish ();
			
			CloseStyle ();
			CloseStyle ();
			CloseStyle ();

			UITransitions.FadeIn (updateDialog.gameObject);
		}
	}
	
	/// <summary>
	/// &amp;&amp; skips the load when no autosave file exists; otherwise the whole autosave is
	/// loaded just to check that its DLC are installed.
	/// </summary>
	bool IsAutosaveValid() {
		return File.Exists(Model.GetSaveName("autosave")) && Model.Load("autosave").AreDLCInstalledForLoad();
	}
}
