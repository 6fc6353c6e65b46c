/// <summary>
/// What a screen is opened for: the model picked on the screen before it (a career step or a
/// competition) and where the choice was made.
/// </summary>
public class ScreenModel
{
    public AbstractScreenModel abstractModel;

    public string origin;
}
