using UnityEngine;
using System.Linq;

/// <summary>
/// Base for one rider tactic. A state holds a target speed and a force factor, and it hands control
/// to the next state when it finishes or fails.
/// </summary>
public abstract class CyclistState
{
    protected CyclistActionType action;
    protected Cyclist cyclist;
    protected float wantedVelocity;
    protected bool wantedVelocityNotDependantOnSlopes;

    /// <summary>
    /// Whether this action would prefer to ride on the part of the road that is more to the left. Checked at CyclistStimuliCollector
    /// </summary>
    public bool TryToRideOnLeftSideOfTheRoad
    {
        get;
        protected set;
    }

    /// <summary>
    /// The setter clamps every assignment into 0..1. For example, -0.2 is stored as 0 and 1.5 is
    /// stored as 1.
    /// </summary>
    private float _forceFactor;
    /// <summary>
    /// When an action has forceFactor = 0, cyclists energy doesnt lower during action. (f.ex. AbsenceOfAction always has 0, meaning that cyclist is resting).
    /// </summary>
    protected float forceFactor
    {
        get
        {
            return _forceFactor;
        }
        set
        {
            if (value < 0)
                _forceFactor = 0;
            else if (value > 1)
                _forceFactor = 1;
            else
                _forceFactor = value;
        }
    }


    public CyclistState(Cyclist cyclistReference)
    {
        cyclist = cyclistReference;
        // Subclasses overwrite this action in their constructors. It stays only when a state type
        // does not set its own action.
        action = CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE;
        // The starting target is the current speed, so a new state asks for no change in speed
        // until it computes its own target.
        wantedVelocity = cyclist.ForwardVelocity;
        wantedVelocityNotDependantOnSlopes = false;
        this.forceFactor = 0;
    }

    /// <summary>
    /// Called when a cyclist enters this state.
    /// </summary>
    public virtual void OnEnterState()
    {
    }

    /// <summary>
    /// Called when a cyclist updates this state.
    /// </summary>
    public virtual void UpdateState()
    {
        // Completion is checked before failure. If both are true on the same frame, the success
        // path wins.
        if (IsCompleted()) Callback(CallbackType.ACTION_FINISHED);
        else if (IsFailed()) Callback(CallbackType.ACTION_FAILED);
    }

    /// <summary>
    /// Called when an action finishes or fails, actually calls the next state from the handler
    /// </summary>
    public virtual void Callback(CallbackType type)
    {
        switch (type)
        {
            case CallbackType.ACTION_FINISHED:
                // The fallback state is used only when the cyclist does not take the finished
                // action itself (ActionFinished returns false).
                if (!this.cyclist.ActionFinished(action)) this.cyclist.State = GetFallbackStateInCaseOfSuccess();
                break;
            case CallbackType.ACTION_FAILED:
                // A null fallback from GetFallbackState is assigned as the new state just as it
                // is.
                this.cyclist.State = GetFallbackStateInCaseOfFailure();
                break;
        }
    }

    /// <summary>
    /// Get the desired fallback state
    /// </summary>
    /// <returns></returns>
    protected virtual CyclistState GetFallbackState()
    {
        return null;
    }

    /// <summary>
    /// Get the desired fallback state in case of success, if null uses the general GetFallbackState()
    /// </summary>
    /// <returns></returns>
    protected virtual CyclistState GetFallbackStateInCaseOfSuccess()
    {
        return GetFallbackState();
    }

    /// <summary>
    /// Get the desired fallback state in case of failure, if null uses the general GetFallbackState()
    /// </summary>
    /// <returns></returns>
    protected virtual CyclistState GetFallbackStateInCaseOfFailure()
    {
        return GetFallbackState();
    }

    /// <summary>
    /// Determines if the cyclist needs this action or not.
    /// </summary>
    /// <returns></returns>
    public virtual bool IsPossible()
    {
        return true;
    }

