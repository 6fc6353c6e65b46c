/*
 * Holds one cyclist's changing race state (time, points, jersey flags, jersey-stage counters,
 * energy) alongside its static definition and team. It derives the cyclist's ratings from seven
 * skill-set objects, which read base effects from the static data and add the current training
 * benefits. SaveToJson and LoadFromJson form a sparse round trip: only non-default values are
 * written, and any key missing on load restores its default. The same defaults must therefore
 * agree across both methods and Reset. Training benefits and busy status are not stored on the
 * cyclist but queried from the global managers by CyclistId on every call.
 */
using System;
using System.Collections;
using UnityEngine;
/// <summary>
/// Runtime class for cyclist data.
/// Main logic for each cyclist can be found in the cyclist itself.
/// </summary>
public class CyclistData
{
    #region Fields
    /// <summary>
    /// LoadFromJson replaces this by looking up the saved id, and the skill sets read through it on
    /// every access instead of holding their own copy.
    /// </summary>
    public CyclistStaticData StaticData;
    /// <summary>
    /// May be null; IsLeader and IsTeammate then return false.
    /// </summary>
    public TeamData TeamData;
    // Runtime data
    public float TotalTime;
    public int SprintPoints;
    public int MountainPoints;
    public int CombinedRankingPoints;
    /// <summary>
    /// Saved only when it differs from TEAM_JERSEY, which is also the value restored when the key
    /// is absent on load or on Reset.
    /// </summary>
    public JerseyType JerseyType;
	public bool IsTimeRankingJerseyWearer;
	public bool IsMountainRankingJerseyWearer;
	public bool IsSprintRankingJerseyWearer;
	public bool IsAdditionalRankingJerseyWearer;
	public int EtapesWon;
	public int StagesCountThatHadMainJersey;
	public int StagesCountThatHadSprintJersey;
	public int StagesCountThatHadMountainJersey;
	public int StagesCountThatHadAdditionalJersey;
	/// <summary>
	/// Starts at the maximum; SaveToJson omits it at that value, and LoadFromJson and Reset restore
	/// it.
	/// </summary>
	public float Energy = Globals.CYCLIST_MAX_ENERGY;
	/// <summary>
	/// The seven skill sets are created in the constructor only when static data is given; every
	/// Stat property below reads all or some of them.
	/// </summary>
	public CyclistSkillsSetData EscapingSkillWithTraining;
    public CyclistSkillsSetData FollowingEscapeSkillWithTraining;
    public CyclistSkillsSetData FollowingEscapeWithTeamSkillWithTraining;
    public CyclistSkillsSetData RegroupingSkillWithTraining;
    public CyclistSkillsSetData PreparationSkillWithTraining;
    public CyclistSkillsSetData SharingEffortSkillWithTraining;
    public CyclistSkillsSetData GivingAllSkillWithTraining;
    #endregion
    #region Public Methods
    /// <summary> 
    /// Constructor
    /// </summary>
    /// <param name="data"></param>
    /// <param name="teamData"></param>
    public CyclistData(CyclistStaticData data, TeamData teamData)
    {
        StaticData = data;
        TeamData = teamData;
		// Without static data the skill sets stay null, so the Stat properties and GetOverallValue
		// need an instance built with static data.
		if(StaticData != null)
		{
			// Each set keeps a back reference to this object rather than copied values, so later
			// changes to StaticData or to training show up on the next read.
			EscapingSkillWithTraining = new CyclistSkillsSetData(SkillSetType.ESCAPING, this);
			FollowingEscapeSkillWithTraining = new CyclistSkillsSetData(SkillSetType.FOLLOWING_ESCAPE, this);
			FollowingEscapeWithTeamSkillWithTraining = new CyclistSkillsSetData(SkillSetType.FOLLOWING_ESCAPE_WITH_TEAM, this);
			RegroupingSkillWithTraining = new CyclistSkillsSetData(SkillSetType.REGROUPING, this);
			PreparationSkillWithTraining = new CyclistSkillsSetData(SkillSetType.PREPARATION, this);
			SharingEffortSkillWithTraining = new CyclistSkillsSetData(SkillSetType.SHARING_EFFORT, this);
			GivingAllSkillWithTraining = new CyclistSkillsSetData(SkillSetType.GIVING_ALL, this);
		}
    }
	
	public TrainingBenefits TrainingData
	{
		get
		{
			// Fetched fresh from the training manager on each access, so the skill sets and
			// LeagueLevel always see the current benefits; null is treated by callers as no
			// training bonus.
			return TrainingManager.Instance.GetCurrentBenefitsForCyclist(StaticData.CyclistId);
		}
	}
	
