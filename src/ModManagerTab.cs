/*
 * Collects the user's unsaved mod changes on the mod selection screen until the game reloads.
 * Enable and disable toggles go into pendingModStatusChanges, and a new drag order goes into
 * pendingModOrder. Each update recomputes whether SelectMod shows its reload button. Load hands
 * ReturnCheck to the main menu. If changes are pending, or the reload button was pressed,
 * ReturnCheck opens a confirmation dialog. Reload writes the changes to the mods and reloads the
 * game; cancel discards them and leaves the menu.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ModManagerTab : Layout {
	public ToggleGroup buttonGroup;
	public SelectMod selectMod;

	private ConfirmationDialog dialog;
	private Dictionary<ModInfo, bool> pendingModStatusChanges = new Dictionary<ModInfo, bool>();
	private List<ModInfo> pendingModOrder;

	public bool reloadButtonPressed;

	public override void CreateUI ()
	{
		base.CreateUI();

		this.Vertical();
		this.Offset(373f, 0, 0, 0)
			.Anchor(UIAnchor.StretchLeft);

		this.buttonGroup = this.gameObject.AddComponent<ToggleGroup>();

		Add(out selectMod).Finish();
		selectMod.gameObject.SetActive(false);
	}

	public override void Style() {
		base.Style();
	}

	public void OnTabChanged (UIObject subTab, bool value) {
		subTab.gameObject.SetActive(value);
	}

	public override void Dismiss() {
		this.selectMod.Dismiss();
	}
	
	internal void SaveAndReloadEditTab (bool forceRefresh = false) {
	}

	internal void ModStatusUpdated (ModInfo modInfo, bool value) {
		// Toggling a mod back cancels its pending change. For example, clicking mod A from off to
		// on stores A=true, and clicking again sends false, which differs, so A is removed. The
		// same value sent again changes nothing.
		if (pendingModStatusChanges.ContainsKey(modInfo)) {
			if (pendingModStatusChanges[modInfo] != value) {
				pendingModStatusChanges.Remove(modInfo);
			}
		} else {
			pendingModStatusChanges[modInfo] = value;
		}
		// The button shows while anything is pending, or whenever the reloadModsButton setting is
		// "alwaysVisible".
		selectMod.SetReloadButtonVisibility(pendingModStatusChanges.Count > 0 || pendingModOrder != null || GlobalSave.instance.GetGenericSetting<string>("reloadModsButton", "hiddenUnlessSettingsChange") == "alwaysVisible");
	}
	internal void ModLoadOrderUpdated (List<ModInfo> modInfo) {
		// This stores the list object that SelectMod passed in, so later changes SelectMod makes
		// to that list show up here too.
		pendingModOrder = modInfo;
		selectMod.SetReloadButtonVisibility(pendingModStatusChanges.Count > 0 || pendingModOrder != null || GlobalSave.instance.GetGenericSetting<string>("reloadModsButton", "hiddenUnlessSettingsChange") == "alwaysVisible");
	}

	internal void Load () {
		SingletonPrefab<Backbone>.instance.mainMenu.ReturnCheck = ReturnCheck;
	}

	private bool ReturnCheck () {
		// While a dialog is open, another one is not created.
		if (dialog != null) {
			return false;
		}
		// The flag is copied now because ReloadMods clears it as soon as ReturnClick returns,
		// which is before either dialog button can be pressed.
		bool tempReloadVar = reloadButtonPressed;
		if (pendingModStatusChanges.Count > 0 || pendingModOrder != null || reloadButtonPressed) {
			OpenStyle(StyleSheet.Global);
			OpenStyle(StyleSheet.MainMenu);
			OpenStyle(StyleSheet.ConfirmationDialog);
			SingletonPrefab<Backbone>.instance.mainMenu.Add(out dialog)
				.Title(SS.Get("gameRequiresReloading"))
				.Text(SS.Get("gameRequiresReloadingText"))
				.FlatTextButton(SS.Get("cancel"), () => {
					// When the dialog came from the reload button, cancel does nothing here and
					// the pending changes are kept.
					if (!tempReloadVar) {
						// Quit main menu and cancel changes.
						pendingModStatusChanges.Clear();
						pendingModOrder = null;
						// The check is cleared before ReturnClick so this return is not
						// intercepted again.
						SingletonPrefab<Backbone>.instance.mainMenu.ReturnCheck = null;
						SingletonPrefab<Backbone>.instance.mainMenu.ReturnClick();
					}
				} )
				.FlatTextButton(SS.Get("reload"), () => {
					CommitModStatusChanges();
					SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("reload_mods_confirm"));

					SingletonPrefab<Backbone>.instance.ReloadEntireGameWithDelay(0.3f);
				}, true)
				.Finish();
			CloseStyle();
			CloseStyle();
			CloseStyle();
			UITransitions.FadeIn(dialog.gameObject);
			// Returning false stops the return, keeping the user on this screen while the dialog
			// is open.
			return false;
		}
		return true;
	}

	void CommitModStatusChanges () {
		foreach (var kvp in pendingModStatusChanges) {
			kvp.Key.SetEnabled(kvp.Value);
		}
		if (pendingModOrder != null) {
			for (int i = 0; i < pendingModOrder.Count; i++) {
				// Load order runs in reverse: the first list entry gets the largest number. With
				// three mods, positions 0, 1 and 2 receive 3, 2 and 1.
				pendingModOrder[i].SetLoadOrder(pendingModOrder.Count - i);
			}
		}
		pendingModStatusChanges.Clear();
		pendingModOrder = null;
	}
}
