/*
 * Holds the view limit before an object counts as dirty and the cleaning difficulty, and attaches
 * NeedsCleaningData to objects.
 */
using UnityEngine;

[System.Serializable]
public class NeedsCleaningSpec : AbstractObjectSpec
{
    public int usesBeforeDirty;
    public int cleaningDifficulty = 20;

    public override void Load(ObjectSpec spec)
    {

    }

    public override void CreateData(ObjectData o)
    {
        if (o.needsCleaning == null)
        {
            o.needsCleaning = new NeedsCleaningData();
        }
    }
}
