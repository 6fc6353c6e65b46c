/*
 * Static description of one competition: its identity, participants, recommendations and its list
 * of stages. InitializeDependencies must run before the Name or stage-count properties are read.
 * It fills them from the localization singleton and from EtapeStaticDataList, then lets each stage
 * build its own name from this competition.
 */
using System.Collections.Generic;
using FenvaLin.Localization;
using UnityEngine;

/// <summary>
/// Holds the static data for a Competition.
/// </summary>
public class CompetitionStaticData
{
    public int CareerStepPageId;
    public int CompetitionId;
    public int Variant;
    public string NameLocalizationId;
    public string Name { get; private set; }
    public string LogoImageName;
    public string LogoImageAssetBundle;
    public int TypeRawValue;
    public CompetitionType Type;
    public List<int> ParticipatingTeamsIdList;
    public bool ParticipatingTeamsCanChangeStrategyThroughoutTheStage;
    public List<int> ParticipatingTeamsBikeUpgradeLevelList;
    public int RecommendedBikeLevel;
    public int RecommendedTeamRating;
    public int NumberOfEtapes { get; private set; }
    public int NumberOfSoloTimeTrials { get; private set; }
    public int NumberOfTeamTimeTrials { get; private set; }
    public int NumberOfFlatStages { get; private set; }
    public int NumberOfClobberstoneStages { get; private set; }
    public int NumberOfAccidentalStages { get; private set; }
    public int NumberOfMountainStages { get; private set; }
    public string ImageName;
    public string ImageBundleName;
    public List<int> RestDaysList;
    public int MaxReplacementsAllowed;
    public CompetitionObjectivesStaticData ObjectivesStaticData;
    public List<EtapeStaticData> EtapeStaticDataList;

    /// <summary>
    /// Name is set before the loop because each stage puts competition.Name into its own title.
    /// </summary>
    public void InitializeDependencies()
    {
        Name = LocalizationManager.Instance.GetLocalizedString(NameLocalizationId);
        
        NumberOfEtapes = EtapeStaticDataList.Count;
        // Each count makes a new list with FindAll and takes its size. A SubType outside these six
        // is counted by none of them, so the six can sum to less than NumberOfEtapes.
        NumberOfSoloTimeTrials = EtapeStaticDataList.FindAll(e => e.SubType == EtapeSubType.TIME_TRIAL).Count;
        NumberOfTeamTimeTrials = EtapeStaticDataList.FindAll(e => e.SubType == EtapeSubType.TEAM_TIME_TRIAL).Count;
        NumberOfFlatStages = EtapeStaticDataList.FindAll(e => e.SubType == EtapeSubType.NORMAL_FLAT).Count;
        NumberOfClobberstoneStages = EtapeStaticDataList.FindAll(e => e.SubType == EtapeSubType.CLOBBERSTONE).Count;
        // NumberOfAccidentalStages counts the stages whose SubType is NORMAL_BUMPY.
        NumberOfAccidentalStages = EtapeStaticDataList.FindAll(e => e.SubType == EtapeSubType.NORMAL_BUMPY).Count;
        NumberOfMountainStages = EtapeStaticDataList.FindAll(e => e.SubType == EtapeSubType.NORMAL_MOUNTAIN).Count;

        for (int i = 0; i < EtapeStaticDataList.Count; i++)
        {
            EtapeStaticDataList[i].InitializeDependencies(this);
        }
    }
}
