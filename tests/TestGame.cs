using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game as the host does, in a fresh home folder, and drives it as a player would.
static class TestGame {
    public static Backbone StartToMainMenu() {
        var backbone = Start(Directory.CreateTempSubdirectory("home").FullName);
        Assert.True(Engine.RunUntil(() => backbone.reachedMainMenu, 2000), "the main menu was not reached");
        Engine.RunUntil(() => false, 60);
        return backbone;
    }

    // Starts the scene as a new process would, with the given home folder.
    public static Backbone Start(string home) {
        var last = UnityEngine.Object.FindObjectOfType<Backbone>();
        Engine.Reset();
        // A new process has fresh mouse tools, no model and no strings.
        MouseTool.Clear();
        ModelThread.AssignNewModel(null);
        last?.store?.ClearStore();
        Environment.SetEnvironmentVariable("HOME", home);
        return Scene.Build(AppContext.BaseDirectory);
    }

    // Starts a sandbox game from the main menu's sandbox tab and runs until it is shown.
    public static Backbone StartSandbox() {
        var backbone = StartToMainMenu();
        TestGame.Click(Field<UIObject>(backbone.mainMenu, "newGameButton"));
        Engine.RunUntil(() => false, 30);
        TestGame.Click(Field<UIObject>(backbone.mainMenu, "sandbox"));
        Engine.RunUntil(() => false, 30);
        TestGame.Click(Field<UIObject>(backbone.mainMenu.newGameTab.sandbox, "startGameButton"));
        Assert.True(Engine.RunUntil(() => backbone.gameUI != null && !backbone.initialisingNewGame, 2000), "the game did not start");
        Engine.RunUntil(() => false, 60);
        return backbone;
    }

    public static T Field<T>(object owner, string name) {
        var t = owner.GetType();
        FieldInfo f = null;
        for (; f == null && t != null; t = t.BaseType) {
            f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }
        return (T)f.GetValue(owner);
    }

    public static void Click(Component widget) {
        ExecuteEvents.Execute(widget.gameObject, new PointerEventData(null), ExecuteEvents.pointerClickHandler);
    }

    // Reads the model on its own thread, between ticks, as the game's windows do. The model thread
    // runs handed-over work without waiting for frames.
    public static T Read<T>(Func<T> read) {
        T value = default(T);
        bool done = false;
        ModelThread.Do(() => {
            value = read();
            done = true;
        });
        Assert.True(System.Threading.SpinWait.SpinUntil(() => done, 10000), "the model did not answer");
        return value;
    }

    // Buys an object of the spec where the map is clicked, as a build window button and a click do,
    // and returns it once the model has it.
    public static ObjectData Place(Backbone backbone, string specId, Coord at) {
        var model = ModelThread.model;
        int before = Read(() => model.GetObjectsBySpecId(specId).Count);
        PlaceTool.instance.SetSpec(backbone.store.allObjectSpecs[specId]);
        Use(PlaceTool.instance, at);
        ObjectData placed = null;
        Assert.True(Engine.RunUntil(() => (placed = Read(() => model.GetObjectsBySpecId(specId).Skip(before).FirstOrDefault())) != null, 300), "no " + specId + " was placed");
        return placed;
    }

    // A click of the mouse tool on a cell of the map, as the player makes it.
    public static void Use(MouseTool tool, Coord c) {
        tool.MouseOver(c);
        tool.MouseDownAt(c);
        tool.MouseUpAt(c);
    }

    // Hires, from the staff window's hire tab, the first candidate who has the skill.
    public static ObjectData Hire(Backbone backbone, string skill) {
        var windows = backbone.gameUI.windowManager;
        if (!windows.staffWindow.gameObject.activeInHierarchy) {
            windows.OpenWindow(windows.staffWindow);
        }
        Engine.RunUntil(() => false, 10);
        var candidates = ModelThread.model.staffManager.GetAvailableStaff();
        int i = candidates.FindIndex(o => o.staff.priorities.ContainsKey(skill));
        var chosen = candidates[i];
        windows.staffWindow.hire.SetStaff(i);
        Engine.RunUntil(() => false, 10);
        TestGame.Click(windows.staffWindow.hire.GetComponentsInChildren<FlatTextButton>().First());
        Assert.True(Engine.RunUntil(() => chosen.inGameWorld, 300), "the staff member did not come in");
        return chosen;
    }

    // Clicks the button of a dialog whose text is the given one.
    public static void ClickButton(UIObject dialog, string text) {
        var button = dialog.GetComponentsInChildren<FlatTextButton>().First(b => b.textWrapper.text.text == text);
        Click(button);
    }
}
