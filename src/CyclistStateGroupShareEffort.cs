using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Tries to share effort with the rest of the team. Is constantly pitstopping, as long as there is other cyclists in the action. By default 50% force
/// </summary>
public class CyclistStateGroupShareEffort : CyclistState
{
    private const float DEFAULT_EXCHANGE_TIME = 3.0f;
    private const float UPDATE_TIME = 1.0f;

    private float mapTileWidthCache;
    private float exchangeTimer;
    private float updateTimer;
    private Cyclist leadingCyclist;

    protected float defaultForceFactor;

    List<Cyclist> exchangingGroupmates = new List<Cyclist>();
    public int PositionInGroup { get; private set; }

    /// <summary>
    /// Tries to share effort with your teammates constantly within a group, few cyclist at the front pitstop to though. 
    /// </summary>
    /// <param name="cyclistReference"></param>
    public CyclistStateGroupShareEffort(Cyclist cyclistReference)
        : base(cyclistReference)
    {
        action = CyclistActionType.GROUP_SHARE_EFFORT;
        defaultForceFactor = 0.5f;
        forceFactor = defaultForceFactor;
        wantedVelocityNotDependantOnSlopes = true;

        mapTileWidthCache = GameplayController.Instance.Map.RoadElementWidthInSceneValues;
        exchangeTimer = GetExchangeTime();
        updateTimer = UPDATE_TIME;

        // Builds the rotation as soon as the state is created. Riders not yet in it are added at
        // the end.
        SetSharingEffortGroupmates();
    }

    public override void OnEnterState()
    {
        //get reference of whos sharing with this group we belong to. If no one, make us to lead the group

        UpdateSharingEffortGroupmates(true);

        cyclist.TargetLane = (int)RoadLane.RIGHT;
    }

    public override void UpdateState()
    {
        float deltaTime = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();

        if (PositionInGroup == 0) //I'm the leading cyclist taking wind hit all the time
        {
            forceFactor = defaultForceFactor;
            cyclist.TargetLane = (int)RoadLane.CENTER_RIGHT;
        }
        else if (leadingCyclist != null) //not leading, so don't waste any energy. Its nearly infinite energy since zero drag coefficent, will recover anyways.
        {
            forceFactor = 0f;

            int positionInOverallGroup;

            // Riders past the halfway point move up the middle lane, and their slots fold back
            // toward the front.
            if (PositionInGroup > exchangingGroupmates.Count / 2) // If cyclist are behind leader more than halfway, its time to charge through and take turn.
            {
                // For example, with 6 riders and a position of 4: 4 % 3 = 1, and |1 - 3| = 2, so
                // the rider is aimed two slots behind the leader.
                positionInOverallGroup = Mathf.Abs(PositionInGroup % Mathf.CeilToInt((float)exchangingGroupmates.Count / 2f) - exchangingGroupmates.Count / 2);
                cyclist.TargetLane = (int)RoadLane.CENTER_INSIDE; // if you go as middle the wind isnt really that bad and speed is higher.
            }
            else
            {
                positionInOverallGroup = PositionInGroup;
                cyclist.TargetLane = (int)RoadLane.RIGHT;
            }

            float assignedPositionBehindLeader = (leadingCyclist.Position.x - mapTileWidthCache * 1.45f * positionInOverallGroup);
            float deltaPosition = (assignedPositionBehindLeader - cyclist.Position.x);

            float velocityByDeltaPosition = deltaPosition / mapTileWidthCache * 5f * deltaTime + 1f;
            // The upper limit is 1.1, lower than in other states, so riders catch the leader more
            // slowly.
            velocityByDeltaPosition = velocityByDeltaPosition < 0.8 ? 0.8f : velocityByDeltaPosition > 1.1 ? 1.1f : velocityByDeltaPosition;
            wantedVelocity = leadingCyclist.ForwardVelocity * velocityByDeltaPosition;
        }

        //Find the leading cyclist and update positions
        if (this.leadingCyclist == null || this.leadingCyclist.State.GetActionType() != CyclistActionType.GROUP_SHARE_EFFORT)
        {
            this.PositionInGroup = 0;
            this.leadingCyclist = cyclist;

            UpdateSharingEffortGroupmates(true);

            exchangeTimer = GetExchangeTime();
            updateTimer = UPDATE_TIME;
        }

        // Only the leader runs the timers. The update timer re-reads the group, and the exchange
        // timer also rotates the last rider to the front.
        if (PositionInGroup == 0 || this.leadingCyclist == cyclist)
        {

            updateTimer -= deltaTime;
            exchangeTimer -= deltaTime;

            if (updateTimer <= 0 || exchangeTimer <= 0)
            {
                bool toExchange = false;
                if (exchangeTimer <= 0)
                {
                    exchangeTimer = GetExchangeTime();
                    toExchange = true;
                }
                updateTimer = UPDATE_TIME;
                UpdateSharingEffortGroupmates(false, toExchange);
            }
        }

        base.UpdateState();
    }

    public override void OnExitState()
    {
        cyclist.TargetLane = (int)RoadLane.NULL;
        base.OnExitState();
    }

