using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The build window's list of things to place, beside its category buttons. A category (a key of
/// Parameters' tagCategories, such as "tanks") shows a toggle at the top for each of its menu tags
/// that has something unlocked, and the unlocked specs of the chosen tag below (specs carry their
/// category and tag as menuButton and menuTag). In search mode a text field replaces the toggles
/// and the list shows the unlocked specs that match it (SpecSearch). Clicking a spec picks it up
/// for the place tool (a paint, for the paint tool); a right click on a paint makes it the default.
///
/// The specs are chosen on the model thread and the buttons are made a few a frame by the
/// coroutine Refresh, which the build window runs (one at a time).
/// </summary>
public class PlaceButtonGrid : LayoutPanel {
    const int ButtonsPerFrame = 6;
    const float PanelWidth = 600f;
    const string ColdwaterTag = "coldwater";

    Layout topToggleLayout;
    ToggleGroup topToggleGroup;
    ObjectPoolContainer togglePool;
    ObjectPoolContainer buttonPool;
    InputWrapper searchInput;
    ScrollViewWrapperPanel scrollView;
    GridLayoutWrapper grid;
    readonly List<FlatTextToggleButton> currentToggles = new List<FlatTextToggleButton>();
    readonly List<string> currentTags = new List<string>();
    readonly List<ObjectInfoButton> currentButtons = new List<ObjectInfoButton>();
    readonly Dictionary<string, string> lastTagByCategory = new Dictionary<string, string>();
    readonly SpecSearch specSearch = new SpecSearch();

    string currentCategory;
    string currentTag;
    bool searchMode;
    string lastSearch = string.Empty;
    bool settingToggles;

    public override void CreateUI() {
        base.CreateUI();
        Vertical().DisableChildForceExpandHeight().Spacing(1);
        Anchor(UIAnchor.TopLeft, false).Pivot(UIAnchor.TopLeft);
        FixedWidth(ScaleXDimension(PanelWidth));
        Add(out togglePool).SetCreateMethod(CreateToggle).Finish();
        Add(out buttonPool).SetCreateMethod(CreateButton).Finish();

        Add(out topToggleLayout).Horizontal().Spacing(1).DisableChildForceExpandWidth().Height(40f, false).Finish();
        topToggleGroup = topToggleLayout.gameObject.AddComponent<ToggleGroup>();
        topToggleGroup.allowSwitchOff = false;

        Add(out searchInput).OnFinished(OnSearchFinished).Alignment(TextAlignmentOptions.MidlineLeft).Height(40f, false).Finish();
        searchInput.gameObject.SetActive(false);

        Add(out scrollView).AddScrollBar(12).Height(760f, false).Finish();
        Add(out grid).Contraint(GridLayoutGroup.Constraint.FixedColumnCount, 2).CellSize(290f, 150f).Finish();
        scrollView.SetScrollableArea(grid.rectTransform);
        grid.contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
    }

    public override void Style() {
        base.Style();
    }

