/*
 * Holds snake-movement tuning. On load, it sets the start and end animation lengths from the frame
 * counts of the model's staticToMove and moveToStatic animations, doubled. Each length falls back
 * to 60 frames, giving 120, when the model is not found or the read throws before reaching it.
 */
using System;
using ZalsaRix.Fbx;

public class SnakeMovementSpec : AbstractObjectSpec
{
    public int startAnimationFrames;
    public int endAnimationFrames;

    public float speed;

    public int baskLength;
    public int underwaterLength;
    public float coiledWidth;

    public override void Load(ObjectSpec spec)
    {
        // Defaults used when the model or its animations cannot be read. If only the second read
        // throws, the first one's value is kept.
        int moveLength = 60, staticLength = 60;
        try
        {
            FBXModel f;
            if (SingletonPrefab<Backbone>.instance.meshStore.fbxModelById.TryGetValue(spec.fbx.name, out f))
            {
                var g = f.geometries[0];
                moveLength = g.GetAnimationLengthInFrames(spec.fbx.GetAnimation("staticToMove"));
                staticLength = g.GetAnimationLengthInFrames(spec.fbx.GetAnimation("moveToStatic"));
            }
            else
            {
                UnityEngine.Debug.LogWarning("Could not find fbx file called " + spec.fbx.name + " for spec " + spec.id);
            }
        }
        catch (System.Exception e)
        {
            // Only logged when fbx is set. A null fbx throws at spec.fbx.name and silently keeps
            // the 60-frame defaults.
            if (spec.fbx != null)
            {
                UnityEngine.Debug.LogException(new Exception("Could not find a staticToMove animation for " + spec.fbx.name +
                    " defaulting to 60 frames.", e));
            }
        }
        // Doubled into movement steps. For example, a 45-frame animation gives a counter length of
        // 90.
        startAnimationFrames = moveLength*2;
        endAnimationFrames = staticLength*2;
    }

    public override void CreateData(ObjectData o)
    {
        // Creates the movement data only when none exists, so existing data is kept.
        if(o.contained.snakeMovement == null)
        {
            o.contained.snakeMovement = new SnakeMovementData();
        }
    }
}
