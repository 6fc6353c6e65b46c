/// <summary>
/// Holds the contracts shared by screens, modals and the transitions that show and hide them.
/// </summary>
public static class UIManager
{
    /// <summary>
    /// Anything that can be shown after another element has finished leaving (a screen or a
    /// modal), e.g. the podium passed to ResultScreen.TransitionOut.
    /// </summary>
    public interface IInteractiveElement
    {
        void TransitionIn();
    }

    /// <summary>
    /// A component that animates an element in and out. Build is called once with the element;
    /// TransitionIn enables it and TransitionOut disables it when the animation ends.
    /// </summary>
    public interface ITransition
    {
        void Build(InteractiveElement target);

        void TransitionIn();

        void TransitionOut();
    }
}
