/// <summary>
/// Holds the static data of one segment of a stage's terrain.
/// </summary>
public class SegmentStaticData
{
}
