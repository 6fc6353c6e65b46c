/// <summary>
/// The terrain of a stage, as a row of segments.
/// </summary>
public class TerrainData
{
    public SegmentStaticData[] Segments;
}
