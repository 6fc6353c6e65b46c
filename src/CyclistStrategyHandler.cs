/*
 * Base for per-cyclist AI strategy. It holds an objective, a gate of interest and a rival, and
 * exposes virtual hooks whose defaults are empty or return false or null, to be replaced by
 * subclasses. It also shares two position checks that read the cyclist's group type and distance
 * along the map.
 */
using UnityEngine;

public class CyclistStrategyHandler
{
    // attributes
    public CyclistAIObjectiveStaticData Objective { get; protected set; }
    public bool IsStrategyExecutor { get; protected set; }
    public Gate Poi { get; protected set; }
    public Cyclist Rival { get; protected set; }

    // cyclist reference
    protected Cyclist cyclist;

    public CyclistStrategyHandler(Cyclist _cyclist, CyclistAIObjectiveStaticData _objective, Gate _poi, Cyclist _rival)
    {
        cyclist = _cyclist;
        Objective = _objective;
        Poi = _poi;
        Rival = _rival;
    }

    public virtual void Setup()
    { }

    public virtual void Reset()
    { }

    /// <summary>
    /// Changes the gate and rival only. Objective and IsStrategyExecutor keep their values.
    /// </summary>
    public virtual void Reset(Gate _poi, Cyclist _rival)
    {
        Poi = _poi;
        Rival = _rival;
    }

    public virtual void Update()
    { }

    public virtual bool ActionFinished(CyclistActionType action)
    {
        return false;
    }

    public virtual void RevalidateAction(bool actionFinished = false)
    { }

    public virtual CyclistExecutorStrategyHandler GetExecutorStrategyHandler()
    {
        return null;
    }

    public bool IsInPeloton()
    {
        // Depends on enum order: any GroupType whose value is at or below GENERIC_LOW_EFFORT
        // counts as peloton.
        return cyclist.Group.Type <= GroupType.GENERIC_LOW_EFFORT;
    }

    public bool IsInStageBegining()
    {
        // With a map length of 1000, this is true while x is below 660.
        return cyclist.Position.x < GameplayController.Instance.Map.LengthInSceneValue * 0.66f;
    }
}