    /// <summary>
    /// Determines if the cyclist fails the action.
    /// </summary>
    /// <returns></returns>
    protected virtual bool IsFailed()
    {
        return false;
    }

    /// <summary>
    /// Determines if the cyclist completed the action.
    /// </summary>
    /// <returns></returns>
    protected virtual bool IsCompleted()
    {
        return false;
    }

    /// <summary>
    /// Called when a cyclist exits this state.
    /// </summary>
    public virtual void OnExitState()
    {
        // After exit the reference is cleared, so any later call that reads cyclist on this
        // instance would fail.
        cyclist = null;
    }

    /// <summary>
    /// Get the on-going action name to be displayed on the cyclist panel.
    /// </summary>
    /// <returns></returns>
    public virtual string GetActionName()
    {
        return string.Empty;
    }
    /// <summary>
    /// Calculates the force needed to complete the current state. Uses friction constant to make sure that cyclists with different weights can have the same wantedVelocity
    /// </summary>
    /// <param name="wantedVelocityOverride"></param>
    /// <returns></returns>
    public float NeededForce(float wantedVelocityOverride = -1)
    {
        // Prevents a really odd occassion where max speed is smaller than min speed.
        this.wantedVelocity = this.wantedVelocity > 0 ? this.wantedVelocity : 0;
        // Any override that is not positive (the default is -1) means the state's own
        // wantedVelocity is used.
        float wantedVelocity = wantedVelocityOverride > 0 ? wantedVelocityOverride : this.wantedVelocity;
        float currentVelocity = cyclist.ForwardVelocity;
        float deltaVelocity = 0;

        // When the speed is set by an override or the state ignores slopes, the target is taken as
        // it is with no slope correction.
        if (wantedVelocityNotDependantOnSlopes || wantedVelocityOverride > 0) // If speed is set manually (one altitude, etc) top speed shouldn't depend on slopes velocity/force calularion
        {
            deltaVelocity = wantedVelocity - currentVelocity;
        }
        else
        {
            // The cast truncates toward zero, so the angle becomes a whole degree that can index
            // the sine table.
            int roundedZAngle = (int)cyclist.TransformCache.localEulerAngles.z;
            roundedZAngle = (roundedZAngle + 360) % 360; // Angle might end up being negative, this takes care of it by adding 360 degrees
            float slopeAngle = PhysicsHelpers.TrigonometrySineCache[roundedZAngle];

            // The target speed drops by 30% of the slope sine. For example, with a target of 10
            // and a sine of 0.5, the slope target is 10 - 10*0.5*0.3 = 8.5.
            float wantedVelocityOnSlope = wantedVelocity - wantedVelocity * slopeAngle * 0.3f;
            deltaVelocity = wantedVelocityOnSlope - currentVelocity;
        }

        // A smaller divisor gives a stronger response. Overridden speeds use 1.5, and slope-based
        // speeds use 4.
        float frictionConstant = wantedVelocityOverride > 0 ? 1.5f : 4f; // f=m*a, therefore 0.25 is simply 1 / 4 ##can't use deltaVelocity / deltaTime because doesnt have meaning, thus a magic number

        // The force grows with weight. With weight 70 and a speed gap of 2, the force is 70*2/4 =
        // 35, or 70*2/1.5 ≈ 93.3 with an override.
        float neededForce = cyclist.Data.StaticData.Weight * deltaVelocity / frictionConstant;//so for example it takes twice as much frictionCoefficent to increase speed by 1 to a heavier cyclist
        return neededForce;
    }

    public float PredefinedForceFactor()
    {
        return this.forceFactor;
    }

    /// <summary>
    /// Returns the current action type.
    /// </summary>
    /// <returns></returns>
    public CyclistActionType GetActionType()
    {
        return action;
    }

