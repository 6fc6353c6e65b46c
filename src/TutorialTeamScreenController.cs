using UnityEngine;
using UnityEngine.UI;
using Stores.Purchase;
using SimpleJSON;
using TMPro;

/// <summary>
/// Adds nothing to its base class.
/// </summary>
public class TutorialTeamScreenController : TutorialMainScreenController {
}
