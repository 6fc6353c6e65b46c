/*
 * Describes a multiplayer event with two stages and its rewards. ParticipationReward pairs a
 * participation count with an item collection and exposes its C_SOFT amount, and PrizeReward
 * covers one rank band. The three jersey lookups scan their arrays in order and return the first
 * band that contains the rank, or null when none does.
 */
using System;
using UnityEngine;
using Belvinia.Entities.Inventory;

public class ParticipationReward
{
	public ParticipationReward(int _participations, ItemsCollection _reward)
	{
		participationsNeeded = _participations;
        reward = _reward;
	}

    public ItemsCollection reward;

	public int participationsNeeded { get; private set; }

    /// <summary>
    /// Returns the value of the first C_SOFT entry, or 0 when there is none or reward is null.
    /// </summary>
    public uint SoftCurrencyReward
    {
        get
        {
            uint rewardNum = 0;

            if (reward != null)
            {
                foreach (var item in reward)
                {
                    if (item.Key == "C_SOFT")
                    {
                        rewardNum = item.Value;
                        break;
                    }
                }
            }
            return rewardNum;
        }
    }
}

public class PrizeReward
{
    public ItemsCollection reward;

	/// <summary>
	/// LowThreshold is the numerically larger rank: a band with low 10 and high 4 covers ranks 4
	/// through 10.
	/// </summary>
	public PrizeReward(int _lowThreshold, int _highThreshold, ItemsCollection _reward)	{ HighThreshold = _highThreshold; LowThreshold = _lowThreshold; reward = _reward; }

	public int HighThreshold { get; private set; }

	public int LowThreshold { get; private set; }
};


public class MultiEventStaticData
{
	public string               EventID;

	public CompetitionType      Type;

	public string               EventName;

	public string               EventNameShort;

	public long                 LeftStageEtapeId;

	public long                 RightStageEtapeId;

	public string               LeftStageImage;

	public string               RightStageImage;

	public int                  MaxLeftStageParticipations;

	public int                  MaxRightStageParticipations;

	/// <summary>
	/// Computed on each read, so it follows later changes to either per-stage maximum.
	/// </summary>
	public int                  MaxtotalParticipations { get { return MaxLeftStageParticipations + MaxRightStageParticipations; } }

	public DateTime             StartTime;

	public DateTime             EndTime;

	public ParticipationReward[] ParticipationRewards;

    public PrizeReward[] YellowJerseyRewards;
    public PrizeReward[] GreenJerseyRewards;
    public PrizeReward[] PolkaDotJerseyRewards;

	public ItemsCollection GetYellowJerseyRewardForRank(int rank)
	{
		for (int i = 0; i < YellowJerseyRewards.Length; ++i)
		{
			// Bands are checked in array order, so overlapping bands resolve to the earlier one;
			// rank 3 against the band 10..4 fails because 3 < 4.
			if (rank <= YellowJerseyRewards[i].LowThreshold && rank >= YellowJerseyRewards[i].HighThreshold)
			{
				return YellowJerseyRewards[i].reward;
			}
		}
		return null;
	}

    public ItemsCollection GetGreenJerseyRewardForRank(int rank)
	{
		for (int i = 0; i < GreenJerseyRewards.Length; ++i)
		{
			if (rank <= GreenJerseyRewards[i].LowThreshold && rank >= GreenJerseyRewards[i].HighThreshold)
			{
				return GreenJerseyRewards[i].reward;
			}
		}
		return null;
	}

    public ItemsCollection GetPolkaDotJerseyRewardForRank(int rank)
	{
		for (int i = 0; i < PolkaDotJerseyRewards.Length; ++i)
		{
			if (rank <= PolkaDotJerseyRewards[i].LowThreshold && rank >= PolkaDotJerseyRewards[i].HighThreshold)
			{
				return PolkaDotJerseyRewards[i].reward;
			}
		}
		return null;
	}
}
