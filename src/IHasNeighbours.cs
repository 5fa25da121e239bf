using System.Collections.Generic;

/// <summary>
/// A node the pathfinder can step from: the nodes one step away.
/// </summary>
public interface IHasNeighbours<N> {
    IEnumerable<N> neighbours { get; }
}