	public float StatFlatEaseWithTraining
	{
		get
		{		
			// Plain mean of the seven flat effects with training, e.g. six sets at 60 and one at
			// 74 give 434 / 7 = 62.
			float statRaw = EscapingSkillWithTraining.FlatMainEffectWithTraining + FollowingEscapeSkillWithTraining.FlatMainEffectWithTraining + FollowingEscapeWithTeamSkillWithTraining.FlatMainEffectWithTraining + RegroupingSkillWithTraining.FlatMainEffectWithTraining + PreparationSkillWithTraining.FlatMainEffectWithTraining + SharingEffortSkillWithTraining.FlatMainEffectWithTraining + GivingAllSkillWithTraining.FlatMainEffectWithTraining;
			return statRaw / 7f;
		}
	}
	
	public float StatMountainEaseWithTraining
	{
		get
		{		
			// Same seven-way mean as the flat rating, taken over the mountain effects instead.
			float statRaw = EscapingSkillWithTraining.MountainMainEffectWithTraining + FollowingEscapeSkillWithTraining.MountainMainEffectWithTraining + FollowingEscapeWithTeamSkillWithTraining.MountainMainEffectWithTraining + RegroupingSkillWithTraining.MountainMainEffectWithTraining + PreparationSkillWithTraining.MountainMainEffectWithTraining + SharingEffortSkillWithTraining.MountainMainEffectWithTraining + GivingAllSkillWithTraining.MountainMainEffectWithTraining;
			return statRaw / 7f;
		}
	}
	
	public float StatDeterminationWithTraining
	{
		get
		{
			// Uses only escaping, following-escape and sharing-effort; their flat and mountain
			// means are averaged, e.g. flat sum 150 and mountain sum 90 give (50 + 30) / 2 = 40.
			float statRawFlat = EscapingSkillWithTraining.FlatMainEffectWithTraining + FollowingEscapeSkillWithTraining.FlatMainEffectWithTraining + SharingEffortSkillWithTraining.FlatMainEffectWithTraining;
			float statRawMountain = EscapingSkillWithTraining.MountainMainEffectWithTraining + FollowingEscapeSkillWithTraining.MountainMainEffectWithTraining + SharingEffortSkillWithTraining.MountainMainEffectWithTraining;
			return (((statRawFlat / 3f) + (statRawMountain / 3f)) / 2f);
		}
	}
	
	public float StatCooperationWithTraining
	{
		get
		{
			// Counterpart of determination built from the three team-oriented sets: following
			// escape with team, regrouping and preparation, with the same flat/mountain averaging.
			float statRawFlat = FollowingEscapeWithTeamSkillWithTraining.FlatMainEffectWithTraining + RegroupingSkillWithTraining.FlatMainEffectWithTraining + PreparationSkillWithTraining.FlatMainEffectWithTraining;
			float statRawMountain = FollowingEscapeWithTeamSkillWithTraining.MountainMainEffectWithTraining + RegroupingSkillWithTraining.MountainMainEffectWithTraining + PreparationSkillWithTraining.MountainMainEffectWithTraining;
			return (((statRawFlat / 3f) + (statRawMountain / 3f)) / 2f);
		}
	}
	
	public float StatFinishingWithTraining
	{
		get
		{
			// Depends on the giving-all set alone, so the result is just the mean of its flat and
			// mountain effects.
			float statRawFlat = GivingAllSkillWithTraining.FlatMainEffectWithTraining;
			float statRawMountain = GivingAllSkillWithTraining.MountainMainEffectWithTraining;
			return (((statRawFlat / 1f) + (statRawMountain / 1f)) / 2f);
		}
	}
	
	public string Name
	{
		get
		{
			return StaticData.Name;
		}
	}
	
	public int LeagueLevel
	{
		get
		{
			// Maps training stars to a level: no training data or fewer than 3 stars gives 0, 3 to
			// 5 stars gives 1, 6 or more gives 2; each TrainingData read queries the manager
			// again.
			if(TrainingData == null)
			{
				return 0;
			}
			if(TrainingData.Stars < 3)
			{
				return 0;
			}
			if(TrainingData.Stars < 6)
			{
				return 1;
			}
			
			return 2;
		}
	}

