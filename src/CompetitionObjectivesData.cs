/*
 * Tracks a competition's five-star objective ladder. UpdateObjectives feeds per-star progress
 * counters after each stage. Those counters are compared against the static targets in
 * CompetitionReference.StaticData.ObjectivesStaticData and become claimable once every non-zero
 * target of the current star is met. CurrentStarToAchieve (1 to 5) is the shared cursor: counters,
 * flags and getters all use slot CurrentStarToAchieve - 1, so progress made on one star never
 * counts toward another. Claim adds currencies, then XP, and only then marks the star claimed and
 * advances. SaveToJson and LoadFromJson round-trip the state as a sparse string-valued table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameAnalyticsSDK;
using FenvaLin.Player;
using UnityEngine;

/// <summary>
/// Holds no static targets itself; every threshold and reward is read live through
/// CompetitionReference, which needs StaticData and ObjectivesStaticData set before any update,
/// getter or claim.
/// </summary>
public class CompetitionObjectivesData
{
	#region VARIABLES
	public CompetitionStateData CompetitionReference;

	/// <summary>
	/// One flag per star. It is recomputed for the current star by
	/// UpdateCurrentObjectivesStateIfAchieved and restored from the "IsAchieved_n" keys on load.
	/// </summary>
	private bool[] IsObjectiveAchieved;
	/// <summary>
	/// Set per star inside Claim's completion callback. A star whose flag is true fails the claim
	/// test, which is what blocks a second reward for it.
	/// </summary>
	private bool[] IsObjectiveRewardClaimed;
	/// <summary>
	/// Re-entry guard for Claim. It is set at the start and cleared when the reward chain finishes
	/// or AddCurrencies reports an exception, so a second call while currencies or XP are pending
	/// returns immediately.
	/// </summary>
	private bool isNowClaiming;

	/// <summary>
	/// Each of these ten lists has five slots, one per star, indexed by CurrentStarToAchieve - 1.
	/// Only the slot of the star currently being pursued changes during play.
	/// </summary>
	private List<int> BeTop1AmountAchieved;
	private List<int> BeTopXAmountAchieved;
	private List<int> SprintPointsToGatherAchieved;
	private List<int> MountainPointsToGatherAchieved;
	private List<int> BeTopXTimeRankingAchieved;
	private List<int> DefendTimeRankingJerseyXTimesAchieved;
	private List<int> BeTopXSprintRankingAmountAchieved;
	private List<int> DefendSprintRankingJerseyXTimesAchieved;
	private List<int> BeTopXMountainRankingAmountAchieved;
	private List<int> DefendMountainRankingJerseyXTimesAchieved;
	#endregion //VARIABLES

	#region PROPERTIES
	public CompetitionObjectivesData(CompetitionStateData _competitionReference)
	{
		CompetitionReference = _competitionReference;
		// Sized to 5 because UpdateObjectives and Claim index them directly with
		// CurrentStarToAchieve - 1, which ranges over 0 to 4.
		IsObjectiveAchieved = new bool[5];
		IsObjectiveRewardClaimed = new bool[5];
		BeTop1AmountAchieved = new List<int>();
		BeTopXAmountAchieved = new List<int>();
		SprintPointsToGatherAchieved = new List<int>();
		MountainPointsToGatherAchieved = new List<int>();
		BeTopXTimeRankingAchieved = new List<int>();
		DefendTimeRankingJerseyXTimesAchieved = new List<int>();
		BeTopXSprintRankingAmountAchieved = new List<int>();
		DefendSprintRankingJerseyXTimesAchieved = new List<int>();
		BeTopXMountainRankingAmountAchieved = new List<int>();
		DefendMountainRankingJerseyXTimesAchieved = new List<int>();

		// Pre-fills each list with zeros so indexed writes such as BeTop1AmountAchieved[i]++ have
		// a slot to hit; setting a List element by index does not grow the list.
		for (int i = 0; i < 5; i++)
		{
			BeTop1AmountAchieved.Add(0);
			BeTopXAmountAchieved.Add(0);
			SprintPointsToGatherAchieved.Add(0);
			MountainPointsToGatherAchieved.Add(0);
			BeTopXTimeRankingAchieved.Add(0);
			DefendTimeRankingJerseyXTimesAchieved.Add(0);
			BeTopXSprintRankingAmountAchieved.Add(0);
			DefendSprintRankingJerseyXTimesAchieved.Add(0);
			BeTopXMountainRankingAmountAchieved.Add(0);
			DefendMountainRankingJerseyXTimesAchieved.Add(0);
		}

		// Puts the cursor on star 1 and clears AllDone and ShouldBeSaved. Without it
		// CurrentStarToAchieve would be 0, and every CurrentStarToAchieve - 1 index would be -1.
		InitIfNeeded();
	}
		
	/// <summary>
	/// Number of completed stars: 5 once AllDone, otherwise one less than the star being pursued,
	/// so CurrentStarToAchieve 3 gives 2. After the last claim the cursor stays at 5, so AllDone is
	/// what tells four finished stars from five.
	/// </summary>
	public int Performance
	{
		get {
			if (AllDone)
			{
				return 5;
			}
			else
			{
				return CurrentStarToAchieve - 1;
			}
		}
	}

	/// <summary>
	/// Set only by InitIfNeeded, LoadFromJson and Claim's completion callback. It does not go past
	/// 5.
	/// </summary>
	public int CurrentStarToAchieve { get; private set; }

	public bool AllDone { get; private set; }

	/// <summary>
	/// Raised by UpdateObjectives and cleared by InitIfNeeded; nothing in this class reads it.
	/// </summary>
	public bool ShouldBeSaved { get; set; }
	#endregion //PROPERTIES

	#region PUBLIC METHODS
	/// <summary>
	/// Called with a stage's best positions and points. It advances only the current star's
	/// counters, re-evaluates that star's achieved flag and marks the data dirty. Positions are
	/// 1-based ranks, so "&lt;= threshold" means at or above that place: with BeTopX 3, a stage
	/// ranking of 2 counts and 4 does not.
	/// </summary>
	public void UpdateObjectives(int bestStageRanking, int sprintPointsGathered, int mountainPointsGathered, 
		int currentBestOverallTimeRankingPosition, int currentBestOverallSprintRankingPosition, int currentBestOverallMountainRankingPosition,
		int previousBestOverallTimeRankingPosition, int previousBestOverallSprintRankingPosition, int previousBestOverallMountainRankingPosition,
		int finalBestTimeRankingPosition = int.MaxValue,
		int finalBestSprintRankingPosition = int.MaxValue,
		int finalBestMountainRankingPosition = int.MaxValue)
	{
		// A stage win also passes the top-X check below whenever that threshold is at least 1, so
		// it can add to both counters.
		if (bestStageRanking == 1)
		{
			BeTop1AmountAchieved[CurrentStarToAchieve - 1]++;
		}

		if (bestStageRanking <= CompetitionReference.StaticData.ObjectivesStaticData.BeTopX[CurrentStarToAchieve - 1])
		{
			BeTopXAmountAchieved[CurrentStarToAchieve - 1]++;
		}

		// Points accumulate rather than count, so 12 and then 8 sprint points leave 20 in the
		// current star's slot.
		SprintPointsToGatherAchieved[CurrentStarToAchieve - 1] += sprintPointsGathered;
		MountainPointsToGatherAchieved[CurrentStarToAchieve - 1] += mountainPointsGathered;

		//TimeRanking Objectives
		if (finalBestTimeRankingPosition <= CompetitionReference.StaticData.ObjectivesStaticData.BeTopXTimeRanking[CurrentStarToAchieve - 1])
		{
			BeTopXTimeRankingAchieved[CurrentStarToAchieve - 1]++;
		}
		// A defence counts only when first place was held both before and after the stage. Taking
		// the lead (previous 2, current 1) adds nothing, while keeping it on the next stage
		// (previous 1, current 1) adds one.
		if (previousBestOverallTimeRankingPosition == 1 && currentBestOverallTimeRankingPosition == 1)
		{
			DefendTimeRankingJerseyXTimesAchieved[CurrentStarToAchieve - 1]++;
		}

		//SprintRanking Objectives
		if (currentBestOverallSprintRankingPosition <= CompetitionReference.StaticData.ObjectivesStaticData.BeTopXSprintRanking[CurrentStarToAchieve - 1])
		{
			BeTopXSprintRankingAmountAchieved[CurrentStarToAchieve - 1]++;
		}
		if (previousBestOverallSprintRankingPosition == 1 && currentBestOverallSprintRankingPosition == 1)
		{
			DefendSprintRankingJerseyXTimesAchieved[CurrentStarToAchieve - 1]++;
		}

		//MountainRanking Objectives
		if (currentBestOverallMountainRankingPosition <= CompetitionReference.StaticData.ObjectivesStaticData.BeTopXMountainRanking[CurrentStarToAchieve - 1])
		{
			BeTopXMountainRankingAmountAchieved[CurrentStarToAchieve - 1]++;
		}
		if (previousBestOverallMountainRankingPosition == 1 && currentBestOverallMountainRankingPosition == 1)
		{
			DefendMountainRankingJerseyXTimesAchieved[CurrentStarToAchieve - 1]++;
		}

		// Runs after all counters are updated so the achieved flag reflects this stage's totals.
		UpdateCurrentObjectivesStateIfAchieved();

		ShouldBeSaved = true;
	}

	/// <summary>
	/// A star is achieved when every entry from GetCurrentObjectives is at its target. Objectives
	/// with a zero target are absent from that list, and an empty list leaves isAchieved true. The
	/// flag is recomputed rather than latched, so it follows the counters as they stand.
	/// </summary>
	void UpdateCurrentObjectivesStateIfAchieved()
	{
		bool isAchieved = true;
		List<CompetitionObjectivesSingleData> currentObjectives = GetCurrentObjectives();
		for (int i = 0; i < currentObjectives.Count; i++)
		{
			CompetitionObjectivesSingleData singleObjective = currentObjectives[i];
			// GetCurrentObjectives clamps CurrentValue to TargetValue, so this strict comparison
			// is false exactly when the value has reached the target.
			if (singleObjective.CurrentValue < singleObjective.TargetValue)
			{
				isAchieved = false;
			}
		}
				
		IsObjectiveAchieved[CurrentStarToAchieve - 1] = isAchieved;
	}

	/// <summary>
	/// Recomputes the achieved flag before reading it, so the answer follows the current counters
	/// rather than the last stored flag.
	/// </summary>
	public bool IsThereAnythingToClaim()
	{
		UpdateCurrentObjectivesStateIfAchieved();

		return IsObjectiveAchieved[CurrentStarToAchieve - 1] && !IsObjectiveRewardClaimed[CurrentStarToAchieve - 1];
	}

	/// <summary>
	/// Pays the current star's rewards as a chain: currencies, then XP, then the state change, a
	/// save and finally the caller's callback. The callback runs only at the end of that chain,
	/// inside OnAllRewardsGranted.
	/// </summary>
	public void Claim(System.Action callback)
	{
		if (isNowClaiming)
		{
			return;
		}

		isNowClaiming = true;

		// Reads CurrentStarToAchieve when it runs, not when Claim was called. It marks that star
		// claimed before moving the cursor; on star 5 the cursor stays and AllDone becomes true.
		System.Action OnAllRewardsGranted = () => {
			IsObjectiveRewardClaimed[CurrentStarToAchieve - 1] = true;
			if (CurrentStarToAchieve < 5)
			{
				CurrentStarToAchieve++;
			}
			else
			{
				AllDone = true;
			}

			isNowClaiming = false;

			// Saves through the owning competition with a null callback, whatever ShouldBeSaved
			// holds.
			CompetitionReference.SaveDynamicData(null);

			if (callback != null)
				callback();
		};
		
		// Reads the XP reward of the star still being claimed, since the cursor only moves in
		// OnAllRewardsGranted, which is handed to GrantXP as its completion callback. The XP
		// analytics event is sent right after GrantXP is called.
		System.Action<bool> OnCurrencyModified = (bool isSuccess) => {
			int exp = CompetitionReference.StaticData.ObjectivesStaticData.RewardPlayerExperience[CurrentStarToAchieve - 1];
			GameDataManager.Instance.PlayerStateData.GrantXP(exp, OnAllRewardsGranted);
			GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "XP", exp, "Reward", "CareerObjectivesReward");
		};

		// Same test as IsThereAnythingToClaim but without recomputing, so it relies on the
		// achieved flag as last stored.
		if (IsObjectiveAchieved[CurrentStarToAchieve - 1] && !IsObjectiveRewardClaimed[CurrentStarToAchieve - 1])
		{
			int gold = CompetitionReference.StaticData.ObjectivesStaticData.RewardSoftCurrency[CurrentStarToAchieve - 1];
			int premium = CompetitionReference.StaticData.ObjectivesStaticData.RewardHardCurrency[CurrentStarToAchieve - 1];
			// OnCurrencyModified continues the chain. The exception handler only drops the
			// claiming guard, so the star stays unclaimed and can be claimed again.
			Singleton<PlayerInventory>.Instance.AddCurrencies(gold, premium, OnCurrencyModified, (Exception ex) => {
				isNowClaiming = false;
			});

			// Stripping the underscore makes these events report "CSOFT" and "CHARD". They are
			// sent as soon as AddCurrencies is called, without waiting for its result.
			GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "C_SOFT".Replace("_", string.Empty), gold, "Reward", "CareerObjectivesReward");
			GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "C_HARD".Replace("_", string.Empty), premium, "Reward", "CareerObjectivesReward");
		}
	}
	#endregion //PUBLIC METHODS

	#region SAVE/LOAD
	/// <summary>
	/// Writes only non-default values, all as strings, and the key suffix n is the zero-based star
	/// index. For example, star 3 with two stage wins logged on star 1 gives
	/// "CurrentStarToAchieve":"3" and "BeTop1_0":"2", plus entries for any true flags. LoadFromJson
	/// reads a missing key as the default, so leaving out zeros and false loses nothing.
	/// </summary>
	public string SaveToJson()
	{
		Hashtable hash = new Hashtable();

		// Star 1 is the default, so the cursor is written only from star 2 up.
		if (CurrentStarToAchieve > 1)
		{
			hash["CurrentStarToAchieve"] = CurrentStarToAchieve.ToString();
		}
		if (AllDone)
		{
			hash["AllDone"] = AllDone.ToString();
		}

		for (int i = 0; i < 5; i++)
		{
			if (i < IsObjectiveAchieved.Length && IsObjectiveAchieved[i])
			{
				// bool.ToString gives "True", which bool.Parse in LoadFromJson reads back.
				hash["IsAchieved_" + i.ToString()] = IsObjectiveAchieved[i].ToString();
			}
			if (i < IsObjectiveRewardClaimed.Length && IsObjectiveRewardClaimed[i])
			{
				hash["IsClaimed_" + i.ToString()] = IsObjectiveRewardClaimed[i].ToString();
			}
			if (i < BeTop1AmountAchieved.Count && BeTop1AmountAchieved[i] > 0)
			{
				hash["BeTop1_" + i.ToString()] = BeTop1AmountAchieved[i].ToString();
			}
			if (i < BeTopXAmountAchieved.Count && BeTopXAmountAchieved[i] > 0)
			{
				hash["BeTopX_" + i.ToString()] = BeTopXAmountAchieved[i].ToString();
			}
			if (i < SprintPointsToGatherAchieved.Count && SprintPointsToGatherAchieved[i] > 0)
			{
				hash["SprintPoints_" + i.ToString()] = SprintPointsToGatherAchieved[i].ToString();
			}
			if (i < MountainPointsToGatherAchieved.Count && MountainPointsToGatherAchieved[i] > 0)
			{
				hash["MountainPoints_" + i.ToString()] = MountainPointsToGatherAchieved[i].ToString();
			}
			if (i < BeTopXTimeRankingAchieved.Count && BeTopXTimeRankingAchieved[i] > 0)
			{
				hash["BeTopXTime_" + i.ToString()] = BeTopXTimeRankingAchieved[i].ToString();
			}
			if (i < DefendTimeRankingJerseyXTimesAchieved.Count && DefendTimeRankingJerseyXTimesAchieved[i] > 0)
			{
				hash["DefendTimeXTimes_" + i.ToString()] = DefendTimeRankingJerseyXTimesAchieved[i].ToString();
			}
			if (i < BeTopXSprintRankingAmountAchieved.Count && BeTopXSprintRankingAmountAchieved[i] > 0)
			{
				hash["BeTopXSprint_" + i.ToString()] = BeTopXSprintRankingAmountAchieved[i].ToString();
			}
			if (i < DefendSprintRankingJerseyXTimesAchieved.Count && DefendSprintRankingJerseyXTimesAchieved[i] > 0)
			{
				hash["DefendSprintXTimes_" + i.ToString()] = DefendSprintRankingJerseyXTimesAchieved[i].ToString();
			}
			if (i < BeTopXMountainRankingAmountAchieved.Count && BeTopXMountainRankingAmountAchieved[i] > 0)
			{
				hash["BeTopXMountain_" + i.ToString()] = BeTopXMountainRankingAmountAchieved[i].ToString();
			}
			if (i < DefendMountainRankingJerseyXTimesAchieved.Count && DefendMountainRankingJerseyXTimesAchieved[i] > 0)
			{
				hash["DefendMountainXTimes_" + i.ToString()] = DefendMountainRankingJerseyXTimesAchieved[i].ToString();
			}
		}

		return MiniJSON.JsonEncode(hash);
	}

	/// <summary>
	/// Resets cursor, AllDone and ShouldBeSaved first. With null or empty json, or JSON that
	/// decodes to null, that reset is all that happens, and counters and flags keep the values they
	/// already had.
	/// </summary>
	public void LoadFromJson(string json)
	{
		InitIfNeeded();

		if (json != null && json.Length > 0)
		{
			// The explicit cast throws InvalidCastException if the decoded root is anything other
			// than a Hashtable. Each value is then cast to string, matching how SaveToJson writes
			// them.
			Hashtable hash = (Hashtable)MiniJSON.JsonDecode(json);

			if (hash == null)
			{
				return;
			}

			if (hash.ContainsKey("CurrentStarToAchieve"))
			{
				CurrentStarToAchieve = int.Parse((string)hash["CurrentStarToAchieve"]);
			}
			else
			{
				// A missing key means star 1, mirroring SaveToJson, which omits that default.
				CurrentStarToAchieve = 1;
			}

			if (hash.ContainsKey("AllDone"))
			{
				AllDone = bool.Parse((string)hash["AllDone"]);
			}
			else
			{
				AllDone = false;
			}

			// Every slot is assigned on each load, so a key absent from the table resets that slot
			// to false or 0 instead of keeping an earlier value.
			for (int i = 0; i < 5; i++)
			{
				if (i < IsObjectiveAchieved.Length && hash.ContainsKey("IsAchieved_" + i.ToString()))
				{
					IsObjectiveAchieved[i] = bool.Parse((string)hash["IsAchieved_" + i.ToString()]);
				}
				else
				{
					IsObjectiveAchieved[i] = false;
				}

				if (i < IsObjectiveRewardClaimed.Length && hash.ContainsKey("IsClaimed_" + i.ToString()))
				{
					IsObjectiveRewardClaimed[i] = bool.Parse((string)hash["IsClaimed_" + i.ToString()]);
				}
				else
				{
					IsObjectiveRewardClaimed[i] = false;
				}

				if (i < BeTop1AmountAchieved.Count && hash.ContainsKey("BeTop1_" + i.ToString()))
				{
					BeTop1AmountAchieved[i] = int.Parse((string)hash["BeTop1_" + i.ToString()]);
				}
				else
				{
					BeTop1AmountAchieved[i] = 0;
				}

				if (i < BeTopXAmountAchieved.Count && hash.ContainsKey("BeTopX_" + i.ToString()))
				{
					BeTopXAmountAchieved[i] = int.Parse((string)hash["BeTopX_" + i.ToString()]);
				}
				else
				{
					BeTopXAmountAchieved[i] = 0;
				}
				
				if (i < SprintPointsToGatherAchieved.Count && hash.ContainsKey("SprintPoints_" + i.ToString()))
				{
					SprintPointsToGatherAchieved[i] = int.Parse((string)hash["SprintPoints_" + i.ToString()]);
				}
				else
				{
					SprintPointsToGatherAchieved[i] = 0;
				}

				if (i < MountainPointsToGatherAchieved.Count && hash.ContainsKey("MountainPoints_" + i.ToString()))
				{
					MountainPointsToGatherAchieved[i] = int.Parse((string)hash["MountainPoints_" + i.ToString()]);
				}
				else
				{
					MountainPointsToGatherAchieved[i] = 0;
				}

				if (i < BeTopXTimeRankingAchieved.Count && hash.ContainsKey("BeTopXTime_" + i.ToString()))
				{
					BeTopXTimeRankingAchieved[i] = int.Parse((string)hash["BeTopXTime_" + i.ToString()]);
				}
				else
				{
					BeTopXTimeRankingAchieved[i] = 0;
				}

				if (i < DefendTimeRankingJerseyXTimesAchieved.Count && hash.ContainsKey("DefendTimeXTimes_" + i.ToString()))
				{
					DefendTimeRankingJerseyXTimesAchieved[i] = int.Parse((string)hash["DefendTimeXTimes_" + i.ToString()]);
				}
				else
				{
					DefendTimeRankingJerseyXTimesAchieved[i] = 0;
				}

				if (i < BeTopXSprintRankingAmountAchieved.Count && hash.ContainsKey("BeTopXSprint_" + i.ToString()))
				{
					BeTopXSprintRankingAmountAchieved[i] = int.Parse((string)hash["BeTopXSprint_" + i.ToString()]);
				}
				else
				{
					BeTopXSprintRankingAmountAchieved[i] = 0;
				}

				if (i < DefendSprintRankingJerseyXTimesAchieved.Count && hash.ContainsKey("DefendSprintXTimes_" + i.ToString()))
				{
					DefendSprintRankingJerseyXTimesAchieved[i] = int.Parse((string)hash["DefendSprintXTimes_" + i.ToString()]);
				}
				else
				{
					DefendSprintRankingJerseyXTimesAchieved[i] = 0;
				}

				if (i < BeTopXMountainRankingAmountAchieved.Count && hash.ContainsKey("BeTopXMountain_" + i.ToString()))
				{
					BeTopXMountainRankingAmountAchieved[i] = int.Parse((string)hash["BeTopXMountain_" + i.ToString()]);
				}
				else
				{
					BeTopXMountainRankingAmountAchieved[i] = 0;
				}

				if (i < DefendMountainRankingJerseyXTimesAchieved.Count && hash.ContainsKey("DefendMountainXTimes_" + i.ToString()))
				{
					DefendMountainRankingJerseyXTimesAchieved[i] = int.Parse((string)hash["DefendMountainXTimes_" + i.ToString()]);
				}
				else
				{
					DefendMountainRankingJerseyXTimesAchieved[i] = 0;
				}
			}
		}
	}
	#endregion //SAVE/LOAD

	#region INIT
	/// <summary>
	/// Unconditionally puts the object back at star 1, not done and not dirty. Counters and
	/// per-star flags are left as they are.
	/// </summary>
	public void InitIfNeeded()
	{
		CurrentStarToAchieve = 1;
		AllDone = false;
		ShouldBeSaved = false;
	}

	public void Reset()
	{
	}
	#endregion //INIT

	#region GETTERS
	/// <summary>
	/// Builds a fresh list on each call for the current star, skipping any objective whose static
	/// gate value is zero. Each CurrentValue is clamped with Mathf.Min, so 7 sprint points against
	/// a target of 5 appear as 5/5. The ints are copied, so changing the returned items does not
	/// touch the counters.
	/// </summary>
	public List<CompetitionObjectivesSingleData> GetCurrentObjectives()
	{
		List<CompetitionObjectivesSingleData> currentObjectives = new List<CompetitionObjectivesSingleData>();

		if (GetNextLevelBeTop1Amount() > 0)
		{
			CompetitionObjectivesSingleData beTop1 = new CompetitionObjectivesSingleData();
			beTop1.Type = CareerObjectiveType.BE_TOP_1_STAGE_RANKING;
			beTop1.TargetValue = GetNextLevelBeTop1Amount();
			beTop1.CurrentValue = Mathf.Min(GetCurrentLevelBeTop1Amount(), beTop1.TargetValue);
			currentObjectives.Add(beTop1);
		}

		// The entry is gated on the position threshold being non-zero. TargetValue is the number
		// of stages needed and TargetValueSpecial the position, so amount 3 with X 5 means three
		// stages finished in the top 5.
		if (GetNextLevelBeTopX() > 0)
		{
			CompetitionObjectivesSingleData beTopX = new CompetitionObjectivesSingleData();
			beTopX.Type = CareerObjectiveType.BE_TOP_X_STAGE_RANKING;
			beTopX.TargetValue = GetNextLevelBeTopXAmount();
			beTopX.CurrentValue = Mathf.Min(GetCurrentLevelBeTopXAmount(), beTopX.TargetValue);
			beTopX.TargetValueSpecial = GetNextLevelBeTopX();
			currentObjectives.Add(beTopX);
		}

		if (GetNextLevelSprintPointsToGather() > 0)
		{
			CompetitionObjectivesSingleData pointsGathered = new CompetitionObjectivesSingleData();
			pointsGathered.Type = CareerObjectiveType.SPRINT_POINTS;
			pointsGathered.TargetValue = GetNextLevelSprintPointsToGather();
			pointsGathered.CurrentValue = Mathf.Min(GetCurrentLevelSprintPointsToGather(), pointsGathered.TargetValue);
			currentObjectives.Add(pointsGathered);
		}

		if (GetNextLevelMountainPointsToGather() > 0)
		{
			CompetitionObjectivesSingleData pointsGathered = new CompetitionObjectivesSingleData();
			pointsGathered.Type = CareerObjectiveType.MOUNTAIN_POINTS;
			pointsGathered.TargetValue = GetNextLevelMountainPointsToGather();
			pointsGathered.CurrentValue = Mathf.Min(GetCurrentLevelMountainPointsToGather(), pointsGathered.TargetValue);
			currentObjectives.Add(pointsGathered);
		}

		// The count target here is the static BeTopXTimeRanking value, the same number
		// UpdateObjectives compares positions against. No TargetValueSpecial is set.
		if (GetNextLevelBeTopXTimeRanking() > 0)
		{
			CompetitionObjectivesSingleData beTopXTimeRanking = new CompetitionObjectivesSingleData();
			beTopXTimeRanking.Type = CareerObjectiveType.BE_TOP_X_TIME_RANKING;
			beTopXTimeRanking.TargetValue = GetNextLevelBeTopXTimeRanking();
			beTopXTimeRanking.CurrentValue = Mathf.Min(GetCurrentLevelBeTopXTimeRanking(), beTopXTimeRanking.TargetValue);
			currentObjectives.Add(beTopXTimeRanking);
		}

		if (GetNextLevelDefendTimeRankingJerseyXTimes() > 0)
		{
			CompetitionObjectivesSingleData defendTimeRankingJersey = new CompetitionObjectivesSingleData();
			defendTimeRankingJersey.Type = CareerObjectiveType.DEFEND_TIME_RANKING_JERSEY;
			defendTimeRankingJersey.TargetValue = GetNextLevelDefendTimeRankingJerseyXTimes();
			defendTimeRankingJersey.CurrentValue = Mathf.Min(GetCurrentLevelDefendTimeRankingJerseyXTimes(), defendTimeRankingJersey.TargetValue);
			currentObjectives.Add(defendTimeRankingJersey);
		}

		// Sprint and mountain ranking entries follow the stage top-X layout: a separate Amount
		// table gives the count target, and the position threshold goes into TargetValueSpecial.
		if (GetNextLevelBeTopXSprintRanking() > 0)
		{
			CompetitionObjectivesSingleData beTopXSprintRanking = new CompetitionObjectivesSingleData();
			beTopXSprintRanking.Type = CareerObjectiveType.BE_TOP_X_SPRINT_RANKING;
			beTopXSprintRanking.TargetValue = GetNextLevelBeTopXSprintRankingAmount();
			beTopXSprintRanking.CurrentValue = Mathf.Min(GetCurrentLevelBeTopXSprintRankingAmount(), beTopXSprintRanking.TargetValue);
			beTopXSprintRanking.TargetValueSpecial = GetNextLevelBeTopXSprintRanking();
			currentObjectives.Add(beTopXSprintRanking);
		}

		if (GetNextLevelDefendSprintRankingJerseyXTimes() > 0)
		{
			CompetitionObjectivesSingleData defendSprintRankingJersey = new CompetitionObjectivesSingleData();
			defendSprintRankingJersey.Type = CareerObjectiveType.DEFEND_SPRINT_RANKING_JERSEY;
			defendSprintRankingJersey.TargetValue = GetNextLevelDefendSprintRankingJerseyXTimes();
			defendSprintRankingJersey.CurrentValue = Mathf.Min(GetCurrentLevelDefendSprintRankingJerseyXTimes(), defendSprintRankingJersey.TargetValue);
			currentObjectives.Add(defendSprintRankingJersey);
		}

		if (GetNextLevelBeTopXMountainRanking() > 0)
		{
			CompetitionObjectivesSingleData beTopXMountainRanking = new CompetitionObjectivesSingleData();
			beTopXMountainRanking.Type = CareerObjectiveType.BE_TOP_X_MOUNTAIN_RANKING;
			beTopXMountainRanking.TargetValue = GetNextLevelBeTopXMountainRankingAmount();
			beTopXMountainRanking.CurrentValue = Mathf.Min(GetCurrentLevelBeTopXMountainRankingAmount(), beTopXMountainRanking.TargetValue);
			beTopXMountainRanking.TargetValueSpecial = GetNextLevelBeTopXMountainRanking();
			currentObjectives.Add(beTopXMountainRanking);
		}

		if (GetNextLevelDefendMountainRankingJerseyXTimes() > 0)
		{
			CompetitionObjectivesSingleData defendMountainRankingJersey = new CompetitionObjectivesSingleData();
			defendMountainRankingJersey.Type = CareerObjectiveType.DEFEND_MOUNTAIN_RANKING_JERSEY;
			defendMountainRankingJersey.TargetValue = GetNextLevelDefendMountainRankingJerseyXTimes();
			defendMountainRankingJersey.CurrentValue = Mathf.Min(GetCurrentLevelDefendMountainRankingJerseyXTimes(), defendMountainRankingJersey.TargetValue);
			currentObjectives.Add(defendMountainRankingJersey);
		}

		return currentObjectives;
	}

	/// <summary>
	/// Each next-level getter returns the static value for the current star, or 0 when the cursor
	/// is outside 1 to 5, which also makes GetCurrentObjectives drop that objective.
	/// </summary>
	public int GetNextLevelBeTop1Amount()
	{
		return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= 5 ? CompetitionReference.StaticData.ObjectivesStaticData.BeTop1Amount[CurrentStarToAchieve - 1] : 0;
	}

	public int GetNextLevelBeTopX()
	{
		return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= 5 ? CompetitionReference.StaticData.ObjectivesStaticData.BeTopX[CurrentStarToAchieve - 1] : 0;
	}

	public int GetNextLevelBeTopXAmount()
	{
		return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= 5 ? CompetitionReference.StaticData.ObjectivesStaticData.BeTopXAmount[CurrentStarToAchieve - 1] : 0;
	}

	public int GetNextLevelSprintPointsToGather()
	{
		return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= 5 ? CompetitionReference.StaticData.ObjectivesStaticData.SprintPointsToGather[CurrentStarToAchieve - 1] : 0;
	}

	public int GetNextLevelMountainPointsToGather()
	{
		return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= 5 ? CompetitionReference.StaticData.ObjectivesStaticData.MountainPointsToGather[CurrentStarToAchieve - 1] : 0;
	}

	public int GetNextLevelBeTopXTimeRanking()
	{
		return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= 5 ? CompetitionReference.StaticData.ObjectivesStaticData.BeTopXTimeRanking[CurrentStarToAchieve - 1] : 0;
	}

	public int GetNextLevelDefendTimeRankingJerseyXTimes()
	{
		return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= 5 ? CompetitionReference.StaticData.ObjectivesStaticData.DefendTimeRankingJerseyXTimes[CurrentStarToAchieve - 1] : 0;
	}

	public int GetNextLevelBeTopXSprintRanking()
	{
		return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= 5 ? CompetitionReference.StaticData.ObjectivesStaticData.BeTopXSprintRanking[CurrentStarToAchieve - 1] : 0;
	}

	public int GetNextLevelBeTopXSprintRankingAmount()
	{
		return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= 5 ? CompetitionReference.StaticData.ObjectivesStaticData.BeTopXSprintRankingAmount[CurrentStarToAchieve - 1] : 0;
	}

	public int GetNextLevelDefendSprintRankingJerseyXTimes()
	{
		return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= 5 ? CompetitionReference.StaticData.ObjectivesStaticData.DefendSprintRankingJerseyXTimes[CurrentStarToAchieve - 1] : 0;
	}

	public int GetNextLevelBeTopXMountainRanking()
	{
		return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= 5 ? CompetitionReference.StaticData.ObjectivesStaticData.BeTopXMountainRanking[CurrentStarToAchieve - 1] : 0;
	}

	public int GetNextLevelBeTopXMountainRankingAmount()
	{
		return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= 5 ? CompetitionReference.StaticData.ObjectivesStaticData.BeTopXMountainRankingAmount[CurrentStarToAchieve - 1] : 0;
	}

	public int GetNextLevelDefendMountainRankingJerseyXTimes()
	{
		return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= 5 ? CompetitionReference.StaticData.ObjectivesStaticData.DefendMountainRankingJerseyXTimes[CurrentStarToAchieve - 1] : 0;
	}

	/// <summary>
	/// Reward getters read the same tables Claim pays out from, so a preview shows what claiming
	/// the current star grants.
	/// </summary>
	public int GetNextLevelRewardSoftCurrency()
	{
		return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= 5 ? CompetitionReference.StaticData.ObjectivesStaticData.RewardSoftCurrency[CurrentStarToAchieve - 1] : 0;
	}

	public int GetNextLevelRewardHardCurrency()
	{
		return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= 5 ? CompetitionReference.StaticData.ObjectivesStaticData.RewardHardCurrency[CurrentStarToAchieve - 1] : 0;
	}

	public int GetNextLevelRewardExperience()
	{
		return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= 5 ? CompetitionReference.StaticData.ObjectivesStaticData.RewardPlayerExperience[CurrentStarToAchieve - 1] : 0;
	}

	/// <summary>
	/// Current-level getters read the current star's progress slot, with the same 1-to-5 guard
	/// returning 0 outside that range.
	/// </summary>
	public int GetCurrentLevelBeTop1Amount()
	{
		return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= 5 ? BeTop1AmountAchieved[CurrentStarToAchieve - 1] : 0;
	}

	public int GetCurrentLevelBeTopXAmount()
	{
		return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= 5 ? BeTopXAmountAchieved[CurrentStarToAchieve - 1] : 0;
	}

	public int GetCurrentLevelSprintPointsToGather()
	{
		return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= 5 ? SprintPointsToGatherAchieved[CurrentStarToAchieve - 1] : 0;
	}

	public int GetCurrentLevelMountainPointsToGather()
	{
		return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= 5 ? MountainPointsToGatherAchieved[CurrentStarToAchieve - 1] : 0;
	}

	public int GetCurrentLevelBeTopXTimeRanking()
	{
		return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= 5 ? BeTopXTimeRankingAchieved[CurrentStarToAchieve - 1] : 0;
	}

	public int GetCurrentLevelDefendTimeRankingJerseyXTimes()
	{
		return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= 5 ? DefendTimeRankingJerseyXTimesAchieved[CurrentStarToAchieve - 1] : 0;
	}

	public int GetCurrentLevelBeTopXSprintRankingAmount()
	{
		return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= 5 ? BeTopXSprintRankingAmountAchieved[CurrentStarToAchieve - 1] : 0;
	}

	public int GetCurrentLevelDefendSprintRankingJerseyXTimes()
	{
		return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= 5 ? DefendSprintRankingJerseyXTimesAchieved[CurrentStarToAchieve - 1] : 0;
	}

	public int GetCurrentLevelBeTopXMountainRankingAmount()
	{
		return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= 5 ? BeTopXMountainRankingAmountAchieved[CurrentStarToAchieve - 1] : 0;
	}

	public int GetCurrentLevelDefendMountainRankingJerseyXTimes()
	{
		return CurrentStarToAchieve >= 1 && CurrentStarToAchieve <= 5 ? DefendMountainRankingJerseyXTimesAchieved[CurrentStarToAchieve - 1] : 0;
	}
	#endregion //GETTERS
}



/// <summary>
/// One display row for an objective: its kind, clamped progress, count target and, for top-X kinds,
/// the position threshold.
/// </summary>
public class CompetitionObjectivesSingleData
{
	public CareerObjectiveType Type;
	public int CurrentValue;
	public int TargetValue;
	public int TargetValueSpecial;//used for beTopX missions

	/// <summary>
	/// Maps the objective kind to an image name, and several kinds share a name. A kind without a
	/// case returns an error text instead of throwing.
	/// </summary>
	public string ImageName
	{
		get
		{
			switch (Type)
			{
			case CareerObjectiveType.BE_TOP_1_STAGE_RANKING:
				return "1";
			case CareerObjectiveType.BE_TOP_X_STAGE_RANKING:
				return "2";
			case CareerObjectiveType.SPRINT_POINTS:
				return "4";
			case CareerObjectiveType.MOUNTAIN_POINTS:
				return "5";
			case CareerObjectiveType.BE_TOP_X_TIME_RANKING:
				return "2";
			case CareerObjectiveType.DEFEND_TIME_RANKING_JERSEY:
				return "8";
			case CareerObjectiveType.BE_TOP_X_SPRINT_RANKING:
				return "4";
			case CareerObjectiveType.DEFEND_SPRINT_RANKING_JERSEY:
				return "9";
			case CareerObjectiveType.BE_TOP_X_MOUNTAIN_RANKING:
				return "5";
			case CareerObjectiveType.DEFEND_MOUNTAIN_RANKING_JERSEY:
				return "11";
			case CareerObjectiveType.OBJECTIVE_TUTORIAL_1:
				return "1";
			case CareerObjectiveType.OBJECTIVE_TUTORIAL_2:
				return "1";
			case CareerObjectiveType.OBJECTIVE_TUTORIAL_3:
				return "1";
			}

			return "CompetitionObjectivesSingleData ImageName error";
		}
	}
}
