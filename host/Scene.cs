// The host's part of the engine: the objects that the game's scene would hold, made as the game's
// code finds or reads them.
using System;
using System.IO;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using ZalsaRix.Fbx;

public static class Scene {
    /// <summary>Makes the scene's objects, with the engine's data folder at dataPath.</summary>
    public static Backbone Build(string dataPath) {
        Application.dataPath = dataPath;
        // The game keeps its user data in the documents folder, which a home folder may still lack.
        Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Documents"));

        new GameObject("UICamera").AddComponent<Camera>();

        // The world camera rig: CameraControl on the pivot, the camera under it with its effects,
        // the world UI camera and the audio listener with the music source under the camera.
        var rig = new GameObject("WorldCamera");
        var camera = Child(rig, "Camera");
        camera.AddComponent<Camera>();
        camera.AddComponent<TakeScreenshotCamera>().enabled = false;
        camera.AddComponent<BlurOptimized>();
        camera.AddComponent<ColorCorrectionCurves>();
        Child(camera, "WorldUICamera").AddComponent<Camera>();
        var listener = Child(camera, "Listener");
        listener.AddComponent<CameraListener>();
        listener.AddComponent<AudioSource>();
        Child(listener, "MusicSource").AddComponent<AudioSource>();
        rig.AddComponent<LineManager>();
        rig.AddComponent<CameraControl>();

        var backbone = new GameObject("Backbone");
        backbone.AddComponent<ResourceManager>();
        backbone.AddComponent<MeshStore>();
        return backbone.AddComponent<Backbone>();
    }

    static GameObject Child(GameObject parent, string name) {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }
}