    public string SaveToJson()
    {
        // Values are stored as strings under short keys and only when they differ from their
        // defaults, which keeps the output small; LoadFromJson depends on this by restoring
        // defaults for missing keys.
        Hashtable playerTeamCyclistJson = new Hashtable();

        if(Energy != Globals.CYCLIST_MAX_ENERGY)
		{
			playerTeamCyclistJson["ENRG"] = "" + Energy;
		}
        if(TotalTime > 0)
		{
			playerTeamCyclistJson["T"] = "" + TotalTime;
		}
        if (SprintPoints > 0)
        {
            playerTeamCyclistJson["S"] = "" + SprintPoints;
        }
        if (MountainPoints > 0)
        {
            playerTeamCyclistJson["M"] = "" + MountainPoints;
        }
        if (JerseyType != JerseyType.TEAM_JERSEY)
        {
            playerTeamCyclistJson["Jersey"] = "" + (int)JerseyType;
        }
        if (IsTimeRankingJerseyWearer)
        {
            // Jersey flags are written only when true, as the text form of the boolean, which
            // bool.Parse accepts when loading.
            playerTeamCyclistJson["TTop"] = "" + IsTimeRankingJerseyWearer;
        }
        if (IsMountainRankingJerseyWearer)
        {
            playerTeamCyclistJson["MTop"] = "" + IsMountainRankingJerseyWearer;
        }
        if (IsSprintRankingJerseyWearer)
        {
            playerTeamCyclistJson["STop"] = "" + IsSprintRankingJerseyWearer;
        }
        if (IsAdditionalRankingJerseyWearer)
        {
            playerTeamCyclistJson["ATop"] = "" + IsAdditionalRankingJerseyWearer;
        }
        if (EtapesWon > 0)
        {
            playerTeamCyclistJson["Won"] = "" + EtapesWon;
        }
        if (StagesCountThatHadMainJersey > 0)
        {
            playerTeamCyclistJson["TCount"] = "" + StagesCountThatHadMainJersey;
        }
        if (StagesCountThatHadSprintJersey > 0)
        {
            playerTeamCyclistJson["SCount"] = "" + StagesCountThatHadSprintJersey;
        }
        if (StagesCountThatHadMountainJersey > 0)
        {
            playerTeamCyclistJson["MCount"] = "" + StagesCountThatHadMountainJersey;
        }
        if (StagesCountThatHadAdditionalJersey > 0)
        {
            playerTeamCyclistJson["ACount"] = "" + StagesCountThatHadAdditionalJersey;
        }
		
		// The id is always written because LoadFromJson reads it without a presence check to
		// relink the static data.
		playerTeamCyclistJson["D"] = "" + StaticData.CyclistId;

        return MiniJSON.JsonEncode(playerTeamCyclistJson);
    }
	
