/*
 * Chases a rider who is ahead, picking once in the constructor the frontmost cyclist who is more
 * than two tile widths ahead and is either offensive or in a group that begins further ahead. The
 * chase succeeds when this cyclist draws level with or passes that rider. It fails when the rider
 * is missing, energy runs out, about 30 seconds of game time pass, or the cyclist falls back
 * toward the peloton. Success and failure both fall back to sharing effort.
 */
using UnityEngine;
using System.Linq;

/// <summary>
/// Attacks follow when breakaway catches up with the break away, prevents other rider to overtake breakaway. first protect the energy of your top guys. This action when you don't have any who can get into the breakaway.
/// </summary>
public class CyclistStateOffensiveFollowEscape : CyclistState
{
    /// <summary>
    /// Game seconds, counted with the fast-forward speed applied.
    /// </summary>
    public const float FOLLOW_ESCAPE_MAX_TIME = 30.000002f;
    Cyclist targetCyclist;
    float mapTileWidthCache;
    float defaultForceFactor;

    float timer;

    /// <summary>
    /// Recorded once at construction. If true, the cyclist must stay ahead of the peloton's start
    /// minus GROUPS_SPLITTING_GAP, or the action fails.
    /// </summary>
    bool actionStartedInPeloton;

    public CyclistStateOffensiveFollowEscape(Cyclist cyclistReference)
        : base(cyclistReference)
    {
        action = CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE;
        defaultForceFactor = 0.7f;
        // A force factor of 0.7 means this chase drains energy faster than sharing effort, which
        // uses 0.5.
        forceFactor = defaultForceFactor;
        actionStartedInPeloton = cyclist.Group.Type == GroupType.PELOTON;

        mapTileWidthCache = GameplayController.Instance.Map.RoadElementWidthInSceneValues;
        targetCyclist = FindFollowEscapeTargetCyclist();
        timer = FOLLOW_ESCAPE_MAX_TIME;
    }

    public override void UpdateState()
    {
        timer -= Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
        base.UpdateState();
    }

    public override bool IsPossible()
    {
        return targetCyclist != null && this.cyclist.EnoughEnergyForAction(action) && (actionStartedInPeloton == false || (actionStartedInPeloton && cyclist.Position.x > GameplayController.Instance.Peloton.GroupBegining - Globals.GROUPS_SPLITTING_GAP));
    }

    protected override bool IsFailed()
    {
        return targetCyclist == null || !this.cyclist.EnoughEnergyForAction(action) || timer <= 0 || (actionStartedInPeloton && cyclist.Position.x < GameplayController.Instance.Peloton.GroupBegining - Globals.GROUPS_SPLITTING_GAP);
    }

    protected override bool IsCompleted()
    {
        // The target is fixed for the whole action, so a rider who later drops behind still counts
        // as caught.
        return targetCyclist != null && targetCyclist.Position.x <= cyclist.Position.x;
    }

    protected override CyclistState GetFallbackStateInCaseOfSuccess()
    {
        // Even on success, base.Callback only installs this state if cyclist.ActionFinished
        // returns false.
        return new CyclistStateGroupShareEffort(cyclist);
    }

    protected override CyclistState GetFallbackStateInCaseOfFailure()
    {
        return new CyclistStateGroupShareEffort(cyclist);
    }

    private Cyclist FindFollowEscapeTargetCyclist()
    {
        // The distance filter already requires candidates to be ahead. The sign check below only
        // asserts if the computed gap is not positive.
        var results = GameplayController.Instance.Cyclists.FindAll(c => c.Position.x > cyclist.Position.x + mapTileWidthCache * 2 && (c.IsOffensive() || (c.Group != cyclist.Group && c.Group.GroupBegining > cyclist.Group.GroupBegining))).ToList();
        results = results.OrderByDescending(c => c.Position.x).ToList();
        if (results.Count > 0)
        {
            Cyclist candidate = results[0];
            float temp = candidate.Position.x - cyclist.Position.x;
            if (temp > 0)
            {
                return candidate;
            }
            else
            {
                Helpers.AssertError(false, "CyclistStateOffensiveFollowEscape::FindFollowEscapeTargetCyclist distance to target cyclist is wrong: " + temp);
            }
        }

        return null;
    }

    public override string GetActionName()
    {
        return CyclistStateHandler.GetActionOngoingName(action);
    }
}
