using System.Collections.Generic;

/// <summary>
/// A route found by PathFinding: the cells to step to in order, the walker's own cell left out.
/// Dequeue gives the next cell to walk to; GetDistance is the route's length in cells (a
/// diagonal step counts as about 1.41).
/// </summary>
public class CoordPath : Queue<Coord>
{
    private float distance;

    public CoordPath()
    {
    }

    /// <summary>
    /// Builds the route from start along steps, adding up the length of each step.
    /// </summary>
    public CoordPath(Coord start, IEnumerable<Coord> steps)
    {
        Coord previous = start;
        foreach (Coord c in steps)
        {
            distance += PathFinding.StepCost(previous, c);
            Enqueue(c);
            previous = c;
        }
    }

    public float GetDistance()
    {
        return distance;
    }
}
