namespace ZalsaRix.Fbx
{
    /// <summary>
    /// Links the curve nodes of one animation to the stack that names it.
    /// </summary>
    public class AnimationLayer
    {
        public AnimationStack animationStack;

        public void AssignAnimationStack(AnimationStack animationStack)
        {
            this.animationStack = animationStack;
        }
    }
}
