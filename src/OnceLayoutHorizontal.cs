/// <summary>
/// A OnceLayout that places its objects in a row, each to the right of the ones before it.
/// </summary>
public class OnceLayoutHorizontal : OnceLayout {
    protected override int axis { get { return 0; } }
}
