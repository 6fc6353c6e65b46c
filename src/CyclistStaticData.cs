/*
 * A cyclist's fixed profile: identity, shop data, team link and seven strategy skill sets. The
 * Stat properties reduce those skill sets to display values by averaging their flat and mountain
 * effects, and Clone copies the profile for a new cyclist that is not sold in the shop.
 */
using UnityEngine;

/// <summary>
/// Holds the static data for a Cyclist.
/// </summary>
public class CyclistStaticData
{
    public int CyclistId;
    public string Name;
    public int Age;
    /// <summary>
    /// Defaults to 1.0 unless the loader assigns a weight.
    /// </summary>
    public float Weight = 1.0f;
    public float Height;
    public string Nationality;
    public string Portrait;
    public int Cost;
    public bool AvailableInShop;

    public CyclistType Type;

    public LeagueCategory LeagueLevel;

    public TeamStaticData TeamStaticDataReference;
    public bool IsLeader;

    //Strategies Skills
    public CyclistSkillsSetStaticData EscapingSkill;
    public CyclistSkillsSetStaticData FollowingEscapeSkill;
    public CyclistSkillsSetStaticData FollowingEscapeWithTeamSkill;
    public CyclistSkillsSetStaticData RegroupingSkill;
    public CyclistSkillsSetStaticData PreparationSkill;
    public CyclistSkillsSetStaticData SharingEffortSkill;
    public CyclistSkillsSetStaticData GivingAllSkill;

    /// <summary>
    /// Mean FlatMainEffect of all seven skill sets; if all seven are 0.7, the result is 0.7. Every
    /// skill set must be assigned.
    /// </summary>
    public float StatFlatEase
    {
        get
        {
            float val = (EscapingSkill.FlatMainEffect + FollowingEscapeSkill.FlatMainEffect + FollowingEscapeWithTeamSkill.FlatMainEffect + RegroupingSkill.FlatMainEffect + PreparationSkill.FlatMainEffect + SharingEffortSkill.FlatMainEffect + GivingAllSkill.FlatMainEffect);
            val /= 7.0f;
            return val;
        }
    }

    /// <summary>
    /// Mean MountainMainEffect of the same seven skill sets.
    /// </summary>
    public float StatMountainEase
    {
        get
        {
            float val = (EscapingSkill.MountainMainEffect + FollowingEscapeSkill.MountainMainEffect + FollowingEscapeWithTeamSkill.MountainMainEffect + RegroupingSkill.MountainMainEffect + PreparationSkill.MountainMainEffect + SharingEffortSkill.MountainMainEffect + GivingAllSkill.MountainMainEffect);
            val /= 7.0f;
            return val;
        }
    }

    /// <summary>
    /// Averages the flat mean and the mountain mean of the escaping, following-escape and
    /// sharing-effort skills. Flat sum 2.4 and mountain sum 1.5 give (0.8 + 0.5) / 2 = 0.65.
    /// </summary>
    public float StatDetermination
    {
        get
        {
            float flatVal = (EscapingSkill.FlatMainEffect + FollowingEscapeSkill.FlatMainEffect + SharingEffortSkill.FlatMainEffect);
            float mountainVal = (EscapingSkill.MountainMainEffect + FollowingEscapeSkill.MountainMainEffect + SharingEffortSkill.MountainMainEffect);
            float val = ((flatVal / 3.0f) + (mountainVal / 3.0f)) / 2.0f;
            return val;
        }
    }


    /// <summary>
    /// Same averaging as StatDetermination over the team-following, regrouping and preparation
    /// skills.
    /// </summary>
    public float StatCooperation
    {
        get
        {
            float flatVal = (FollowingEscapeWithTeamSkill.FlatMainEffect + RegroupingSkill.FlatMainEffect + PreparationSkill.FlatMainEffect);
            float mountainVal = (FollowingEscapeWithTeamSkill.MountainMainEffect + RegroupingSkill.MountainMainEffect + PreparationSkill.MountainMainEffect);
            float val = ((flatVal / 3.0f) + (mountainVal / 3.0f)) / 2.0f;
            return val;
        }
    }

    /// <summary>
    /// Plain mean of GivingAllSkill's flat and mountain effects; the divisions by 1 leave the
    /// values as they are.
    /// </summary>
    public float StatFinishing
    {
        get
        {
            float flatVal = (GivingAllSkill.FlatMainEffect);
            float mountainVal = (GivingAllSkill.MountainMainEffect);
            float val = ((flatVal / 1.0f) + (mountainVal / 1.0f)) / 2.0f;
            return val;
        }
    }
    /// <summary>
    /// Return a replica of this object for spawning a new cyclist, not available in the shop.
    /// </summary>
    /// <returns></returns>
    public CyclistStaticData Clone()
    {
        CyclistStaticData clone = new CyclistStaticData();
        clone.CyclistId = this.CyclistId;
        clone.Name = this.Name;
        clone.Age = this.Age;
        clone.Weight = this.Weight;
        clone.Height = this.Height;
        clone.Nationality = this.Nationality;
        clone.Portrait = this.Portrait;
        clone.AvailableInShop = false;
        clone.Cost = this.Cost;
        clone.Type = this.Type;
        clone.LeagueLevel = this.LeagueLevel;
        // The team reference and the skill sets below are reference types, so the clone shares
        // those objects with the source instead of owning copies.
        clone.TeamStaticDataReference = this.TeamStaticDataReference;
        clone.IsLeader = this.IsLeader;
        clone.EscapingSkill = this.EscapingSkill;
        clone.FollowingEscapeSkill = this.FollowingEscapeSkill;
        clone.FollowingEscapeWithTeamSkill = this.FollowingEscapeWithTeamSkill;
        clone.RegroupingSkill = this.RegroupingSkill;
        clone.PreparationSkill = this.PreparationSkill;
        clone.SharingEffortSkill = this.SharingEffortSkill;
        clone.GivingAllSkill = this.GivingAllSkill;

        return clone;
    }
}
