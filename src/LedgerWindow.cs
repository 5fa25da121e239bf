/*
 * Builds the ledger window: a title bar, tank and animal tab toggles, and all and problems filter
 * toggles, with a breeding filter when the breeder DLC is installed. A LedgerTable sits below the
 * toggles. Each toggle handler passes its tab or filter number to the table. Dismissing closes the
 * window through the shared window manager.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class LedgerWindow : LayoutPanel, IWindow
{
	/// <summary>
	/// These numbers match the tab and filter values LedgerTable tests; the handlers below pass the
	/// same values as literals.
	/// </summary>
	public const int TankTab = 0;

	public const int AnimalTab = 1;

	public const int AllFilter = 0;

	public const int ProblemFilter = 1;

	public const int BreedingFilter = 2;

	private ToggleGroup tabGroup;

	private FlatTextToggleButton tankToggle;

	private FlatTextToggleButton animalToggle;

	private Layout criteriaLayout;

	private ToggleGroup filterGroup;

	private FlatTextToggleButton allToggle;

	private FlatTextToggleButton problemsToggle;

	private FlatTextToggleButton breedingToggle;

	private LedgerTable table;

	public override void CreateUI()
	{
		base.CreateUI();
		Anchor(UIAnchor.Centre).Pivot(UIAnchor.Centre).ScaleBy(UIKit.ScaleType.ScreenHeight)
			.Vertical()
			.Spacing(1)
			.DisableChildForceExpandHeight()
			.DisableChildForceExpandWidth()
			.Width(500f)
			.Height(833f)
			.OpenStyle(StyleSheet.WindowTopLine)
			.Add<BackgroundImage>()
			.FixedHeight(2f)
			.Anchor(UIAnchor.TopLeft, middleOfRect: false)
			.Finish()
			.CloseStyle()
			.OpenStyle(StyleSheet.TitleBar)
			.Add<TitleBar>()
			.Text(SS.Get("ledgerWindowTitle"))
			.OnDismiss(Dismiss)
			.Height(55f)
			.Finish()
			.CloseStyle()
			.OpenStyle(StyleSheet.LedgerToggles)
			.Add<Layout>()
			.Horizontal()
			.Spacing(1)
			.Height(40f)
			.FlexibleHeight(0f)
			.AddComponent<ToggleGroup>(out tabGroup)
			.Add<FlatTextToggleButton>(out tankToggle)
			.Text(SS.Get("ledgerTankTab"))
			.SetToggleGroup(tabGroup)
			.OnToggleSelected(SwitchToTanks)
			.FlexibleWidth(1f)
			.Finish()
			.Add(out animalToggle)
			.Text(SS.Get("ledgerAnimalTab"))
			.SetToggleGroup(tabGroup)
			.OnToggleSelected(SwitchToAnimals)
			.FlexibleWidth(1f)
			.Finish()
			.Finish()
			.Add<Layout>(out criteriaLayout)
			.Horizontal()
			.Spacing(1)
			.Height(40f)
			.FlexibleHeight(0f)
			.AddComponent<ToggleGroup>(out filterGroup)
			.Add<FlatTextToggleButton>(out allToggle)
			.Text(SS.Get("ledgerAllFilter"))
			.SetToggleGroup(filterGroup)
			.OnToggleSelected(SetFilterAll)
			.FlexibleWidth(1f)
			.Finish()
			.Add(out problemsToggle)
			.Text(SS.Get("ledgerProblemsFilter"))
			.SetToggleGroup(filterGroup)
			.OnToggleSelected(SetFilterProblems)
			.FlexibleWidth(1f)
			.Finish()
			.Finish()
			.CloseStyle()
			.Add<LedgerTable>(out table)
			.FlexibleHeight(1f)
			.Finish()
			.Finish();
		// The breeding toggle is appended to the existing filter row after the main chain; without
		// the DLC breedingToggle stays null, which OnOpen checks.
		if (ModInfo.IsBreederDLCInstalled())
        {
			OpenStyle(StyleSheet.LedgerToggles);
			criteriaLayout
			.Add(out breedingToggle)
			.Text(SS.Get("ledgerBreedingFilter"))
			.SetToggleGroup(filterGroup)
			.OnToggleSelected(SetFilterBreeding)
			.FlexibleWidth(1f)
			.Finish();
			CloseStyle();
		}
		// With switch-off disabled each group keeps one toggle on. Turning on tanks and all
		// selects 0 and 0, the same as the table's initial field values.
		tabGroup.allowSwitchOff = false;
		filterGroup.allowSwitchOff = false;
		tankToggle.isOn = true;
		allToggle.isOn = true;
	}

	public override void Style()
	{
		OpenStyle(StyleSheet.LedgerWindowStyle);
		base.Style();
		CloseStyle();
	}

	private void SwitchToTanks()
	{
		table.SetTab(0);
	}

	private void SwitchToAnimals()
	{
		table.SetTab(1);
	}

	private void SetFilterAll()
	{
		table.SetFilter(0);
	}

	private void SetFilterProblems()
	{
		table.SetFilter(1);
	}

	private void SetFilterBreeding()
	{
		table.SetFilter(2);
	}

	public override void Dismiss()
	{
		SingletonPrefab<Backbone>.instance.gameUI.windowManager.DismissSingleWindow(this);
	}

	public bool dismissable => true;

	public bool immobile => false;

	public void UpdateValues()
	{
	}

	public void PostDismiss()
	{
	}

	public void OnOpen()
	{
		// Even with the DLC, the breeding filter shows only when the model reports breeding
		// present.
		if (breedingToggle != null)
        {
			breedingToggle.gameObject.SetActive(ModelThread.model.IsBreedingPresent());
		}
		SingletonPrefab<Backbone>.instance.PlaySound("click_staff_button");
	}
}
