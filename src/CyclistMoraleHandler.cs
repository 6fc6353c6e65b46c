/*
 * Keeps a cyclist's morale points for one stage, adds configured bonuses when events happen, and
 * lets the cyclist spend all morale on a timed booster. Reset loads points, taking player cyclists
 * from stored morale data and deriving AI cyclists' points from their overall rating, then applies
 * the stage-profile bonus. Update checks group changes every five scaled seconds, counts the
 * booster down and lets AI cyclists trigger it. Each bonus is counted in
 * notSavedMoraleInfluencesQuantities, and for player cyclists StageFinished replays those counts
 * into the stored morale data.
 */
using System.Collections.Generic;
using UnityEngine;

public class CyclistMoraleHandler
{
    public int MoralePoints;
    /// <summary>
    /// Counts of each influence type earned since Reset or the last booster; StageFinished replays
    /// each entry that many times.
    /// </summary>
    public Dictionary<MoraleInfluenceType, int> notSavedMoraleInfluencesQuantities = new Dictionary<MoraleInfluenceType, int>();
    private Cyclist cyclist;
    private float moraleUsageTimer;
    /// <summary>
    /// The booster ends as soon as the cyclist's action differs from this one.
    /// </summary>
    private CyclistActionType actionOfCyclistWhenStartedBooster;
    /// <summary>
    /// Set by a booster so StageFinished clears stored influences before replaying new ones.
    /// </summary>
    private bool toResetMoraleAfterStage;
    private float startingMoraleBoosterTime;

    private float groupTypeChangeUpdateTimer = 1f;
    private GroupType previousGroupType = GroupType.PELOTON;
    private CyclistActionType previousCyclistAction;

    public CyclistMoraleHandler(Cyclist _cyclist)
    {
        this.cyclist = _cyclist;
    }

    public void Setup()
    {

    }

    public void Reset()
    {
        notSavedMoraleInfluencesQuantities.Clear();

        if (cyclist.IsPlayerCyclist)
        {
            MoralePoints = Singleton<BelviniaManager>.Instance.GetCyclistMoraleData(cyclist.Data.StaticData.CyclistId).GetMoraleTotalValue();
        }
        else
        {
            float overallDataPercentage = Mathf.Min(cyclist.Data.GetOverallValue() / 100f, 1f);
            // AI morale is half the league maximum scaled by overall rating capped at 100, so a
            // maximum of 100 and an overall of 80 give 40, truncated by the cast.
            MoralePoints = (int)(Singleton<GameDataManager>.Instance.MoraleMaxValue[cyclist.Data.StaticData.LeagueLevel] * overallDataPercentage * .5f);
        }

        // The first group check then compares against the peloton, so starting in a group ahead
        // already counts as an escape.
        previousGroupType = GroupType.PELOTON;

        CheckProfileCompatibilityWithCyclistSpeciality();
    }

    public void Update()
    {
        CheckIfGroupChanged();

        // Both an action change and timeout end the booster by zeroing the timer.
        if (moraleUsageTimer > 0f)
        {
            moraleUsageTimer -= UnityEngine.Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
            if (actionOfCyclistWhenStartedBooster != this.cyclist.State.GetActionType())
            {
                MoraleBoosterEnded();
            }
            else if(moraleUsageTimer <= 0f)
            {
                MoraleBoosterEnded();
            }
        }

        if (!cyclist.IsPlayerCyclist && !GameplayController.Instance.MoraleUsageBlocked)
        {
          CyclistActionType currentCyclistAction = cyclist.State.GetActionType();
          // Fires only on the frame the action switches into giving everything, and
          // previousCyclistAction is updated every frame, so staying in that action gives no
          // second roll.
          if (currentCyclistAction == CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE && previousCyclistAction != currentCyclistAction)
          {
            float chanceToSpendMorale = cyclist.Data.StaticData.Type == CyclistType.SPRINTER ? 0.8f : 1f;
            if (UnityEngine.Random.Range(0f, 1f) < chanceToSpendMorale)
            {
              UseMoraleBooster();
            }
          }

          previousCyclistAction = currentCyclistAction;
        }
    }

    public void StageFinished(bool isMultiplayer)
    {
        // Zero or negative morale discards all stored influences, including this stage's. Stored
        // data is updated after the stage either way.
        if (cyclist.IsPlayerCyclist) // Apply morale influences for the player's cyclist
        {
            CyclistMoraleData moraleData = Singleton<BelviniaManager>.Instance.GetCyclistMoraleData(cyclist.Data.StaticData.CyclistId);
            if (MoralePoints <= 0)
            {
                moraleData.ClearAllInfluences();
            }
            else
            {
                if (toResetMoraleAfterStage)
                {
                    moraleData.ClearAllInfluences();
                }

                foreach (KeyValuePair<MoraleInfluenceType, int> pair in notSavedMoraleInfluencesQuantities)
                {
                    for (int i = 0; i < pair.Value; i++)
                    {
                        moraleData.ApplyInfluence(pair.Key, false);
                    }
                }
            }

            moraleData.UpdateMoraleDataAfterStage();
        }
    }

