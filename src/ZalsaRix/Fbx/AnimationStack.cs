namespace ZalsaRix.Fbx
{
    /// <summary>
    /// One named animation (take) of an FBX file; orderInFile is its position among the file's
    /// stacks, which decides the order of the baked animations.
    /// </summary>
    public class AnimationStack
    {
        public string name;
        public int orderInFile;

        public AnimationStack(string name, int orderInFile)
        {
            this.name = name;
            this.orderInFile = orderInFile;
        }
    }
}
