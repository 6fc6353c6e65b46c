using UnityEngine;

/// <summary>
/// Uses the base tutorial behaviour unchanged, for the loading screen.
/// </summary>
public class TutorialLoadScreenController : TutorialMainScreenController
{


}
