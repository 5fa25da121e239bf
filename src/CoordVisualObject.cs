/// <summary>
/// A map coordinate and the visual object shown there. Sets of these are keyed by the coordinate
/// alone, because the visual object is filled in after the item is in the set
/// (GameScene.AnimateInWalls).
/// </summary>
public class CoordVisualObject
{
    public Coord c;
    public VisualObject vo;

    public CoordVisualObject(Coord c)
    {
        this.c = c;
    }

    public override bool Equals(object obj)
    {
        CoordVisualObject other = obj as CoordVisualObject;
        return other != null && other.c == c;
    }

    public override int GetHashCode()
    {
        return c == null ? 0 : c.GetHashCode();
    }
}
