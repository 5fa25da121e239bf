// Starts the game: builds the scene and runs the engine stand-in's frame loop until the game quits.
using System;
using System.IO;
using UnityEngine;

public static class Program {
    public static int Main(string[] args) {
        string dataPath = args.Length > 0 ? Path.GetFullPath(args[0]) : AppContext.BaseDirectory;
        if (!Directory.Exists(Path.Combine(dataPath, "GameData"))) {
            Console.Error.WriteLine("No GameData folder in " + dataPath);
            return 1;
        }
        Scene.Build(dataPath);
        Engine.realTimePacing = true;
        Engine.Run();
        return 0;
    }
}
