/// <summary>
/// Languages of the translation sheet; the names are its column headers and the upper-case
/// names of Application.systemLanguage.
/// </summary>
public enum Language
{
    UNDEFINED,
    ENGLISH,
    FRENCH,
    DANISH,
    GERMAN,
    NORWEGIAN,
    ITALIAN,
    POLISH,
    PORTUGUESE,
    SPANISH
}

/// <summary>
/// Category of a Helpers.DebugLog message.
/// </summary>
public enum DebugType
{
    GENERIC
}

/// <summary>
/// State of a SliderButton.
/// </summary>
public enum SliderState
{
    NONE,
    ENABLED,
    DISABLED
}

/// <summary>
/// How the player signed in (AccountFlowManager.TryToLogin).
/// </summary>
public enum LoginMethodType
{
    Device,
    Facebook
}

namespace Common.Enums
{
    /// <summary>
    /// Priority of an InfoBox message.
    /// </summary>
    public enum InfoSpeechesPriority
    {
        LOW,
        NORMAL,
        HIGH
    }
}