    FlatTextToggleButton CreateToggle() {
        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.WindowTabs);
        FlatTextToggleButton toggle;
        topToggleLayout.Add(out toggle).SetToggleGroup(topToggleGroup).Height(40f, false).Finish();
        CloseStyle();
        CloseStyle();
        toggle.OnValueChanged(on => {
            if (on && !settingToggles) {
                int i = currentToggles.IndexOf(toggle);
                if (i >= 0) {
                    SelectTag(currentTags[i]);
                }
            }
        });
        return toggle;
    }

    ObjectInfoButton CreateButton() {
        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.ObjectButton);
        ObjectInfoButton button;
        grid.Add(out button).SetMaskable().Finish();
        CloseStyle();
        CloseStyle();
        button.OnClick(() => SelectSpec(button.spec));
        button.OnRightClick(() => SetDefaultPaint(button.spec));
        return button;
    }

    // The build window that the grid was added to.
    BuildWindow buildWindow {
        get {
            var window = parentObject as BuildWindow;
            if (window == null && Backbone.instance.gameUI != null) {
                window = Backbone.instance.gameUI.buildWindow;
            }
            return window;
        }
    }

    internal bool IsOpen() {
        return gameObject.activeSelf;
    }

    internal bool IsSearchMode() {
        return searchMode;
    }

    /// <summary>
    /// In search mode the search field replaces the tag toggles; the list is refreshed by whoever
    /// switched (the build window) or as the search text changes.
    /// </summary>
    internal void SwitchToSearch(bool on) {
        searchMode = on;
        topToggleLayout.gameObject.SetActive(!on);
        searchInput.gameObject.SetActive(on);
        if (on) {
            lastSearch = string.Empty;
            searchInput.Text(string.Empty);
            searchInput.Select();
        }
    }

    /// <summary>
    /// Shows a category: its tag toggles, with the tag chosen last time in it (or the first one)
    /// on, and that tag's specs.
    /// </summary>
    internal void SetUpCategories(string category, bool refresh) {
        currentCategory = category;
        string tag;
        lastTagByCategory.TryGetValue(category, out tag);
        currentTag = tag;
        MakeTopToggles(true, refresh);
    }

    /// <summary>
    /// Remakes the tag toggles of the current category when the tags with unlocked specs have
    /// changed (or always, with force), keeping the chosen tag if it is still there.
    /// </summary>
    internal void CreateTopTogglesIfReq(bool force) {
        MakeTopToggles(force, true);
    }

    void MakeTopToggles(bool force, bool refresh) {
        string category = currentCategory;
        if (category == null) {
            return;
        }
        ModelThread.Do(() => {
            List<string> tags = GetTagsWithSpecs(category);
            RenderThread.Do(() => {
                if (category != currentCategory) {
                    return;
                }
                if (!force && tags.Count == currentTags.Count && tags.TrueForAll(currentTags.Contains)) {
                    return;
                }
                SetToggles(tags);
                if (refresh) {
                    RefreshLater();
                }
            });
        });
    }

    void SetToggles(List<string> tags) {
        settingToggles = true;
        foreach (FlatTextToggleButton t in currentToggles) {
            togglePool.ReturnToPool(t);
        }
        currentToggles.Clear();
        currentTags.Clear();
        if (tags.Count > 0 && (currentTag == null || !tags.Contains(currentTag))) {
            currentTag = tags[0];
        }
        foreach (string tag in tags) {
            FlatTextToggleButton toggle = togglePool.GetInstance<FlatTextToggleButton>();
            toggle.rectTransform.SetParent(topToggleLayout.rectTransform, false);
            toggle.rectTransform.SetAsLastSibling();
            toggle.Text(SS.Get(tag));
            currentToggles.Add(toggle);
            currentTags.Add(tag);
        }
        for (int i = 0; i < currentTags.Count; i++) {
            currentToggles[i].isOn = currentTags[i] == currentTag;
        }
        settingToggles = false;
    }

    void SelectTag(string tag) {
        if (tag == currentTag) {
            return;
        }
        currentTag = tag;
        if (currentCategory != null) {
            lastTagByCategory[currentCategory] = tag;
        }
        RefreshLater();
    }

    // Runs Refresh on the build window, in place of a refresh still running.
    void RefreshLater() {
        BuildWindow window = buildWindow;
        if (window != null && window.gameObject.activeInHierarchy) {
            window.ReplaceAnyRunningCoroutineWith(Refresh());
        }
    }

    /// <summary>
    /// Remakes the list for what is shown now (the chosen tag, or the search), a few buttons a
    /// frame. Run by the build window.
    /// </summary>
    public IEnumerator Refresh() {
        string category = currentCategory, tag = currentTag;
        string search = searchMode ? lastSearch : null;
        List<ObjectSpec> specs = null;
        ModelThread.Do(() => {
            specs = search != null ? GetSearchedSpecs(search) : GetSpecs(category, tag);
        });
        while (specs == null) {
            yield return null;
        }
        ReturnButtonsToPool();
        int made = 0;
        foreach (ObjectSpec spec in specs) {
            ObjectInfoButton button = buttonPool.GetInstance<ObjectInfoButton>();
            button.rectTransform.SetParent(grid.rectTransform, false);
            button.rectTransform.SetAsLastSibling();
            button.Spec(spec, false, true, true, true);
            currentButtons.Add(button);
            if (++made % ButtonsPerFrame == 0) {
                yield return null;
            }
        }
        scrollView.ScrollToTop();
        BuildWindow window = buildWindow;
        if (window != null) {
            window.SetCoroutineToNull();
        }
    }

    /// <summary>
    /// What can be placed has changed (research, a scenario's step): the toggles and the list are
    /// made again if the grid shows.
    /// </summary>
    internal void RefreshPlaceButtons() {
        if (!gameObject.activeInHierarchy) {
            return;
        }
        if (searchMode) {
            RefreshLater();
        }
        else {
            // Refreshes the list whether or not the toggles change.
            MakeTopToggles(true, true);
        }
    }

    internal void UpdateOnRankUp() {
        RefreshPlaceButtons();
    }

    void ReturnButtonsToPool() {
        foreach (ObjectInfoButton b in currentButtons) {
            buttonPool.ReturnToPool(b);
        }
        currentButtons.Clear();
    }

    void SelectSpec(ObjectSpec spec) {
        if (spec == null) {
            return;
        }
        PlaceTool.instance.SetSpec(spec);
    }

    // A right click on a paint makes its theme the one that new paintable objects get; the
    // buttons are made again to show which paint is the default.
    void SetDefaultPaint(ObjectSpec spec) {
        if (spec == null || spec.paint == null) {
            return;
        }
        string theme = spec.paint.theme;
        ModelThread.Do(() => {
            ModelThread.model.defaultTheme = theme;
            RenderThread.Do(RefreshLater);
        });
    }

    void OnSearchFinished(string text) {
        SearchChanged(text);
    }

    void Update() {
        if (searchMode && searchInput.gameObject.activeInHierarchy) {
            SearchChanged(searchInput.GetText());
        }
    }

    void SearchChanged(string text) {
        text = (text ?? string.Empty).Trim().ToLowerInvariant();
        if (text == lastSearch) {
            return;
        }
        lastSearch = text;
        RefreshLater();
    }

    #region Model thread
    // Whether the spec can be placed in this game now.
    static bool IsPlaceable(Model model, ObjectSpec spec) {
        if (spec.dlcTag != null && !model.IsDLCPresent(spec.dlcTag)) {
            return false;
        }
        return spec.unlockable == null || model.playerData.unlockableManager.IsUnlocked(spec);
    }

    static bool IsColdwater(ObjectSpec spec) {
        return spec.animal != null && spec.CheckStats(s => s.isColdwater != null);
    }

    static bool ShowColdwaterToggle() {
        // The interface option is on (0) unless turned off (-1).
        return GlobalSave.instance.GetGenericSetting("coldwaterToggleSetting", 0) == 0;
    }

    // The category's tags, in the order Parameters gives them, that have a placeable spec; and
    // the coldwater filter where the category has coldwater animals and the option is on.
    static List<string> GetTagsWithSpecs(string category) {
        var tags = new List<string>();
        Model model = ModelThread.model;
        string[] categoryTags;
        if (model == null || Parameters.values.tagCategories == null || !Parameters.values.tagCategories.TryGetValue(category, out categoryTags)) {
            return tags;
        }
        var used = new HashSet<string>();
        bool coldwater = false;
        foreach (ObjectSpec spec in Backbone.instance.store.allObjectSpecs.Values) {
            if (spec.menuButton == category && spec.GetMenuTag() != null && IsPlaceable(model, spec)) {
                used.Add(spec.GetMenuTag());
                coldwater |= IsColdwater(spec);
            }
        }
        foreach (string tag in categoryTags) {
            if (used.Contains(tag)) {
                tags.Add(tag);
            }
        }
        if (coldwater && ShowColdwaterToggle()) {
            tags.Add(ColdwaterTag);
        }
        return tags;
    }

    static List<ObjectSpec> GetSpecs(string category, string tag) {
        var specs = new List<ObjectSpec>();
        Model model = ModelThread.model;
        if (model == null || category == null || tag == null) {
            return specs;
        }
        foreach (ObjectSpec spec in Backbone.instance.store.allObjectSpecs.Values) {
            if (spec.menuButton != category || !IsPlaceable(model, spec)) {
                continue;
            }
            if (tag == ColdwaterTag ? IsColdwater(spec) : spec.GetMenuTag() == tag) {
                specs.Add(spec);
            }
        }
        Sort(specs);
        return specs;
    }

    List<ObjectSpec> GetSearchedSpecs(string search) {
        var specs = new List<ObjectSpec>();
        Model model = ModelThread.model;
        if (model == null || search.Length == 0) {
            return specs;
        }
        foreach (ObjectSpec spec in specSearch.Search(search)) {
            if (IsPlaceable(model, spec)) {
                specs.Add(spec);
            }
        }
        Sort(specs);
        return specs;
    }

    // Cheapest research first (the order they are found in), then by id.
    static void Sort(List<ObjectSpec> specs) {
        specs.Sort((a, b) => {
            int la = a.unlockable != null ? a.unlockable.availableLevel : 0;
            int lb = b.unlockable != null ? b.unlockable.availableLevel : 0;
            int c = la.CompareTo(lb);
            return c != 0 ? c : string.CompareOrdinal(a.id, b.id);
        });
    }
    #endregion
}
