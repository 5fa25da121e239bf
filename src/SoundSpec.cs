/*
 * Holds an object's sound names and audio distances. After load, it builds a name-to-sound table
 * from its own string fields by reflection and replaces zero distances with defaults.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class SoundSpec : AbstractObjectSpec
{
    /// <summary>
    /// Excluded from JSON and filled in PostLoad instead.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public Dictionary<string, string> soundsByName;

    public float minDistance;
    public float maxDistance;

    public string placeSound;
    public string loopSound;

    public string moveSound;
    public string feedScatterSound;
    public string feedStickSound;
    public string staticSound;
    public string moveToStaticSound;
    public string staticToMoveSound;

    public string turnLeftSound;
    public string turnRightSound;
    public string openSound;

    public string forwardSound;
    public string backwardSound;
    public string finishSound;
    public string carrySound;
    public string homeSound;

    public string useSound;
    public string createSound;
    public string onCreateSound;

    public string cleanSound;
    public string sweepSound;
    public string fixSound;
    public string collectItemSound;
    public string refillShelfSound;

    public string talkSound;

    public override void PostLoad(ObjectSpec spec)
    {
        soundsByName = new Dictionary<string, string>();
        // Reads every public field of the runtime type and keeps only non-null strings, keyed by
        // field name. For example, moveSound becomes the key "moveSound". The dictionary field
        // itself is not a string, so it is skipped.
        foreach (FieldInfo info in GetType().GetFields())
        {
            string value = info.GetValue(this) as string;
            if (value != null)
            {
                soundsByName[info.Name] = value;
            }
        }

        // A zero minDistance falls back to the store default when there is no map. Otherwise it
        // becomes the larger map side, so a 3×5 map gives 5.
        if(minDistance == 0)
        {
            if(spec.map == null)
            {
                minDistance = SingletonPrefab<Backbone>.instance.store.parameters.defaultMinDistance;
            }
            else
            {
                minDistance = Mathf.Max(spec.map.GetWidth(), spec.map.GetHeight());
            }
        }

        // A zero maxDistance takes the store's default.
        if(maxDistance == 0)
        {
            maxDistance = SingletonPrefab<Backbone>.instance.store.parameters.defaultMaxDistance;
        }
    }

    public override void CreateData(ObjectData o)
    {
        // Creates the sound data only when none exists, so existing data is kept.
        if(o.sound == null)
        {
            o.sound = new SoundSpecData();
        }
    }
}
