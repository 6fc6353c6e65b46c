/*
 * Holds a competition's rewards and objective targets as public integer lists, with no behaviour
 * of its own. Each list stays null until something outside this class assigns it. The Random alias
 * makes that name mean System.Random instead of UnityEngine.Random within this file.
 */
using System.Collections.Generic;
using FenvaLin.Localization;
using Random = System.Random;

public class CompetitionObjectivesStaticData
{ 
    public List<int> RewardSoftCurrency;
    public List<int> RewardHardCurrency;
    public List<int> RewardPlayerExperience;
    public List<int> BeTop1Amount;
    public List<int> BeTopX;
    public List<int> BeTopXAmount;
    public List<int> SprintPointsToGather;
    public List<int> MountainPointsToGather;
    public List<int> BeTopXTimeRanking;
    public List<int> DefendTimeRankingJerseyXTimes;
    public List<int> BeTopXSprintRanking;
    public List<int> BeTopXSprintRankingAmount;
    public List<int> DefendSprintRankingJerseyXTimes;
    public List<int> BeTopXMountainRanking;
    public List<int> BeTopXMountainRankingAmount;
    public List<int> DefendMountainRankingJerseyXTimes;
}