    public void LoadFromJson(string json)
    {
        // A null or empty string, or text that decodes to null, leaves every field unchanged.
        if (json != null && json.Length > 0)
        {
            Hashtable hashtable = (Hashtable)MiniJSON.JsonDecode(json);
			
			if(hashtable == null)
			{
				return;
			}
             // Load normal values
            if (hashtable.ContainsKey("ENRG"))
            {
                // A missing key means the value was at its default when saved, so the default is
                // set here rather than keeping whatever the object held before.
                Energy = Helpers.StringToFloat((string)hashtable["ENRG"]);
            }
            else
            {
                Energy = Globals.CYCLIST_MAX_ENERGY;
            }
			if (hashtable.ContainsKey("T"))
            {
                TotalTime = Helpers.StringToFloat((string)hashtable["T"]);
            }
            else
            {
                TotalTime = 0;
            }
            if (hashtable.ContainsKey("S"))
            {
                SprintPoints = int.Parse((string)hashtable["S"]);
            }
            else
            {
                SprintPoints = 0;
            }
            if (hashtable.ContainsKey("M"))
            {
                MountainPoints = int.Parse((string)hashtable["M"]);
            }
            else
            {
                MountainPoints = 0;
            }
			if (hashtable.ContainsKey("Jersey"))
            {
                // Stored as the enum's integer value, so the JerseyType numbering must stay stable
                // for earlier saves to load the same jersey.
                JerseyType = (JerseyType)int.Parse((string)hashtable["Jersey"]);
            }
            else
            {
                JerseyType = JerseyType.TEAM_JERSEY;
            }
			if (hashtable.ContainsKey("TTop"))
            {
                IsTimeRankingJerseyWearer = bool.Parse((string)hashtable["TTop"]);
            }
            else
            {
                IsTimeRankingJerseyWearer = false;
            }
			if (hashtable.ContainsKey("MTop"))
            {
                IsMountainRankingJerseyWearer = bool.Parse((string)hashtable["MTop"]);
            }
            else
            {
                IsMountainRankingJerseyWearer = false;
            }
			if (hashtable.ContainsKey("STop"))
            {
                IsSprintRankingJerseyWearer = bool.Parse((string)hashtable["STop"]);
            }
            else
            {
                IsSprintRankingJerseyWearer = false;
            }
			if (hashtable.ContainsKey("ATop"))
            {
                IsAdditionalRankingJerseyWearer = bool.Parse((string)hashtable["ATop"]);
            }
            else
            {
                IsAdditionalRankingJerseyWearer = false;
            }
			if (hashtable.ContainsKey("Won"))
            {
                EtapesWon = int.Parse((string)hashtable["Won"]);
            }
            else
            {
                EtapesWon = 0;
            }
			if (hashtable.ContainsKey("TCount"))
            {
                StagesCountThatHadMainJersey = int.Parse((string)hashtable["TCount"]);
            }
            else
            {
                StagesCountThatHadMainJersey = 0;
            }
			if (hashtable.ContainsKey("SCount"))
            {
                StagesCountThatHadSprintJersey = int.Parse((string)hashtable["SCount"]);
            }
            else
            {
                StagesCountThatHadSprintJersey = 0;
            }
			if (hashtable.ContainsKey("MCount"))
            {
                StagesCountThatHadMountainJersey = int.Parse((string)hashtable["MCount"]);
            }
            else
            {
                StagesCountThatHadMountainJersey = 0;
            }
			if (hashtable.ContainsKey("ACount"))
            {
                StagesCountThatHadAdditionalJersey = int.Parse((string)hashtable["ACount"]);
            }
            else
            {
                StagesCountThatHadAdditionalJersey = 0;
            }

            int cyclistId = int.Parse((string)hashtable["D"]);
            // Relinks StaticData by id; existing skill sets then read the new static data through
            // their back reference.
            StaticData = GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == cyclistId);
        }	
	}
	
	public void Reset()
	{
        // Restores the same defaults that LoadFromJson uses for missing keys; StaticData, TeamData
        // and the skill sets are kept.
        Energy = Globals.CYCLIST_MAX_ENERGY;
        TotalTime = 0;
        MountainPoints = 0;
        SprintPoints = 0;
        JerseyType = JerseyType.TEAM_JERSEY;
        IsTimeRankingJerseyWearer = false;
        IsMountainRankingJerseyWearer = false;
        IsSprintRankingJerseyWearer = false;
        IsAdditionalRankingJerseyWearer = false;
        EtapesWon = 0;
        StagesCountThatHadMainJersey = 0;
        StagesCountThatHadSprintJersey = 0;
        StagesCountThatHadMountainJersey = 0;
        StagesCountThatHadAdditionalJersey = 0;
	}
	
	/// <summary>
    /// Returns whether this cyclist is the leader of its team, or its first cyclist
    /// </summary>
    public bool IsLeader()
    {
        // With team static data, leadership is a reference comparison against the team's
        // designated leader; without it, the cyclist at index 0 of the team list counts as leader.
        if (TeamData != null)
        {
			if(TeamData.StaticData != null)
			{
				return TeamData.StaticData.LeaderCyclistStaticDataRefrence == StaticData;
			}
			else
			{
				return TeamData.Cyclists[0] == this;
			}
        }

        return false;
    }
	
	public float GetOverallValue()
	{
		// Equal-weight mean of the five derived ratings; each term recomputes its own sums and
		// re-queries the training benefits.
		return (StatFlatEaseWithTraining + StatMountainEaseWithTraining + StatDeterminationWithTraining + StatCooperationWithTraining + StatFinishingWithTraining)/5f;
	}
    
	public bool IsTeammate(Cyclist cyclist)
    {
        // Delegates to the data overload using the cyclist's runtime data.
        return IsTeammate(cyclist.Data);
    }
	
	public bool IsTeammate(CyclistData cyclistData)
    {
        if (TeamData == null)
        {
            return false;
        }

        // Any two cyclists on player teams count as teammates even when they belong to different
        // TeamData objects; the other cyclist's team is inspected only when this one is on a
        // player team.
        if (TeamData.IsPlayerTeam && cyclistData.TeamData.IsPlayerTeam)
        {
            return true;
        }

        // Otherwise, membership in this team's cyclist list decides.
        return TeamData.Cyclists.Contains(cyclistData);
    }
	
	public bool IsBusyWithTourOrTraining()
	{
		// Busy state lives in the player state data keyed by CyclistId, so these three checks need
		// StaticData to be set.
		return GameDataManager.Instance.PlayerStateData.IsCyclistBusy(StaticData.CyclistId);
	}
	
	public bool IsBusyWithTour()
	{
		return GameDataManager.Instance.PlayerStateData.IsCyclistBusyWithTour(StaticData.CyclistId);
	}
	
	public bool IsBusyWithTraining()
	{
		return GameDataManager.Instance.PlayerStateData.IsCyclistBusyWithTraining(StaticData.CyclistId);
	}
    #endregion
}
