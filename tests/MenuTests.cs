/*
 * Runs the game to its main menu under temporary home directories and drives the menu by clicking
 * buttons fetched from private fields. Between clicks, Engine.RunUntil with a condition that never
 * holds simply lets a set number of frames pass. NewHomeWithMod lays out one mod folder under
 * Documents/My Games/GAME_NAME/Mods with its info.data, and StartAt starts the game on that home
 * and waits for the menu. SwitchTheModAndReload and StartAndPickFrenchFromAMod are multi-step
 * sequences that several tests share. The last two tests run inside a sandbox game instead: one
 * opens an object window and one reloads a level rewritten by the level editor.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The main menu's jobs beside the sandbox: custom maps, options, mods, the object window and the
// level editor.
public class MenuTests {
    /// <summary>
    /// Returns the new home directory and passes the mod's own folder out through mod.
    /// </summary>
    static string NewHomeWithMod(string modName, string info, out string mod) {
        var home = Directory.CreateTempSubdirectory("home").FullName;
        mod = Path.Combine(home, "Documents", "My Games", Backbone.GAME_NAME, "Mods", modName);
        // The info text is written as given. The callers pass "{}" or one that marks the mod
        // disabled.
        WriteFile(Path.Combine(mod, "info.data"), info);
        return home;
    }

    static void WriteFile(string path, string text) {
        // Parent folders are made first because the mod's Data and Strings folders do not exist
        // yet.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    static Backbone StartAt(string home) {
        var backbone = TestGame.Start(home);
        // Up to 2000 frames are allowed for the menu, then 60 more frames pass before the caller
        // acts.
        Assert.True(Engine.RunUntil(() => backbone.reachedMainMenu, 2000), "the main menu was not reached");
        Engine.RunUntil(() => false, 60);
        return backbone;
    }

    static void CopySandboxMapTo(string level) {
        var sandbox = Path.Combine(AppContext.BaseDirectory, "GameData", "Maps", "sandbox");
        Directory.CreateDirectory(Path.GetDirectoryName(level));
        // File.Copy throws if the target exists. The .scenario file is copied next to the .sav
        // under the same base name.
        File.Copy(sandbox + ".sav", level);
        File.Copy(sandbox + ".scenario", Path.ChangeExtension(level, ".scenario"));
    }

    [Fact]
    public void ACustomMapFromAModIsListedAndStarts() {
        var home = NewHomeWithMod("maps", "{}", out string mod);
        CopySandboxMapTo(Path.Combine(mod, "Maps", "island.sav"));
        var backbone = StartAt(home);

        TestGame.Click(TestGame.Field<UIObject>(backbone.mainMenu, "newGameButton"));
        Engine.RunUntil(() => false, 30);
        TestGame.Click(TestGame.Field<UIObject>(backbone.mainMenu, "customMaps"));
        Engine.RunUntil(() => false, 60);
        // The campaign tab's currentRows must hold exactly one row, the mod's island map.
        var rows = TestGame.Field<System.Collections.Generic.List<FlatTextButton>>(backbone.mainMenu.newGameTab.campaign, "currentRows");
        TestGame.Click(Assert.Single(rows));
        // A game is under way once gameUI exists and the new-game initialisation has finished.
        Assert.True(Engine.RunUntil(() => backbone.gameUI != null && !backbone.initialisingNewGame, 2000), "the map did not start");
        Assert.EndsWith("island.sav", ModelThread.model.fullPath);
    }

    [Fact]
    public void AChangedSettingIsReadBackOnTheNextStart() {
        var backbone = TestGame.StartToMainMenu();
        TestGame.Click(TestGame.Field<UIObject>(backbone.mainMenu, "optionsButton"));
        Engine.RunUntil(() => false, 30);
        TestGame.Click(TestGame.Field<UIObject>(backbone.mainMenu, "soundButton"));
        Engine.RunUntil(() => false, 30);
        var sound = TestGame.Field<OptionsTab>(backbone.mainMenu, "optionsTab").soundOptions;
        // The slider value is set directly rather than through a drag.
        TestGame.Field<Slider>(sound, "musicVolume").slider.value = 0.25f;
        // The settings file is written at most once a second.
        Engine.RunUntil(() => false, 120);

        // The second start uses the directory in the HOME environment variable, where the changed
        // setting should have been saved.
        backbone = StartAt(Environment.GetEnvironmentVariable("HOME"));
        sound = TestGame.Field<OptionsTab>(backbone.mainMenu, "optionsTab").soundOptions;
        Assert.Equal(0.25f, TestGame.Field<Slider>(sound, "musicVolume").slider.value);
    }

    // In the mod manager the one mod is switched on or off, and the mods are reloaded on return.
    static void SwitchTheModAndReload(Backbone backbone) {
        TestGame.Click(TestGame.Field<UIObject>(backbone.mainMenu, "modManagerButton"));
        Engine.RunUntil(() => false, 60);
        // Only items with a modInfo are mods. Single requires exactly one of them.
        var item = Assert.Single(backbone.mainMenu.modManagerTab.selectMod.GetComponentsInChildren<ModItem>(), i => TestGame.Field<ModInfo>(i, "modInfo") != null);
        TestGame.Click(TestGame.Field<CheckBox>(item, "checkBox"));
        TestGame.Click(TestGame.Field<UIObject>(backbone.mainMenu, "returnButton"));
        Engine.RunUntil(() => false, 30);
        // The confirmation button is found by its localised "reload" text.
        TestGame.ClickButton(backbone.mainMenu.GetComponentInChildren<ConfirmationDialog>(), SS.Get("reload"));
        // Seeing reachedMainMenu go false first proves a reload actually happened before it comes
        // back true.
        Assert.True(Engine.RunUntil(() => !backbone.reachedMainMenu, 300), "the game did not reload");
        Assert.True(Engine.RunUntil(() => backbone.reachedMainMenu, 2000), "the main menu did not come back");
    }

    [Fact]
    public void AModEnabledInTheModManagerIsLoadedAfterTheReload() {
        var home = NewHomeWithMod("heaters", "{\"disabled\": true}", out string mod);
        // The mod's data file defines one object spec, bigHeater, which is only loaded while the
        // mod is enabled.
        WriteFile(Path.Combine(mod, "Data", "heaters.data"), "{\"objects\": [{\"id\": \"bigHeater\", \"tags\": [\"equipment\", \"heater\"], \"chemistry\": {\"heating\": 20}, \"hosting\": {\"hostedOn\": [\"tank\"]}, \"immobile\": {}, \"map\": {\"map\": \"o\"}, \"fbx\": {\"name\": \"grey_fish\"}}]}");
        var backbone = StartAt(home);
        Assert.False(backbone.store.allObjectSpecs.ContainsKey("bigHeater"));

        SwitchTheModAndReload(backbone);
        Assert.True(backbone.store.allObjectSpecs.ContainsKey("bigHeater"));
    }

    /// <summary>
    /// The dropdown is looked up again on every call, because picking a language rebuilds the main
    /// menu.
    /// </summary>
    static DropdownWrapper LanguageDropdown(Backbone backbone) => TestGame.Field<DropdownWrapper>(TestGame.Field<OptionsTab>(backbone.mainMenu, "optionsTab").generalOptions, "languageDropdown");

    // Starts with a mod that adds French, picks French on the options page and returns to the menu.
    static Backbone StartAndPickFrenchFromAMod(out string home) {
        home = NewHomeWithMod("french", "{}", out string mod);
        // The strings file gives the languageName that the dropdown shows as the label.
        WriteFile(Path.Combine(mod, "Strings", "fr.data"), "{\"languageName\": \"Français\", \"font\": \"default\"}");
        var backbone = StartAt(home);
        TestGame.Click(TestGame.Field<UIObject>(backbone.mainMenu, "optionsButton"));
        Engine.RunUntil(() => false, 30);
        TestGame.Click(LanguageDropdown(backbone).button);
        // The old menu is kept so the rebuild can be seen as a new mainMenu object.
        var menu = backbone.mainMenu;
        TestGame.ClickButton(LanguageDropdown(backbone), "Français");
        // The language code is in the global save as soon as the dropdown choice is clicked.
        Assert.Equal("fr", GlobalSave.instance.language);
        // The menu is built again in French, on its options page.
        Assert.True(Engine.RunUntil(() => backbone.mainMenu != menu, 300), "the menu was not rebuilt");
        Engine.RunUntil(() => false, 30);
        TestGame.Click(TestGame.Field<UIObject>(backbone.mainMenu, "returnButton"));
        Engine.RunUntil(() => false, 60);
        return backbone;
    }

    // With the mod switched off the options page names English, the language the strings fall
    // back to.
    [Fact]
    public void ALanguageWhoseModIsSwitchedOffFallsBackToEnglishOnTheOptionsPage() {
        var backbone = StartAndPickFrenchFromAMod(out _);

        SwitchTheModAndReload(backbone);
        // Both the label and the saved language code fall back to English.
        Assert.Equal("English", LanguageDropdown(backbone).label.text.text);
        Assert.Equal("en", GlobalSave.instance.language);
    }

    [Fact]
    public void ALanguageFromAModIsKeptAfterQuittingAndStartingAgain() {
        var backbone = StartAndPickFrenchFromAMod(out string home);
        TestGame.Click(TestGame.Field<FlatImageButton>(backbone.mainMenu, "exitButton"));
        Engine.RunUntil(() => false, 30);
        TestGame.ClickButton(backbone.mainMenu.GetComponentInChildren<ConfirmationDialog>(), SS.Get("quit"));
        // Engine.Run returns true once the frame loop has ended within 600 frames.
        Assert.True(Engine.Run(600), "the frame loop did not end");

        // The same home directory is used again, so the saved language and the mod are both read
        // back.
        backbone = StartAt(home);
        Assert.Equal("fr", GlobalSave.instance.language);
        Assert.Equal("Français", LanguageDropdown(backbone).label.text.text);
    }

    [Fact]
    public void AClickOnATankOpensItsWindowWithItsContents() {
        var backbone = TestGame.StartSandbox();
        TestGame.Place(backbone, "tank_2_2", new Coord(2, 2));
        TestGame.Place(backbone, "filter", new Coord(2, 2));

        // The current tool is set to NoTool so the mouse-down selects the object instead of
        // building.
        backbone.control.currentTool = NoTool.instance;
        // The click lands on (2,3), not the coord the tank was placed at, yet the window still
        // belongs to the tank.
        NoTool.instance.MouseOver(new Coord(2, 3));
        NoTool.instance.MouseDownAt(new Coord(2, 3));
        Engine.RunUntil(() => false, 30);
        // Exactly one object window may be open.
        var window = Assert.Single(backbone.gameUI.windowManager.activeObjectWindows);
        Assert.Equal("tank_2_2", window.currentObject.specId);
        var contents = window.GetComponentInChildren<ContentsGrid>();
        Assert.True(contents.gameObject.activeSelf);
        // The filter must be the only object button in the contents grid.
        Assert.Equal("filter", Assert.Single(contents.GetComponentsInChildren<ObjectButton>()).data.o.specId);
    }

    [Fact]
    public void TheLevelEditorRewritesALevelThatThenLoadsAsAGame() {
        var backbone = TestGame.StartSandbox();
        var model = ModelThread.model;
        TestGame.Place(backbone, "tank_2_2", new Coord(2, 2));

        var level = Path.Combine(Directory.CreateTempSubdirectory("level").FullName, "level.sav");
        CopySandboxMapTo(level);
        // The copied level file is rewritten by the level editor while the sandbox with its placed
        // tank is running, and the load below expects to find that tank.
        LevelEditor.OverwriteLevel(level);

        backbone.Load(level, true);
        // A load has finished once there is a new model, initialisation is done, and the new model
        // has tiles, read on the model thread.
        Assert.True(Engine.RunUntil(() => ModelThread.model != model && !backbone.initialisingNewGame && TestGame.Read(() => ModelThread.model.GetObjectsBySpecId("tile").Count) > 0, 2000), "the level did not load");
        // Exactly one tank_2_2 must be in the loaded level.
        Assert.Single(TestGame.Read(() => ModelThread.model.GetObjectsBySpecId("tank_2_2")));
    }
}
