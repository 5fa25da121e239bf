/*
 * Looks up sprites by their asset name from a serialized list. Init builds the lookup and must run
 * before GetSprite, and again after SetSprites, because the dictionary is only filled there.
 * Duplicate names keep the last sprite.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class SpriteList : MonoBehaviour
{
    public List<Sprite> sprites;

    private Dictionary<string, Sprite> spriteByName;

    public void Init()
    {
        spriteByName = new Dictionary<string, Sprite>();
        foreach (var sprite in sprites)
        {
            spriteByName[sprite.name] = sprite;
        }
    }

    public Sprite GetSprite(string name)
	{
        try {
            return spriteByName[name];
        } catch (Exception) {
            throw new Exception("Sprite not found: " + name);
        }
	}

    public void SetSprites(List<Sprite> sprites)
    {
        this.sprites = sprites;
    }

}
