using System.Collections.Generic;

/// <summary>
/// Whatever supplies the geometry an object is drawn with: a plain model (FBXSpec) or a model
/// tiled over a map (FBXSpec.TileFBX). Each group places one geometry with its own offset,
/// rotation and scale.
/// </summary>
public interface IGeometryContainer
{
    IEnumerable<GeometryGroup> GetGeometries();
}
