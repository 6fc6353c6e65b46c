using System;

/// <summary>
/// Tells the player the season is over. Confirming closes it and runs the callback given to
/// Setup, if any.
/// </summary>
public class SeasonOverModal : AbstractModalController
{
    public void Setup(Action callback = null)
    {
        confirmCallback = callback;
        Open();
    }
}