    /// <summary>
    /// Returns whether the given action is possible or not.
    /// </summary>
    /// <returns></returns>
    public static bool IsPossible(Cyclist cyclist, CyclistActionType action)
    {
        switch (action)
        {
            case CyclistActionType.GROUP_MATCH_PACE:
                return new CyclistStateGroupMatchPace(cyclist).IsPossible();
            case CyclistActionType.GROUP_REACH_FRONT:
                return new CyclistStateGroupReachFrontOfTheGroup(cyclist).IsPossible();
            case CyclistActionType.GROUP_SHARE_EFFORT:
                return new CyclistStateGroupShareEffort(cyclist).IsPossible();
            case CyclistActionType.GROUP_SLIPSTREAM:
                return new CyclistStateGroupSlipstream(cyclist).IsPossible();
            case CyclistActionType.SPRINTING_CREATE_TRAIN:
                return new CyclistStateSprintingCreateTrain(cyclist, null).IsPossible();
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
                return new CyclistStateSprintingAttackWithTrain(cyclist, null).IsPossible();
            case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
                return new CyclistStateSprintingSprintWithSomeone(cyclist, null).IsPossible();
            case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
                return new CyclistStateOffensiveGiveAllYouHave(cyclist).IsPossible();
            case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
                return new CyclistStateOffensiveTryToEscape(cyclist).IsPossible();
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
                return new CyclistStateOffensiveFollowEscape(cyclist).IsPossible();
            case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
                return new CyclistStateRecoveryAwaitNextGroup(cyclist).IsPossible();
            case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
                return new CyclistStateRecoveryTryToFinishTheStage(cyclist).IsPossible();
        }
        return false;
    }

    /// <summary>
    /// Sets the state of the cyclist to the given action type.
    /// </summary>
    /// <returns></returns>
    public static void MakeAction(Cyclist cyclist, CyclistActionType action)
    {
        switch (action)
        {
            case CyclistActionType.GROUP_MATCH_PACE:
                if (cyclist.State.GetActionType() != CyclistActionType.GROUP_MATCH_PACE)
                    cyclist.State = new CyclistStateGroupMatchPace(cyclist);
                break;
            case CyclistActionType.GROUP_REACH_FRONT:
                if (cyclist.State.GetActionType() != CyclistActionType.GROUP_REACH_FRONT)
                    cyclist.State = new CyclistStateGroupReachFrontOfTheGroup(cyclist);
                break;
            case CyclistActionType.GROUP_SLIPSTREAM:
                if (cyclist.State.GetActionType() != CyclistActionType.GROUP_SLIPSTREAM)
                    cyclist.State = new CyclistStateGroupSlipstream(cyclist);
                break;
            case CyclistActionType.GROUP_SHARE_EFFORT:
                if (cyclist.State.GetActionType() != CyclistActionType.GROUP_SHARE_EFFORT)
                    cyclist.State = new CyclistStateGroupShareEffort(cyclist);
                break;
            case CyclistActionType.SPRINTING_CREATE_TRAIN:
                if (cyclist.State.GetActionType() != CyclistActionType.SPRINTING_CREATE_TRAIN)
                    cyclist.State = new CyclistStateSprintingCreateTrain(cyclist, null);
                break;
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
                if (cyclist.State.GetActionType() != CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN)
                    cyclist.State = new CyclistStateSprintingAttackWithTrain(cyclist, null);
                break;
            case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
                if (cyclist.State.GetActionType() != CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE)
                    cyclist.State = new CyclistStateSprintingSprintWithSomeone(cyclist, null);
                break;
            case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
                if (cyclist.State.GetActionType() != CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE)
                    cyclist.State = new CyclistStateOffensiveGiveAllYouHave(cyclist);
                break;
            case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
                cyclist.State = new CyclistStateOffensiveTryToEscape(cyclist);
                break;
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
                cyclist.State = new CyclistStateOffensiveFollowEscape(cyclist);
                break;
            case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
                cyclist.State = new CyclistStateRecoveryAwaitNextGroup(cyclist);
                break;
            case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
                if (cyclist.State.GetActionType() != CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE)
                    cyclist.State = new CyclistStateRecoveryTryToFinishTheStage(cyclist);
                break;
        }
    }
}
