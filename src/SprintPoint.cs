/// <summary>
/// A sprint-points gate of a stage.
/// </summary>
public class SprintPoint
{
}
