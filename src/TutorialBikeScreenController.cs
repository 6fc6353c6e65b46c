/*
 * Adds no members, so it behaves exactly like TutorialMainScreenController.
 */
using UnityEngine;

public class TutorialBikeScreenController : TutorialMainScreenController
{


}
