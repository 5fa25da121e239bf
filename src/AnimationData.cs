using System.Collections.Concurrent;

/// <summary>
/// One animation request, built on the model thread with Create and the chained setters, carried
/// by Events.SetAnimation to the visual object on the render thread, which copies it into its
/// geometries' animation state (VOCollection.GInfo.DoAnimation). The ids are logical ("move",
/// "static"...); FBXData fills fbxAnimationId, blendFbxId and returnTo with the model's names.
/// Requests are pooled: the visual object returns the one it replaces.
/// </summary>
public class AnimationData
{
    private static ConcurrentBag<AnimationData> pool = new ConcurrentBag<AnimationData>();

    public string id;
    public string fbxAnimationId;
    public float speed;
    /// <summary>
    /// Game time (0 keeps the current one) at which the animation is shown.
    /// </summary>
    public float t;
    public bool dontLoop;
    public bool useBlendedTime;
    public bool ignorePause;
    public bool isMovementAnimation;
    /// <summary>
    /// Shows only the static pose, drawn once.
    /// </summary>
    public bool firstFrame;
    /// <summary>
    /// When positive, the time one loop takes, which overrides speed.
    /// </summary>
    public float period;

    public string blendId;
    public string blendFbxId;
    /// <summary>
    /// A fixed blend weight towards the blend animation, 0 to 1 (ManualBlend).
    /// </summary>
    public float blend;
    /// <summary>
    /// When nonzero, the blend weight rises and falls over the blend animation's length, up to
    /// this value (BlendInOut).
    /// </summary>
    public float blendMagnitude;
    public float blendAnimationSpeed;

    /// <summary>
    /// Positive: the animation plays this many cycles, then switches to returnTo.
    /// </summary>
    public int cycles;
    public string returnTo;
    public float pause;
    public float randomPauseOnCycleA;
    public float randomPauseOnCycleB;
    public float pauseAtBeg;
    public float randomPauseAtBegA;
    public float randomPauseAtBegB;
    public bool forwardAndReverse;

    public static AnimationData Create(string id)
    {
        AnimationData data;
        if (!pool.TryTake(out data))
        {
            data = new AnimationData();
        }
        data.Reset();
        data.id = id;
        return data;
    }

    private void Reset()
    {
        id = null;
        fbxAnimationId = null;
        speed = 1f;
        t = 0f;
        dontLoop = false;
        useBlendedTime = false;
        ignorePause = false;
        isMovementAnimation = false;
        firstFrame = false;
        period = 0f;
        blendId = null;
        blendFbxId = null;
        blend = 0f;
        blendMagnitude = 0f;
        blendAnimationSpeed = 1f;
        cycles = 0;
        returnTo = null;
        pause = 0f;
        randomPauseOnCycleA = 0f;
        randomPauseOnCycleB = 0f;
        pauseAtBeg = 0f;
        randomPauseAtBegA = 0f;
        randomPauseAtBegB = 0f;
        forwardAndReverse = false;
    }

    /// <summary>
    /// Hands the request back for reuse; it must not be read afterwards.
    /// </summary>
    public void ReturnToPool()
    {
        pool.Add(this);
    }

    public AnimationData Clone()
    {
        AnimationData c = Create(id);
        c.fbxAnimationId = fbxAnimationId;
        c.speed = speed;
        c.t = t;
        c.dontLoop = dontLoop;
        c.useBlendedTime = useBlendedTime;
        c.ignorePause = ignorePause;
        c.isMovementAnimation = isMovementAnimation;
        c.firstFrame = firstFrame;
        c.period = period;
        c.blendId = blendId;
        c.blendFbxId = blendFbxId;
        c.blend = blend;
        c.blendMagnitude = blendMagnitude;
        c.blendAnimationSpeed = blendAnimationSpeed;
        c.cycles = cycles;
        c.returnTo = returnTo;
        c.pause = pause;
        c.randomPauseOnCycleA = randomPauseOnCycleA;
        c.randomPauseOnCycleB = randomPauseOnCycleB;
        c.pauseAtBeg = pauseAtBeg;
        c.randomPauseAtBegA = randomPauseAtBegA;
        c.randomPauseAtBegB = randomPauseAtBegB;
        c.forwardAndReverse = forwardAndReverse;
        return c;
    }

    public AnimationData Speed(float speed)
    {
        this.speed = speed;
        return this;
    }

    public AnimationData Time(float t)
    {
        this.t = t;
        return this;
    }

    public AnimationData DontLoop()
    {
        dontLoop = true;
        return this;
    }

    /// <summary>
    /// Starts the animation at the time the blend animation had reached, so that swapping the
    /// main and blend animations does not jump.
    /// </summary>
    public AnimationData UseBlendedTime()
    {
        useBlendedTime = true;
        return this;
    }

    public AnimationData IsMovement()
    {
        isMovementAnimation = true;
        return this;
    }

    /// <summary>
    /// Mixes in blendId with a fixed weight, its clock running at blendAnimationSpeed.
    /// </summary>
    public AnimationData ManualBlend(string blendId, float blend, float blendAnimationSpeed)
    {
        this.blendId = blendId;
        this.blend = blend;
        this.blendMagnitude = 0f;
        this.blendAnimationSpeed = blendAnimationSpeed;
        return this;
    }

    /// <summary>
    /// Mixes in blendId once: the weight rises to magnitude and falls back over the blend
    /// animation's length, its clock running at blendAnimationSpeed.
    /// </summary>
    public AnimationData BlendInOut(string blendId, float magnitude, float blendAnimationSpeed)
    {
        this.blendId = blendId;
        this.blendMagnitude = magnitude;
        this.blendAnimationSpeed = blendAnimationSpeed;
        return this;
    }

    public AnimationData Cycles(int cycles)
    {
        this.cycles = cycles;
        return this;
    }

    public AnimationData ReturnTo(string returnTo)
    {
        this.returnTo = returnTo;
        return this;
    }

    public AnimationData ForwardAndReverse()
    {
        forwardAndReverse = true;
        return this;
    }

    public AnimationData PauseOnCycle(float pause)
    {
        this.pause = pause;
        return this;
    }

    /// <summary>
    /// A pause at the end of each cycle, random between a and b.
    /// </summary>
    public AnimationData RandomPauseOnCycle(float a, float b)
    {
        randomPauseOnCycleA = a;
        randomPauseOnCycleB = b;
        return this;
    }

    /// <summary>
    /// A pause before the animation starts, random between a and b.
    /// </summary>
    public AnimationData RandomPauseAtBeg(float a, float b)
    {
        randomPauseAtBegA = a;
        randomPauseAtBegB = b;
        return this;
    }
}
