/// <summary>
/// A mountain-points gate of a stage.
/// </summary>
public class MountainPoint
{
}
