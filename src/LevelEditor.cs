/*
 * Rewrites or reloads a level from the running game. Both methods first deep-copy the live model
 * through a JSON round trip, so their changes land on a separate object. OverwriteLevel keeps the
 * current world but takes save metadata, time, resources apart from prestige, unlocks, logs and
 * parameters from the file. It then attaches the scenario file beside the save and writes the
 * result back. ReloadScenarioData swaps in a freshly read scenario and carries over section
 * progress and trigger states. It then exits and reloads strings and the copied model.
 */
using Newtonsoft.Json;
using System.IO;

public static class LevelEditor {
    public static void OverwriteLevel(string mapPath) {
        Model final = JsonConvert.DeserializeObject<Model>(JsonConvert.SerializeObject(ModelThread.model, Formatting.Indented, Model.SETTINGS));
        Model to = JsonConvert.DeserializeObject<Model>(File.ReadAllText(mapPath));
        final.saveName = to.saveName;
        final.mapName = to.mapName;
        final.dlcTags = to.dlcTags;

        final.realSeconds = 0;
        final.isPaused = to.isPaused;
        final.dateAndTimeData = to.dateAndTimeData;
        // Prestige is read before the resources are replaced and written back afterwards, so the
        // current prestige survives the swap.
        int prestige = final.playerData.resources.points[PointType.Prestige];
        final.playerData.resources = to.playerData.resources;
        final.playerData.resources.points[PointType.Prestige] = prestige;
        final.playerData.unlockableManager = to.playerData.unlockableManager;
        final.playerData.logManager = to.playerData.logManager;
        final.dateAndTimeData = to.dateAndTimeData;
        final.gameParameters = to.gameParameters;

        final.scenarioSetup = null;
        to = null;
        // The scenario comes from the separate .scenario file beside the map, not from the save
        // file.
        ScenarioData scenarioData = JsonConvert.DeserializeObject<ScenarioData>(File.ReadAllText(mapPath.TrimEnd(".sav".Length) + ".scenario"));
        final.playerData.scenario = scenarioData;

        File.WriteAllText(mapPath, JsonConvert.SerializeObject(final, Formatting.Indented, Model.SETTINGS));
        SingletonPrefab<Backbone>.instance.mainMenu.JumpToCampaignMenu(final.playerData.scenario.campaign);
    }

    public static void ReloadScenarioData() { ReloadScenarioData(ModelThread.model.fullPath); }
    public static void ReloadScenarioData(string mapPath) {
        Model final = JsonConvert.DeserializeObject<Model>(JsonConvert.SerializeObject(ModelThread.model, Formatting.Indented, Model.SETTINGS));
        final.fullPath = mapPath;
        ScenarioData oldScenarioData = final.playerData.scenario;
        // Both scenarios are initialised before their sections and triggers are compared.
        oldScenarioData.Init(null);

        ScenarioData newScenarioData = JsonConvert.DeserializeObject<ScenarioData>(File.ReadAllText(final.fullPath.TrimEnd(".sav".Length) + ".scenario"));
        newScenarioData.Init(null);
        final.playerData.scenario = newScenarioData;
        final.playerData.scenario.currentSections = oldScenarioData.currentSections;
        final.playerData.scenario.startSection = oldScenarioData.startSection;
        // Each old trigger is matched, within the section with the same id, to a new trigger with
        // the same conditions; only the first match takes its inactive flag.
        foreach (var curSection in oldScenarioData.sections) {
            if (curSection.triggers == null)
                continue;
            foreach (var curTrigger in curSection.triggers) {
                foreach (var newSection in final.playerData.scenario.sections) {
                    if (newSection.sectionId != curSection.sectionId)
                        continue;

                    // trigger ids get changed when loading
                    if (newSection.triggers == null)
                        break;
                    foreach (var newTrigger in newSection.triggers) {
                        if (!newTrigger.IsSameConditions(curTrigger))
                            continue;
                        newTrigger.inactive = curTrigger.inactive;
                        break;
                    }

                    break; // found the section
                }
            }
        }
        // Global triggers are compared only when both lists exist, and unlike section triggers,
        // every matching new trigger takes the flag.
        if (oldScenarioData.globalTriggers != null && final.playerData.scenario.globalTriggers != null) {
            foreach (var curTrigger in oldScenarioData.globalTriggers) {
                foreach (var newTrigger in final.playerData.scenario.globalTriggers) {
                    if (!newTrigger.IsSameConditions(curTrigger))
                        continue;
                    newTrigger.inactive = curTrigger.inactive;
                }
            }
        }

        // The copy is loaded only after exiting the game; base game strings are read first, then
        // each mod's in list order.
        SingletonPrefab<Backbone>.instance.ExitGameAnd(delegate {
            SingletonPrefab<Backbone>.instance.store.StoreStrings(
                SingletonPrefab<Backbone>.instance.store.ReadStringsFromPath(
                    Backbone.GAME_DATA_PATH,
                    delegate (System.Exception e) { UnityEngine.Debug.LogException(e); }
                )
            );
            foreach (var mod in ModInfo.StaticModList) {
                SingletonPrefab<Backbone>.instance.store.StoreStrings(
                    SingletonPrefab<Backbone>.instance.store.ReadStringsFromPath(
                        mod.GetPath(),
                        delegate (System.Exception e) { UnityEngine.Debug.LogException(e); }
                    )
                );
            }

            SingletonPrefab<Backbone>.instance.Load(final);
        });
    }
}
