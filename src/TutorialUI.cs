/*
 * Shows one on-screen panel per in-game tutorial step and reports taps back to the gameplay
 * controller. TutorialUI registers itself as the static Instance in Awake and clears it in
 * OnDestroy. Each panel's IngameTutorialStepUI forwards its Tapped call to that instance, which
 * calls GameplayController.TutorialActionDone. SetUIForStep hides all thirty panels and then shows
 * the one whose field name matches the step, so at most one panel is visible at a time.
 */
using Common.Enums;
using UnityEngine;
using UnityEngine.UI;

public class IngameTutorialStepUI : MonoBehaviour
{
    /// <summary>
    /// Relies on TutorialUI.Instance being set. A tap before TutorialUI's Awake, or after its
    /// OnDestroy, would fail on the null instance.
    /// </summary>
    public void Tapped()
    {
        TutorialUI.Instance.Tapped();
    }
}

public class TutorialUI : MonoBehaviour
{
    /// <summary>
    /// Set by the most recent Awake and cleared by any instance's OnDestroy, so it is usable only
    /// while a TutorialUI is alive in the scene.
    /// </summary>
    public static TutorialUI Instance;

    /// <summary>
    /// Each field holds the panel for the IngameTutorialStep value with the same name minus the
    /// _STEP_UI suffix. All thirty must be assigned, since SetUIForStep reaches each one on every
    /// call.
    /// </summary>
    public IngameTutorialStepUI CYCLIST_BOXES_EXPLANATION_STEP_UI;
    public IngameTutorialStepUI WAITING_TO_TAP_ON_SPRINTER_STEP_UI;
    public IngameTutorialStepUI ACTION_BOX_EXPLANATION_STEP_UI;
    public IngameTutorialStepUI WAITING_FOR_RIVAL_TO_ESCAPE_STEP_UI;
    public IngameTutorialStepUI INFO_ABOUT_RIVAL_ESCAPING_STEP_UI;
    public IngameTutorialStepUI WAITING_FOR_TAPPING_ON_FOLLOW_ESCAPE_STEP_UI;
    public IngameTutorialStepUI FOLLOWING_ESCAPE_STEP_UI;
    public IngameTutorialStepUI ESCAPE_CACHED_STEP_UI;
    public IngameTutorialStepUI WAITING_TO_TAP_CYCLIST_BOX_OF_CYCLIST_IN_ESCAPE_STEP_UI;
    public IngameTutorialStepUI WAITING_FOR_TAPPING_ON_COLLABORATE_STEP_UI;
    public IngameTutorialStepUI GROUPS_NOTIFICATION_BUBBLES_EXPLANATION_STEP_UI;
    public IngameTutorialStepUI COLLABORATING_STEP_UI;
    public IngameTutorialStepUI PELOTON_STARTING_ATTACKING_STEP_UI;
    public IngameTutorialStepUI INFO_ABOUT_PELOTON_ATTACKING_STEP_UI;
    public IngameTutorialStepUI PELOTON_ATTACKING_EXPLANATION_STEP_UI;
    public IngameTutorialStepUI WAITING_TO_TAP_TO_GO_BACK_TO_ESCAPE_STEP_UI;
    public IngameTutorialStepUI RIVALS_NOT_COLLABORAING_EXPLANATION_STEP_UI;
    public IngameTutorialStepUI WAITING_TO_TAP_CYCLIST_BOX_OF_CYCLIST_IN_ESCAPE_AGAIN_STEP_UI;
    public IngameTutorialStepUI WAITING_FOR_TAPPING_ON_TRY_TO_ESCAPE_STEP_UI;
    public IngameTutorialStepUI ESCAPING_STEP_UI;
    public IngameTutorialStepUI ESCAPE_FINISHED_STEP_UI;
    public IngameTutorialStepUI CLOSING_TO_FINISH_STEP_UI;
    public IngameTutorialStepUI FINISH_CLOSE_EXPLANATION_STEP_UI;
    public IngameTutorialStepUI WAITING_TO_TAP_CYCLIST_BOX_OF_CYCLIST_IN_ESCAPE_AGAIN_2_STEP_UI;
    public IngameTutorialStepUI WAITING_FOR_TAPPING_ON_GIVE_ALL_YOU_HAVE_STEP_UI;
    public IngameTutorialStepUI SPRINTING_STEP_UI;
    public IngameTutorialStepUI FINISHED_FIRST_EXPLANATION_STEP_UI;
    public IngameTutorialStepUI OTHERS_FINISHING_STEP_UI;
    public IngameTutorialStepUI FADE_OUT_STEP_UI;
    public IngameTutorialStepUI END_STEP_UI;

