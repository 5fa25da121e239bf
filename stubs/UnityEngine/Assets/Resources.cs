// Stand-in for UnityEngine.Resources: the engine loads the assets of the project's Resources
// folder; here each file under Application.dataPath/Resources/<path> gives one blank object of
// the requested type, named after the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine {
    public static class Resources {
        public static Object[] LoadAll(string path, Type systemTypeInstance) {
            var folder = Path.Combine(Application.dataPath, "Resources", path ?? "");
            if (!Directory.Exists(folder)) { return new Object[0]; }
            var found = new List<Object>();
            var files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                .Where(f => !f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => f, StringComparer.Ordinal);
            foreach (var file in files) {
                var asset = Create(systemTypeInstance, Path.GetFileNameWithoutExtension(file));
                if (asset != null) { found.Add(asset); }
            }
            return found.ToArray();
        }

        public static T[] LoadAll<T>(string path) where T : Object {
            return LoadAll(path, typeof(T)).Cast<T>().ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }

        static Object Create(Type type, string name) {
            if (type == typeof(GameObject)) {
                var go = new GameObject(name);
                go.SetActive(false);
                return go;
            }
            // Unity loads only the assets of the requested type, with their real content; here
            // every file becomes a blank 2x2 texture named after it, whatever the file holds.
            if (type == typeof(Texture2D) || type == typeof(Texture)) { return new Texture2D(2, 2) { name = name }; }
            if (type == typeof(Sprite)) { return new Sprite { name = name, texture = new Texture2D(2, 2) { name = name } }; }
            if (type == typeof(Material)) { return new Material((Shader)null) { name = name }; }
            if (type == typeof(AudioClip)) { return new AudioClip { name = name }; }
            return null;
        }
    }
}