    public override bool IsPossible()
    {
        // This action is only possible outside the peloton, and it needs a known leader.
        return cyclist.Group.Type != GroupType.PELOTON && this.leadingCyclist != null && this.cyclist.EnoughEnergyForAction(action);
    }

    protected override bool IsFailed()
    {
        return cyclist.Group.Type == GroupType.PELOTON || this.leadingCyclist == null || this.leadingCyclist.State.GetActionType() != CyclistActionType.GROUP_SHARE_EFFORT || !this.cyclist.EnoughEnergyForAction(action);
    }

    protected override bool IsCompleted()
    {
        return false;
    }

    private void SetSharingEffortGroupmates(bool toExchange = false)
    {
        this.exchangingGroupmates = cyclist.Group.Cyclists.FindAll(c => c.State.GetActionType() == CyclistActionType.GROUP_SHARE_EFFORT);

        if (exchangingGroupmates != null && exchangingGroupmates.Count > 0)
        {
            // Orders riders by the positions they currently hold. In exchange mode the last rider
            // moves to the front and becomes the new leader.
            exchangingGroupmates = exchangingGroupmates.OrderBy(c => (c.State as CyclistStateGroupShareEffort).PositionInGroup).ToList();

            if (toExchange)
            {
                Cyclist cyclistWithTheHighestPeek = exchangingGroupmates[exchangingGroupmates.Count - 1];
                exchangingGroupmates.Remove(cyclistWithTheHighestPeek);
                exchangingGroupmates.Insert(0, cyclistWithTheHighestPeek);
            }
        }

        leadingCyclist = (exchangingGroupmates != null && exchangingGroupmates.Count > 0) ? exchangingGroupmates[0] : null;
        // A cyclist not yet in the list joins last, with fresh timers.
        if (!exchangingGroupmates.Contains(cyclist))
        {
            exchangingGroupmates.Add(cyclist);
            this.PositionInGroup = exchangingGroupmates.Count - 1;
            exchangeTimer = GetExchangeTime();
            updateTimer = UPDATE_TIME;
        }
        if (PositionInGroup <= 0) leadingCyclist = cyclist;
    }

    private void UpdateSharingEffortGroupmates(bool reset = false, bool toExchange = false)
    {
        SetSharingEffortGroupmates(toExchange);

        // Pushes the shared list, the leader and each index to every groupmate, so they all see
        // the same order.
        for (int i = 0; i < exchangingGroupmates.Count; i++)
        {
            // Every entry was selected because its action is share effort, so the cast is expected
            // to succeed.
            CyclistStateGroupShareEffort state = exchangingGroupmates[i].State as CyclistStateGroupShareEffort;
            state.UpdateGroupPosition(i);
            if (reset) state.ResetExchangeTimer();
            state.UpdateSharingEffortGroupmates(this.exchangingGroupmates, this.leadingCyclist);
        }
    }

    private void UpdateSharingEffortGroupmates(List<Cyclist> _groupmates, Cyclist _leadingCyclist)
    {
        this.exchangingGroupmates = _groupmates;
        this.leadingCyclist = _leadingCyclist;
    }

    public void UpdateGroupPosition(int _positionInGroup)
    {
        this.PositionInGroup = _positionInGroup;
    }

    public void ResetExchangeTimer()
    {
        this.exchangeTimer = GetExchangeTime();
        this.updateTimer = UPDATE_TIME;
    }

    /// <summary>
    /// When alone, exchange time always default value. Bigger groups means more teammates to is to share with. Keep in mind that the more you are behind the leader, the bigger the boost.
    /// </summary>
    /// <returns></returns>
    public float GetExchangeTime()
    {
        // Uses integer division. With 4 riders, 3 + 20/4 = 8 seconds. With 3 riders, 3 + 6 = 9
        // seconds. An empty list gives 3 seconds.
        return exchangingGroupmates.Count > 0 ? DEFAULT_EXCHANGE_TIME + 20 / exchangingGroupmates.Count : DEFAULT_EXCHANGE_TIME;
    }

    public override string GetActionName()
    {
        if (cyclist.Group.Cyclists.Count <= 1)
            return CyclistStateHandler.GetActionOngoingNameWhenAloneInGroup(action);
        return CyclistStateHandler.GetActionOngoingName(action);
    }

    /// <summary>
    /// True when no other rider in the rotation (other than ignoreCyclist) holds a higher position.
    /// Only the last one may be wheel-sucked.
    /// </summary>
    public bool IsLast(Cyclist ignoreCyclist)
    {
        for (int i = 0; i < exchangingGroupmates.Count; i++)
        {
            if (exchangingGroupmates[i] != cyclist && exchangingGroupmates[i] != ignoreCyclist)
            {
                if (
                        exchangingGroupmates[i].State is CyclistStateGroupShareEffort &&
                        (exchangingGroupmates[i].State as CyclistStateGroupShareEffort).PositionInGroup > PositionInGroup
                    )
                    return false;
            }
        }
        return true;
    }
}
