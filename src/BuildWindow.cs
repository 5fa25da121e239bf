/*
 * Builds the build menu: a row of seven construction tool toggles, a column with a search button
 * and six object-category buttons, and a grid of placeable objects to the right. All of these
 * share one toggle group. Each tool toggle's callback sets or clears the current mouse tool on the
 * Backbone control through SetToolOnOff. The search and category callbacks fade the grid in or out
 * and tell it what to show. The window remembers the last category opened and tracks one grid
 * coroutine, so reopening the same category refreshes the grid instead of rebuilding it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class BuildWindow: UIObject
{
	public ToggleGroup toolGroup;
  
  public FlatImageToggleButton deleteTool;
  public FlatImageToggleButton moveTool;
  public FlatImageToggleButton expandTool;

  public FlatImageToggleButton fillInTool;
  public FlatImageToggleButton wallTool;
  public FlatImageToggleButton platformTool;
  public FlatImageToggleButton stairsTool;
	public FlatImageToggleButton searchButton;

  private FlatImageToggleButton tankButton;
  private FlatImageToggleButton equipmentButton;
  private FlatImageToggleButton scenaryButton;
  private FlatImageToggleButton livestockButton;
  private FlatImageToggleButton layoutButton;
  private FlatImageToggleButton staffButton;

  public PlaceButtonGrid placeButtonGrid;
  public Layout placeButtonLayout;

  public string lastSelectedButton;

	public IEnumerator setUpCategoriesCoroutine;

  public override void CreateUI()
	{
		ScaleBy (UIKit.ScaleType.ScreenHeight);

		// Every button below joins this group, so selecting one turns the others off. Allowing
		// switch-off lets the group rest with nothing selected, which DeselectAllTools relies on.
		toolGroup = gameObject.AddComponent <ToggleGroup> ();
		toolGroup.allowSwitchOff = true;
		
		OpenStyle (StyleSheet.BuildWindow);
		
		// Sizes line up: two 71-wide tool toggles plus 1 spacing make 143, the width of the search
		// and category buttons. The grid's X of 143 puts it just right of that column, and its Y
		// of -71 matches the 70-high tool row plus 1 spacing.
		Anchor (UIAnchor.TopLeft)
			.X (30)
			.Y (-30)
			.Add <Layout> ()
				.Vertical ()
				.Spacing (1)
				.DisableChildForceExpandWidth ()
				.DisableControlChildWidth ()
				
				.Add <Layout> ()
					.Horizontal ()
					.Spacing (1)
					.Height (70)

					.Add <FlatImageToggleButton> (out deleteTool)
						.SetToggleGroup (toolGroup)
						.OnValueChanged ((bool isOn) => { SelectDeleteTool (isOn); })
						.Image ("bulldozer", 0.55f)
            .Tooltip ("deleteButtonTooltip", SingletonPrefab<Backbone>.instance.control.GetTranslatedHotkeyFor (Control.Key.DELETE))
            .Width (71)
            .Finish ()

					.Add <FlatImageToggleButton> (out moveTool)
            .SetToggleGroup (toolGroup)
            .OnValueChanged ((bool isOn) => { SelectMoveTool (isOn); })
            .Image ("move_icon", 0.55f)
            .Tooltip ("moveButtonTooltip", SingletonPrefab<Backbone>.instance.control.GetTranslatedHotkeyFor (Control.Key.MOVE))
            .Width (71)
            .Finish ()

					.Add <FlatImageToggleButton> (out expandTool)
						.SetToggleGroup (toolGroup)
						.OnValueChanged ((bool isOn) => { SelectCarveTool (isOn); })
						.Image ("tiles", 0.42f)
            .Tooltip ("expandTooltip", SingletonPrefab<Backbone>.instance.control.GetTranslatedHotkeyFor (Control.Key.EXPAND))
            .Width (71)
            .Finish ()

					.Add <FlatImageToggleButton> (out fillInTool)
						.SetToggleGroup (toolGroup)
						.OnValueChanged ((bool isOn) => { SelectFillInTool (isOn); })
						.Image ("tilesRemove", 0.42f)
						.Tooltip ("fillInTooltip", SingletonPrefab<Backbone>.instance.control.GetTranslatedHotkeyFor (Control.Key.FILL_IN))
            .Width (71)
            .Finish ()

					.Add <FlatImageToggleButton> (out wallTool)
						.SetToggleGroup (toolGroup)
						.OnValueChanged ((bool isOn) => { SelectWallTool (isOn); })
						.Image ("walls", 0.42f)
						.Tooltip ("wallsTooltip", SingletonPrefab<Backbone>.instance.control.GetTranslatedHotkeyFor (Control.Key.WALLS))
            .Width (71)
            .Finish ()

					.Add <FlatImageToggleButton> (out platformTool)
						.SetToggleGroup (toolGroup)
						.OnValueChanged ((bool isOn) => { SelectPlatformTool (isOn); })
						.Image ("platforms", 0.25f)
						.Tooltip ("platformsTooltip", SingletonPrefab<Backbone>.instance.control.GetTranslatedHotkeyFor (Control.Key.PLATFORMS))
            .Width (71)
            .Finish ()

					.Add <FlatImageToggleButton> (out stairsTool)
						.SetToggleGroup (toolGroup)
						.OnValueChanged ((bool isOn) => { SelectStairsTool (isOn); })
						.Image ("stairs", 0.25f)
						.Tooltip ("stairsTooltip", SingletonPrefab<Backbone>.instance.control.GetTranslatedHotkeyFor (Control.Key.STAIRS))
						.Width (71)
						.Finish ()
          .Finish ()

				.Add <Layout> (out placeButtonLayout)
					.Vertical ()
					.Spacing (1)
					.DisableChildForceExpandWidth ()
					.Add <FlatImageToggleButton> (out searchButton)
            .SetToggleGroup (toolGroup)
            .OnValueChanged ((bool isOn) => { SelectSearchTool (isOn); })
            .Image ("search", 0.55f)
            .Tooltip ("searchButtonTooltip", SingletonPrefab<Backbone>.instance.control.GetTranslatedHotkeyFor (Control.Key.BUILD_MENU_SEARCH))
            .Width (143)
						.Height(35)
						.Finish ()
					.Add <FlatImageToggleButton> (out tankButton)
            .SetToggleGroup (toolGroup)
            .OnValueChanged ((bool isOn) => { SelectPlaceTool (isOn, tankButton,"tanks"); })
            .AddPlus ()
            .Image ("tanks", 0.42f)
            .Width (143)
            .Height (137)
            .SoundId ("build_menu_tanks")
            .Finish ()
          .Add <FlatImageToggleButton> (out equipmentButton)
            .SetToggleGroup (toolGroup)
            .OnValueChanged ((bool isOn) => { SelectPlaceTool (isOn, equipmentButton, "equipment"); })
            .Image ("equipment", 0.42f).AddPlus ()
            .Width (143)
            .Height (137)
            .SoundId ("build_menu_equipment")
            .Finish ()
          .Add <FlatImageToggleButton> (out livestockButton)
            .SetToggleGroup (toolGroup)
            .OnValueChanged ((bool isOn) => { SelectPlaceTool (isOn, livestockButton, "livestock"); })
            .Image ("livestock", 0.42f).AddPlus ()
            .Width (143)
            .Height (137)
            .SoundId ("build_menu_livestock")
            .Finish ()
          .Add <FlatImageToggleButton> (out scenaryButton)
            .SetToggleGroup (toolGroup)
            .OnValueChanged ((bool isOn) => { SelectPlaceTool (isOn, scenaryButton, "scenery"); })
            .Image ("scenary", 0.42f).AddPlus ()
            .Width (143)
            .Height (137)
            .SoundId ("build_menu_scenery")
            .Finish ()
					.Add <FlatImageToggleButton> (out staffButton)
            .SetToggleGroup (toolGroup)
            .OnValueChanged ((bool isOn) => { SelectPlaceTool (isOn, staffButton, "staffObjects"); })
            .Image ("tools", 0.42f).AddPlus ()
            .Width (143)
            .Height (137)
            .SoundId ("build_menu_equipment")
            .Finish ()
          .Add <FlatImageToggleButton> (out layoutButton)
            .SetToggleGroup (toolGroup)
            .OnValueChanged ((bool isOn) => { SelectPlaceTool (isOn, layoutButton, "facilities"); })
            .Image ("facilities", 0.73f).AddPlus ()
            .Width (143)
            .Height (137)
            .SoundId ("build_menu_facilities")
            .Finish ()
					.Finish()
				.Finish ()
		
			.Add<PlaceButtonGrid> (out placeButtonGrid)
				.X(143)
				.Y(-71)
			.Finish ()
				
				.CloseStyle ();
		
		// The grid starts hidden; SelectPlaceTool activates it the first time a category is
		// chosen.
		placeButtonGrid.gameObject.SetActive(false);
	}

	internal bool IsOpen ()
	{
		// Uses the grid's own open state, which Update checks before letting Escape close the
		// menu.
		return placeButtonGrid.IsOpen ();
	}

	public override void Style()
	{
	}
		
	private void Update()
	{
		// Escape acts only while the grid is open, and closes it by turning every toggle off,
		// which runs each toggle's off callback.
		if ((Input.GetKeyDown(KeyCode.Escape)) && (IsOpen ())) {
			DeselectAllTools ();
		}
	}

	/// <summary>
	/// Keeps one coroutine started through here: the previous one is stopped before the new one is
	/// stored and started. The field is not cleared when a coroutine ends on its own.
	/// </summary>
	internal void ReplaceAnyRunningCoroutineWith (IEnumerator newCoroutine)
	{
		if (setUpCategoriesCoroutine != null) {
			StopCoroutine(setUpCategoriesCoroutine);
		}
		setUpCategoriesCoroutine = newCoroutine;
		StartCoroutine (newCoroutine);
	}

	/// <summary>
	/// Clears the record without stopping anything. SelectPlaceTool refreshes a reselected category
	/// only while this field is null, so if it stays set after a coroutine ends, reselecting that
	/// category shows the grid without a refresh.
	/// </summary>
	internal void SetCoroutineToNull ()
	{
		setUpCategoriesCoroutine = null;
	}

  private void SelectDeleteTool(bool isOn)
  {
    SetToolOnOff(DeleteTool.instance, isOn);
  }

  private void SelectMoveTool(bool isOn)
  {
    SetToolOnOff(MoveTool.instance, isOn);
  }

  private void SelectCarveTool(bool isOn)
  {
		// Expanding needs a loaded model whose game parameters do not fix the floor space.
		// Otherwise a notification is shown and every toggle is turned off, so this one does not
		// stay selected with no tool behind it.
		if (ModelThread.model != null && !ModelThread.model.gameParameters.fixedFloorspace) {
			SetToolOnOff (CarveTool.instance, isOn);
		} else {
			SingletonPrefab<Backbone>.instance.gameUI.notificationBox.SetNotification (SS.Get ("expandFillInDisabled"));
			DeselectAllTools ();
		}
  }

  private void SelectFillInTool(bool isOn)
  {
		// Same floor-space check as the carve tool; this toggle drives WallTool.instance, while
		// the walls button drives PartitionTool.
		if (ModelThread.model != null && !ModelThread.model.gameParameters.fixedFloorspace) {
    		SetToolOnOff (WallTool.instance, isOn);
		} else {
			SingletonPrefab<Backbone>.instance.gameUI.notificationBox.SetNotification (SS.Get ("expandFillInDisabled"));
			DeselectAllTools ();
		}
  }

  private void SelectWallTool(bool isOn)
  {
    SetToolOnOff(PartitionTool.instance, isOn);
  }

  private void SelectPlatformTool(bool isOn)
  {
    SetToolOnOff(PlatformTool.instance, isOn);
  }

  private void SelectStairsTool(bool isOn)
  {
    SetToolOnOff(StairsTool.instance, isOn);
  }

  private void SelectPaintTool(bool isOn)
  {
    SetToolOnOff(PaintTool.instance, isOn);
  }

  private void SelectRemoveTileTool(bool isOn)
  {
    SetToolOnOff(WallTool.instance, isOn);
  }

  private void SelectPlaceTool(bool isOn, FlatImageToggleButton button, string buttonName)
  {
    if (isOn)
    {
			// While browsing categories the current tool is set to NoTool, and the grid is taken
			// out of search view.
			SingletonPrefab<Backbone>.instance.control.currentTool = NoTool.instance;
			placeButtonGrid.SwitchToSearch (false);
			// First click on tanks: lastSelectedButton is null, so categories for "tanks" are set
			// up and the grid is activated. Clicking tanks again later matches the stored name, so
			// the grid is only refreshed, and only if no coroutine is recorded.
			if (lastSelectedButton != buttonName) {
				placeButtonGrid.SetUpCategories (buttonName, true);
				placeButtonGrid.gameObject.SetActive (true);
			} else if (setUpCategoriesCoroutine == null) {
				ReplaceAnyRunningCoroutineWith (placeButtonGrid.Refresh ());
			}
			UITransitions.FadeIn (placeButtonGrid.gameObject, 0.1f);
			this.lastSelectedButton = buttonName;
    }
    else
    {
			// Turning off fades the grid out and clears PlaceTool only if it is still the current
			// tool.
			UITransitions.FadeOut(placeButtonGrid.gameObject, 0.1f);
			SetToolOnOff(PlaceTool.instance, isOn);
    }
  }

	private void SelectSearchTool(bool isOn){
		
		if(isOn){
			SingletonPrefab<Backbone>.instance.control.currentTool = NoTool.instance;
			// Search always refreshes through the tracked coroutine and clears lastSelectedButton.
			// The next category click then rebuilds its categories, even if it is the one shown
			// before the search.
			ReplaceAnyRunningCoroutineWith (placeButtonGrid.Refresh ());
			UITransitions.FadeIn (placeButtonGrid.gameObject, 0.1f);
			placeButtonGrid.SwitchToSearch (true);
			this.lastSelectedButton = null;
		}else{
			UITransitions.FadeOut(placeButtonGrid.gameObject, 0.1f);
		}

	}

  /// <summary>
  /// Turning a tool off clears the current tool only when that tool is still current, so an off
  /// event from one tool cannot undo another tool that is already selected.
  /// </summary>
  public void SetToolOnOff(MouseTool tool, bool isOn)
  {
    if (isOn)
    {
      SingletonPrefab<Backbone>.instance.control.currentTool = tool;
    }
    else
    {
      if (SingletonPrefab<Backbone>.instance.control.currentTool == tool)
      {
        SingletonPrefab<Backbone>.instance.control.currentTool = NoTool.instance;
      }
    }
  }

  public void DeselectAllTools()
  {
    // Turning all toggles off fires each one's off callback, which fades the grid and clears
    // tools. The grid is also faded out here when it is in search mode.
    toolGroup.SetAllTogglesOff ();
    if (placeButtonGrid.IsSearchMode ()) {
			UITransitions.FadeOut(placeButtonGrid.gameObject, 0.1f);
    }
  }

	internal void UpdateOnRankUp ()
	{
		placeButtonGrid.UpdateOnRankUp ();
	}
}
