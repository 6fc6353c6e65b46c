/*
 * Declares a tutorial controller that adds nothing to its base class.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TutorialTeamScreenController : TutorialMainScreenController {
}
