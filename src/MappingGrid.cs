/// <summary>
/// PathFinding's live grid of the map. The sector map is built over it and leaves its marks on
/// it: the gateway lines between sectors (SectorMap's SectorEdgeX and SectorEdgeZ) and the cells
/// it has finished, which ClearSectorMarks wipes before the next build.
/// </summary>
public class MappingGrid : Grid
{
    public const ushort SECTOR_WEST_GATEWAY = SectorMap.SectorEdgeX;
    public const ushort SECTOR_NORTH_GATEWAY = SectorMap.SectorEdgeZ;

    public MappingGrid()
    {
    }

    MappingGrid(MappingGrid other) : base(other)
    {
    }

    public override Grid Clone()
    {
        return new MappingGrid(this);
    }

    public void ClearSectorMarks()
    {
        ClearFlagEverywhere(SECTOR_WEST_GATEWAY | SECTOR_NORTH_GATEWAY | DONE);
    }
}
