/*
 * Holds the base walking speed and attaches MoveData to objects that lack one.
 */
using UnityEngine;

[System.Serializable]
public class MoveSpec : AbstractObjectSpec
{ 
    // Downadable data
    public float speed;

    public override void CreateData(ObjectData o)
    {
        if (o.free.move == null)
        {
            o.free.move = new MoveData();
        }
    }
}
