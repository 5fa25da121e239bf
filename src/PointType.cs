/// <summary>
/// Names the four kinds of points, with negative prestige as a separate kind.
/// </summary>
public enum PointType { Ecology, Science, Prestige, NegPrestige }
