/*
 * Loads every prefab, sprite, material, music clip and texture under fixed Resources folders into
 * dictionaries keyed by asset name, then serves lookups and new prefab instances from them. Init
 * must run first, because before it the dictionaries are null. Every lookup uses the dictionary
 * indexer, so an unknown name throws KeyNotFoundException instead of returning null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngineInternal;

public class ResourceManager : BaseGameObject {
    // all the prefabs loaded from file at start of game.
    private Dictionary<String, GameObject> prefabs;

    public Dictionary<string, Sprite> spriteByName;
    public Dictionary<string, Material> materialByName;
    public Dictionary<string, AudioClip> musicByName;
    public Dictionary<String, Texture2D> textureByName;

    public void Init () {
        var loadedPrefabs = Resources.LoadAll ("Prefabs/", typeof(GameObject));
        prefabs = new Dictionary<string, GameObject> ();
        // Assets with the same name overwrite each other, so the last one loaded wins; the same
        // holds for the four dictionaries below.
        foreach (var asset in loadedPrefabs) {
            GameObject prefab = (GameObject)asset;
            prefabs[prefab.name] = prefab;
        }
        var loadedSprites = Resources.LoadAll<Sprite> ("Sprites/");
        spriteByName = new Dictionary<string, Sprite> ();
        foreach (var asset in loadedSprites) {
            spriteByName[asset.name] = asset;
        }
        var loadedMaterials = Resources.LoadAll<Material> ("Materials/");
        materialByName = new Dictionary<string, Material> ();
        foreach (var asset in loadedMaterials) {
            materialByName[asset.name] = asset;
        }
        var loadedMusic = Resources.LoadAll<AudioClip> ("Music/");
        musicByName = new Dictionary<string, AudioClip> ();
        foreach (var audio in loadedMusic) {
            musicByName[audio.name] = audio as AudioClip;
        }
        var loadedTextures = Resources.LoadAll<Texture2D> ("Textures/");
        textureByName = new Dictionary<string, Texture2D> ();

        foreach (var texture in loadedTextures) {
            textureByName[texture.name] = texture;
        }
    }

    internal Texture2D GetCursor (string v) {
        return textureByName[v];
    }

    /// <summary>
    /// The prefab key is the type's full name from ToString, so the prefab must be named exactly
    /// like the component type, including any namespace.
    /// </summary>
    public T CreatePrefab<T> () {
        return GameObject.Instantiate (prefabs[typeof (T).ToString ()]).GetComponent<T> ();
    }

    public T CreatePrefab<T> (string id) {
        return GameObject.Instantiate (prefabs[id]).GetComponent<T> ();
    }

    public GameObject CreatePrefabGameObject (string id) {
        return GameObject.Instantiate (prefabs[id]);
    }
}
