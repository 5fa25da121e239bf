using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The new game tab's list of maps to start a game from: the campaign's maps, an official
/// add-on's campaign maps or the custom maps (from mods). Each map is read on the thread pool to
/// learn its name and its place in its campaign; a campaign level is open once the level before
/// it was completed (GlobalSave's campaign progress). Clicking an open level starts a new game on
/// that map, asking first when a game is running.
/// </summary>
public class CampaignTab : LayoutPanel {
	const float RowHeight = 70f;
	const string SandboxMapName = "sandbox";

	ObjectPoolContainer rowPool;
	ScrollViewWrapperPanel scrollView;
	Layout table;
	TextWrapper title;
	TextWrapper emptyText;
	readonly List<FlatTextButton> currentRows = new List<FlatTextButton>();
	// Counts the lists asked for: a list still being read when another is asked for is dropped.
	int generation;

	class MapEntry {
		public string path;
		public string name;
		public string campaign;
		public int number;
	}

	public override void CreateUI() {
		base.CreateUI();
		Vertical();
		Anchor(UIAnchor.StretchAll);
		Add(out rowPool).SetCreateMethod(CreateRow).Finish();
		Add(out scrollView).AddScrollBar().Anchor(UIAnchor.UpperLeft).Finish();
		Add(out table).Vertical().ScaledSpacing(10).Padding(20f, 38f, 20f, 20f).Anchor(UIAnchor.UpperCenter).Finish();
		scrollView.SetScrollableArea(table.rectTransform);
		table.contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.MinSize;

		OpenStyle(StyleSheet.SaveLoadTitle);
		table.Add(out title).Alignment(TMPro.TextAlignmentOptions.Midline).Height(66f, false).Finish();
		CloseStyle();
		table.Add(out emptyText).Text(SS.Get("noMapsFound")).Alignment(TMPro.TextAlignmentOptions.Midline).Height(66f, false).Finish();
		emptyText.gameObject.SetActive(false);
	}

	public override void Style() {
		base.Style();
	}

	FlatTextButton CreateRow() {
		OpenStyle(StyleSheet.GameUI);
		OpenStyle(StyleSheet.SandboxButton);
		FlatTextButton row;
		table.Add(out row).Height(RowHeight, false).Finish();
		CloseStyle();
		CloseStyle();
		return row;
	}

	// The base game's campaign; the sandbox map has its own tab.
	public void LoadCampaignMaps() {
		var maps = new List<string>();
		foreach (string map in Backbone.instance.store.campaignMaps) {
			if (Path.GetFileNameWithoutExtension(map) != SandboxMapName) {
				maps.Add(map);
			}
		}
		Show(SS.Get("campaign"), maps);
	}

	public void LoadCustomMaps() {
		Show(SS.Get("customMaps"), new List<string>(Backbone.instance.store.customMaps));
	}

	// An official add-on keeps its maps on its ModInfo; none are listed when it isn't installed.
	public void LoadDLCMaps(string dlcTag) {
		var maps = new List<string>();
		ModInfo dlc = ModInfo.GetDLCMod(dlcTag);
		if (dlc != null && dlc.maps != null) {
			maps.AddRange(dlc.maps);
		}
		Show(SS.Get(dlcTag + "-campaign"), maps);
	}

	void Show(string heading, List<string> maps) {
		Clear();
		title.Text(heading);
		emptyText.gameObject.SetActive(maps.Count == 0);
		// The tab is often still hidden when its list is chosen, so the reading runs on Backbone.
		Backbone.instance.StartCoroutine(ReadMaps(maps, generation));
	}

	IEnumerator ReadMaps(List<string> maps, int listGeneration) {
		var jobs = new JobSet<MapEntry>();
		foreach (string path in maps) {
			string p = path;
			jobs.Add(Job<MapEntry>.Create(() => ReadMap(p)));
		}
		jobs.DoJobsOnThreadPool();
		yield return jobs.WaitUntilFinished();
		if (listGeneration != generation || this == null) {
			yield break;
		}
		var entries = new List<MapEntry>();
		foreach (MapEntry e in jobs.GetResults()) {
			if (e != null) {
				entries.Add(e);
			}
		}
		// Levels of a campaign in their order, maps outside a campaign by name after them.
		entries.Sort((a, b) => {
			int c = (a.campaign == null).CompareTo(b.campaign == null);
			if (c != 0) return c;
			c = string.CompareOrdinal(a.campaign, b.campaign);
			if (c != 0) return c;
			c = a.number.CompareTo(b.number);
			return c != 0 ? c : string.CompareOrdinal(a.name, b.name);
		});
		foreach (MapEntry e in entries) {
			AddRow(e);
		}
	}

	// Worker thread: the map's game read from its file, set up no further.
	static MapEntry ReadMap(string path) {
		try {
			Model m = Model.Load(path);
			string mapName = m.mapName ?? Path.GetFileNameWithoutExtension(path);
			var entry = new MapEntry { path = path, name = SS.Exists(mapName) ? SS.Get(mapName) : mapName };
			if (m.playerData != null && m.playerData.scenario != null) {
				entry.campaign = m.playerData.scenario.campaign;
				entry.number = m.playerData.scenario.campaignNumber;
			}
			return entry;
		}
		catch (System.Exception e) {
			Debug.LogException(new System.Exception("Error reading map " + path, e));
			return null;
		}
	}

	void AddRow(MapEntry e) {
		FlatTextButton row = rowPool.GetInstance<FlatTextButton>();
		row.rectTransform.SetParent(table.rectTransform, false);
		row.rectTransform.SetAsLastSibling();
		currentRows.Add(row);
		bool open = IsOpen(e);
		string label = e.campaign != null && e.number > 0 ? "{0}. {1}".Insert(new object[] { e.number, e.name }) : e.name;
		row.Text(open ? label : label + " " + SS.Get("lockedLevel"));
		row.ClearCallbacks();
		row.interactable = open;
		string path = e.path;
		row.OnClick(() => StartMap(path));
	}

	static bool IsOpen(MapEntry e) {
		if (e.campaign == null || e.number <= 1 || Parameters.values.cheats) {
			return true;
		}
		int done;
		GlobalSave.instance.campaignProgress.TryGetValue(e.campaign, out done);
		return e.number <= done + 1;
	}

	void StartMap(string path) {
		if (ModelThread.model != null) {
			OpenStyle(StyleSheet.Global);
			OpenStyle(StyleSheet.MainMenu);
			OpenStyle(StyleSheet.ConfirmationDialog);
			Backbone.instance.mainMenu.Add(out ConfirmationDialog dialog)
				.Title(SS.Get("newGame"))
				.Text(SS.Get("newGameConfirmation"))
				.FlatTextButton(SS.Get("cancel"))
				.FlatTextButton(SS.Get("newGameConfirmationButton"), () => LoadMap(path), true)
			.Finish();
			CloseStyle();
			CloseStyle();
			CloseStyle();
			UITransitions.FadeIn(dialog.gameObject);
		}
		else {
			LoadMap(path);
		}
	}

	static void LoadMap(string path) {
		Backbone.instance.PlaySound("click_level_item");
		Backbone.instance.Load(path, true);
	}

	void Clear() {
		generation++;
		foreach (FlatTextButton row in currentRows) {
			rowPool.ReturnToPool(row);
		}
		currentRows.Clear();
	}

	public override void Dismiss() {
		Clear();
	}
}
