using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The shared collections of the game scene, one per collection key (FBXSpec.voCollection, e.g.
/// "tanks_1_normals"): every visual object whose spec names the same key is drawn in that one
/// combined mesh. A collection is made on first use, as a child of the game scene.
/// </summary>
public class VOCollectionManager
{
    private Dictionary<string, HighlightableVOCollection> collectionByKey = new Dictionary<string, HighlightableVOCollection>();

    public HighlightableVOCollection GetVOCollection(string key, int shadowDetailLevel)
    {
        HighlightableVOCollection collection;
        if (collectionByKey.TryGetValue(key, out collection) && collection != null)
        {
            return collection;
        }
        GameObject go = new GameObject { name = key };
        GameScene gameScene = Backbone.instance == null ? null : Backbone.instance.gameScene;
        if (gameScene != null)
        {
            go.transform.SetParent(gameScene.transform);
        }
        collection = go.AddComponent<HighlightableVOCollection>();
        // Slot 0 of each visual object's myInfos is its main collection; 1 and 2 are the
        // highlight collections.
        collection.SetVOCollectionNumber(0);
        collection.SetShadowDetailLevel(shadowDetailLevel);
        collectionByKey[key] = collection;
        return collection;
    }

    /// <summary>
    /// The global shadow setting changed: each collection decides again whether it casts shadows.
    /// </summary>
    public void ShadowSettingUpdated()
    {
        foreach (HighlightableVOCollection collection in collectionByKey.Values)
        {
            if (collection != null)
            {
                collection.ShadowSettingUpdated();
            }
        }
    }

    /// <summary>
    /// Forgets every collection. The game scene destroys their objects along with its other
    /// children, the visual objects among them, which take their vertices out as they go; new
    /// collections are made when objects are shown again.
    /// </summary>
    public void Clear()
    {
        collectionByKey.Clear();
    }
}
