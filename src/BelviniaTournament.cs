/// <summary>
/// Has no fields or behavior; its only member is an empty public constructor.
/// </summary>
public class BelviniaTournament
{
    public BelviniaTournament()
    {
    }
}
