/*
 * Static description of one weekly event: stage ids and images, per-stage participation limits,
 * event period, participation reward tiers and rank-based reward tiers for three jerseys. Each
 * lookup method walks its tier array in order and returns the reward of the first tier containing
 * the rank, or null if none does.
 */
using System;
using Belvinia.Entities.Inventory;
using UnityEngine;
using Random = UnityEngine.Random;

public class WeeklyEventStaticData 
{
    public string EventID;
	public string EventName;
	public long LeftStageEtapeId;
	public long RightStageEtapeId;
	public string LeftStageImage;
	public string RightStageImage;
	public int MaxLeftStageParticipations;
	public int MaxRightStageParticipations;
    public int MaxtotalParticipations { get { return MaxLeftStageParticipations + MaxRightStageParticipations; } }
	public DateTime StartTime;
	public DateTime EndTime;
	public ParticipationReward[] ParticipationRewards;
    public PrizeReward[] YellowJerseyRewards;
    public PrizeReward[] GreenJerseyRewards;
    public PrizeReward[] PolkaDotJerseyRewards;

    public ItemsCollection GetYellowJerseyRewardForRank(int rank)
    {
        foreach (PrizeReward rew in YellowJerseyRewards)
        {
            // A tier covers ranks from HighThreshold up to LowThreshold inclusive, e.g. 1 and 3
            // cover ranks 1 to 3; rank 0, used for an unknown rank, matches only a tier whose
            // HighThreshold is 0 or less.
            if (rank <= rew.LowThreshold && rank >= rew.HighThreshold)
            {
                return rew.reward;
            }
        }
        return null;
    }

    public ItemsCollection GetGreenJerseyRewardForRank(int rank)
    {
        foreach (PrizeReward rew in GreenJerseyRewards)
        {
            if (rank <= rew.LowThreshold && rank >= rew.HighThreshold)
            {
                return rew.reward;
            }
        }
        return null;
    }

    public ItemsCollection GetPolkaDotJerseyRewardForRank(int rank)
    {
        foreach (PrizeReward rew in PolkaDotJerseyRewards)
        {
            if (rank <= rew.LowThreshold && rank >= rew.HighThreshold)
            {
                return rew.reward;
            }
        }
        return null;
    }
}