    public void UseMoraleBooster()
    {
        CyclistActionType actionType = cyclist.State.GetActionType();
        // Outside these three offensive actions the call does nothing.
        if (actionType == CyclistActionType.OFFENSIVE_TRY_ESCAPE ||
            actionType == CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE ||
            actionType == CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE)
        {
            int maxUsableMorale = Mathf.Min(MoralePoints, Singleton<GameDataManager>.Instance.MoraleMaxValue[cyclist.Data.StaticData.LeagueLevel]);
            // The divide and multiply cancel, so the booster lasts one scaled second per usable
            // point; 30 points give 30 seconds.
            startingMoraleBoosterTime = maxUsableMorale / 2f * 2f;
            moraleUsageTimer = startingMoraleBoosterTime;
            actionOfCyclistWhenStartedBooster = actionType;
            // All morale is spent and this stage's earlier influences are dropped, while later
            // influences still accumulate.
            notSavedMoraleInfluencesQuantities.Clear();
            MoralePoints = 0;
            toResetMoraleAfterStage = true;
        }
    }

    public bool IsUsingMoraleBooster()
    {
        return moraleUsageTimer > 0f;
    }

    private void MoraleBoosterEnded()
    {
        moraleUsageTimer = 0f;
    }

    /******************* @Callbacks *******************/
    public float GetMoralePointsPercentage()
    {
        // Fraction of the league maximum, capped at 1.
        return Mathf.Min((float)MoralePoints / Singleton<GameDataManager>.Instance.MoraleMaxValue[cyclist.Data.StaticData.LeagueLevel], 1f);
    }

    private void CheckIfGroupChanged()
    {
        groupTypeChangeUpdateTimer -= UnityEngine.Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed(); // To check it one delta second after the start of the race and once every x seconds
        if (groupTypeChangeUpdateTimer <= 0f)
        {
            // Later checks run every five scaled seconds.
            groupTypeChangeUpdateTimer = 5f;

            // Relies on GroupType ordering: moving from GROUP or lower to above it is an escape,
            // and the reverse applies ESCAPE_CACHED.
            if (previousGroupType <= GroupType.GROUP && cyclist.Group.Type > GroupType.GROUP)
            {
                ApplyInfluence(MoraleInfluenceType.SUCCESSFUL_ESCAPE);
            }
            else if (previousGroupType > GroupType.GROUP && cyclist.Group.Type <= GroupType.GROUP)
            {
                ApplyInfluence(MoraleInfluenceType.ESCAPE_CACHED);
            }

            previousGroupType = cyclist.Group.Type;
        }
    }

    public void CheckProfileCompatibilityWithCyclistSpeciality()
    {
        // Sprinters are rewarded on flat, team time trial and time trial stages, rouleurs on flat
        // and team time trial stages, baroudeurs on bumpy and CLOBBERSTONE stages, and climbers on
        // mountain stages; other pairings get nothing.
        switch (GameplayController.Instance.Map.EtapeData.StaticData.SubType)
        {
            case EtapeSubType.NORMAL_FLAT:
            case EtapeSubType.TEAM_TIME_TRIAL:
                if (cyclist.Data.StaticData.Type == CyclistType.ROULEUR || cyclist.Data.StaticData.Type == CyclistType.SPRINTER)
                {
                    ApplyInfluence(MoraleInfluenceType.PROFILE_OF_STAGE_COMPATIBLE_WITH_SPECIALITY);
                }
                break;
            case EtapeSubType.NORMAL_BUMPY:
            case EtapeSubType.CLOBBERSTONE:
                if (cyclist.Data.StaticData.Type == CyclistType.BAROUDEUR)
                {
                    ApplyInfluence(MoraleInfluenceType.PROFILE_OF_STAGE_COMPATIBLE_WITH_SPECIALITY);
                }
                break;
            case EtapeSubType.NORMAL_MOUNTAIN:
                if (cyclist.Data.StaticData.Type == CyclistType.CLIMBER)
                {
                    ApplyInfluence(MoraleInfluenceType.PROFILE_OF_STAGE_COMPATIBLE_WITH_SPECIALITY);
                }
                break;
            case EtapeSubType.TIME_TRIAL:
                if (cyclist.Data.StaticData.Type == CyclistType.SPRINTER)
                {
                    ApplyInfluence(MoraleInfluenceType.PROFILE_OF_STAGE_COMPATIBLE_WITH_SPECIALITY);
                }
                break;
        }
    }

    public void OnGatePassed(int rank)
    {
        // Only first place at a gate earns morale.
        if (rank == 1)
        {
            ApplyInfluence(MoraleInfluenceType.FIRST_ON_GATE);
        }
    }

    private void ApplyInfluence(MoraleInfluenceType moraleType)
    {
        // Points change immediately, and the count is kept so StageFinished can store the same
        // influence later.
        int influenceQuantity = Singleton<GameDataManager>.Instance.MoraleInfluences[moraleType];
        if (notSavedMoraleInfluencesQuantities.ContainsKey(moraleType))
        {
            notSavedMoraleInfluencesQuantities[moraleType]++;
        }
        else
        {
            notSavedMoraleInfluencesQuantities.Add(moraleType, 1);
        }

        MoralePoints += influenceQuantity;
    }

    public void DebugApplyInfluence(MoraleInfluenceType moraleType)
    {
        // Logs at error level, then applies exactly like a normal influence.
        Debug.LogError("DebugApplyInfluence");
        ApplyInfluence(moraleType);
    }
}