    void Awake()
    {
        // Registering in Awake lets panel taps and callers of SetUIForStep reach this object
        // through Instance from the first frame the object is live.
        Instance = this;
    }

    void OnDestroy()
    {
        // Clearing here keeps later taps from reaching a destroyed object's controller link.
        Instance = null;
    }

    public void Tapped()
    {
        // Does not check which step is active; GameplayController decides what the tap means and
        // which step follows.
        GameplayController.Instance.TutorialActionDone();
    }

    public void SetUIForStep(IngameTutorialStep step)
    {
        // No record of the current step is kept, so every panel is hidden first to clear whichever
        // one the previous call showed. Calling twice with the same step leaves the same single
        // panel visible.
        CYCLIST_BOXES_EXPLANATION_STEP_UI.gameObject.SetActive(false);
        WAITING_TO_TAP_ON_SPRINTER_STEP_UI.gameObject.SetActive(false);
        ACTION_BOX_EXPLANATION_STEP_UI.gameObject.SetActive(false);
        WAITING_FOR_RIVAL_TO_ESCAPE_STEP_UI.gameObject.SetActive(false);
        INFO_ABOUT_RIVAL_ESCAPING_STEP_UI.gameObject.SetActive(false);
        WAITING_FOR_TAPPING_ON_FOLLOW_ESCAPE_STEP_UI.gameObject.SetActive(false);
        FOLLOWING_ESCAPE_STEP_UI.gameObject.SetActive(false);
        ESCAPE_CACHED_STEP_UI.gameObject.SetActive(false);
        WAITING_TO_TAP_CYCLIST_BOX_OF_CYCLIST_IN_ESCAPE_STEP_UI.gameObject.SetActive(false);
        WAITING_FOR_TAPPING_ON_COLLABORATE_STEP_UI.gameObject.SetActive(false);
        GROUPS_NOTIFICATION_BUBBLES_EXPLANATION_STEP_UI.gameObject.SetActive(false);
        COLLABORATING_STEP_UI.gameObject.SetActive(false);
        PELOTON_STARTING_ATTACKING_STEP_UI.gameObject.SetActive(false);
        INFO_ABOUT_PELOTON_ATTACKING_STEP_UI.gameObject.SetActive(false);
        PELOTON_ATTACKING_EXPLANATION_STEP_UI.gameObject.SetActive(false);
        WAITING_TO_TAP_TO_GO_BACK_TO_ESCAPE_STEP_UI.gameObject.SetActive(false);
        RIVALS_NOT_COLLABORAING_EXPLANATION_STEP_UI.gameObject.SetActive(false);
        WAITING_TO_TAP_CYCLIST_BOX_OF_CYCLIST_IN_ESCAPE_AGAIN_STEP_UI.gameObject.SetActive(false);
        WAITING_FOR_TAPPING_ON_TRY_TO_ESCAPE_STEP_UI.gameObject.SetActive(false);
        ESCAPING_STEP_UI.gameObject.SetActive(false);
        ESCAPE_FINISHED_STEP_UI.gameObject.SetActive(false);
        CLOSING_TO_FINISH_STEP_UI.gameObject.SetActive(false);
        FINISH_CLOSE_EXPLANATION_STEP_UI.gameObject.SetActive(false);
        WAITING_TO_TAP_CYCLIST_BOX_OF_CYCLIST_IN_ESCAPE_AGAIN_2_STEP_UI.gameObject.SetActive(false);
        WAITING_FOR_TAPPING_ON_GIVE_ALL_YOU_HAVE_STEP_UI.gameObject.SetActive(false);
        SPRINTING_STEP_UI.gameObject.SetActive(false);
        FINISHED_FIRST_EXPLANATION_STEP_UI.gameObject.SetActive(false);
        OTHERS_FINISHING_STEP_UI.gameObject.SetActive(false);
        FADE_OUT_STEP_UI.gameObject.SetActive(false);
        // END_STEP_UI is hidden here as well, so it stays visible only while END is the step
        // passed in.
        END_STEP_UI.gameObject.SetActive(false);

        // Each known step switches on exactly one panel, the field matching its name.
        switch (step)
        {
            case IngameTutorialStep.CYCLIST_BOXES_EXPLANATION:
                CYCLIST_BOXES_EXPLANATION_STEP_UI.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.WAITING_TO_TAP_ON_SPRINTER:
                WAITING_TO_TAP_ON_SPRINTER_STEP_UI.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.ACTION_BOX_EXPLANATION:
                ACTION_BOX_EXPLANATION_STEP_UI.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.WAITING_FOR_RIVAL_TO_ESCAPE:
                WAITING_FOR_RIVAL_TO_ESCAPE_STEP_UI.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.INFO_ABOUT_RIVAL_ESCAPING:
                INFO_ABOUT_RIVAL_ESCAPING_STEP_UI.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.WAITING_FOR_TAPPING_ON_FOLLOW_ESCAPE:
                WAITING_FOR_TAPPING_ON_FOLLOW_ESCAPE_STEP_UI.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.FOLLOWING_ESCAPE:
                FOLLOWING_ESCAPE_STEP_UI.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.ESCAPE_CACHED:
                ESCAPE_CACHED_STEP_UI.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.WAITING_TO_TAP_CYCLIST_BOX_OF_CYCLIST_IN_ESCAPE:
                WAITING_TO_TAP_CYCLIST_BOX_OF_CYCLIST_IN_ESCAPE_STEP_UI.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.WAITING_FOR_TAPPING_ON_COLLABORATE:
                WAITING_FOR_TAPPING_ON_COLLABORATE_STEP_UI.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.GROUPS_NOTIFICATION_BUBBLES_EXPLANATION:
                GROUPS_NOTIFICATION_BUBBLES_EXPLANATION_STEP_UI.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.COLLABORATING:
                COLLABORATING_STEP_UI.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.PELOTON_STARTING_ATTACKING:
                PELOTON_STARTING_ATTACKING_STEP_UI.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.INFO_ABOUT_PELOTON_ATTACKING:
                INFO_ABOUT_PELOTON_ATTACKING_STEP_UI.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.PELOTON_ATTACKING_EXPLANATION:
                PELOTON_ATTACKING_EXPLANATION_STEP_UI.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.WAITING_TO_TAP_TO_GO_BACK_TO_ESCAPE:
                WAITING_TO_TAP_TO_GO_BACK_TO_ESCAPE_STEP_UI.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.RIVALS_NOT_COLLABORAING_EXPLANATION:
                RIVALS_NOT_COLLABORAING_EXPLANATION_STEP_UI.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.WAITING_TO_TAP_CYCLIST_BOX_OF_CYCLIST_IN_ESCAPE_AGAIN:
                WAITING_TO_TAP_CYCLIST_BOX_OF_CYCLIST_IN_ESCAPE_AGAIN_STEP_UI.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.WAITING_FOR_TAPPING_ON_TRY_TO_ESCAPE:
                WAITING_FOR_TAPPING_ON_TRY_TO_ESCAPE_STEP_UI.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.ESCAPING:
                ESCAPING_STEP_UI.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.ESCAPE_FINISHED:
                ESCAPE_FINISHED_STEP_UI.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.CLOSING_TO_FINISH:
                CLOSING_TO_FINISH_STEP_UI.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.FINISH_CLOSE_EXPLANATION:
                FINISH_CLOSE_EXPLANATION_STEP_UI.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.WAITING_TO_TAP_CYCLIST_BOX_OF_CYCLIST_IN_ESCAPE_AGAIN_2:
                WAITING_TO_TAP_CYCLIST_BOX_OF_CYCLIST_IN_ESCAPE_AGAIN_2_STEP_UI.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.WAITING_FOR_TAPPING_ON_GIVE_ALL_YOU_HAVE:
                WAITING_FOR_TAPPING_ON_GIVE_ALL_YOU_HAVE_STEP_UI.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.SPRINTING:
                SPRINTING_STEP_UI.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.FINISHED_FIRST_EXPLANATION:
                FINISHED_FIRST_EXPLANATION_STEP_UI.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.OTHERS_FINISHING:
                OTHERS_FINISHING_STEP_UI.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.FADE_OUT:
                FADE_OUT_STEP_UI.gameObject.SetActive(true);
                break;
            case IngameTutorialStep.END:
                END_STEP_UI.gameObject.SetActive(true);
                break;
            // A step with no case leaves every panel hidden, which also happens for any enum value
            // added later without a matching field.
            default:
                break;
        }
    }
}
