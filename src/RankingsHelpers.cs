using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Orders of the race rankings (time, sprint, mountain, additional, team), for the riders of a
/// running race (their virtual values) and for the competition's stored data, and the simulation
/// of time trials, which are not raced.
/// The additional ranking is, under Vuelta rules, the combined ranking (lowest sum of the places
/// in the time, sprint and mountain rankings first) and, under Tour rules, the time ranking of
/// the young riders (at most ADDITIONAL_RANKING_MAX_AGE years old).
/// </summary>
public static class RankingsHelpers
{
    public const int ADDITIONAL_RANKING_MAX_AGE = 25;

    /// <summary>
    /// Riders of the running race in the order of the jersey's ranking, leader first.
    /// </summary>
    public static Cyclist[] OrderForJerseyRanking(List<Cyclist> cyclists, JerseyType jersey, CompetitionType competitionType)
    {
        switch (jersey)
        {
            case JerseyType.SPRINT_RANKING_JERSEY:
                return cyclists.OrderByDescending(c => c.VirtualSprintPoints).ThenBy(c => c.VirtualTotalTime).ToArray();
            case JerseyType.MOUNTAIN_RANKING_JERSEY:
                return cyclists.OrderByDescending(c => c.VirtualMountainPoints).ThenBy(c => c.VirtualTotalTime).ToArray();
            case JerseyType.ADDITIONAL_RANKING_JERSEY:
                if (competitionType == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION)
                {
                    return cyclists.OrderBy(c => c.VirtualLaVueltaCombinedRankingPoints).ThenBy(c => c.VirtualTotalTime).ToArray();
                }
                return cyclists.Where(c => IsYoungRider(c.Data)).OrderBy(c => c.VirtualTotalTime).ToArray();
            default:
                return cyclists.OrderBy(c => c.VirtualTotalTime).ToArray();
        }
    }

    /// <summary>
    /// Riders of the competition (stored totals) in the order of the jersey's ranking, leader first.
    /// </summary>
    public static List<CyclistData> OrderForJerseyRanking(List<CyclistData> cyclists, JerseyType jersey, CompetitionType competitionType)
    {
        switch (jersey)
        {
            case JerseyType.SPRINT_RANKING_JERSEY:
                return cyclists.OrderByDescending(c => c.SprintPoints).ThenBy(c => c.TotalTime).ToList();
            case JerseyType.MOUNTAIN_RANKING_JERSEY:
                return cyclists.OrderByDescending(c => c.MountainPoints).ThenBy(c => c.TotalTime).ToList();
            case JerseyType.ADDITIONAL_RANKING_JERSEY:
                if (competitionType == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION)
                {
                    return cyclists.OrderBy(c => c.CombinedRankingPoints).ThenBy(c => c.TotalTime).ToList();
                }
                return cyclists.Where(c => IsYoungRider(c)).OrderBy(c => c.TotalTime).ToList();
            default:
                return cyclists.OrderBy(c => c.TotalTime).ToList();
        }
    }

    /// <summary>
    /// Teams of the running race, lowest total time of their riders first.
    /// </summary>
    public static List<Team> OrderForTeamRanking(List<Team> teams)
    {
        return teams.OrderBy(t => t.TotalVirtualTime()).ToList();
    }

    public static List<TeamData> OrderForTeamRanking(List<TeamData> teams)
    {
        return teams.OrderBy(t => t.TotalTime()).ToList();
    }

    /// <summary>
    /// True while a race runs: the rankings shown are then the live ones of the race.
    /// </summary>
    public static bool ShouldDisplayIngameRanking()
    {
        return GameplayController.Instance != null && !GameplayController.Instance.IsMultiplayer
            && StatisticsHelper.Instance != null && StatisticsHelper.Instance.TimeRanking != null && StatisticsHelper.Instance.TimeRanking.Length > 0;
    }

    /// <summary>
    /// Runs a time trial stage without racing it. A rider's time lies between the stage's best and
    /// worst time trial times, by his overall value among the riders of the competition (in a team
    /// time trial, by his team's value, and the whole team gets the same time). The times are added
    /// to the riders' totals, the jerseys are handed out and the competition moves on to its next
    /// stage and is saved.
    /// </summary>
    public static void SimulateTimeTrial(CompetitionStateData competition, EtapeData etape, bool isTeamTimeTrial)
    {
        List<CyclistData> cyclists = competition.TourCyclists;
        if (cyclists.Count == 0)
        {
            return;
        }

        Dictionary<CyclistData, float> values = new Dictionary<CyclistData, float>();
        foreach (CyclistData cyclist in cyclists)
        {
            values[cyclist] = isTeamTimeTrial && cyclist.TeamData != null ? cyclist.TeamData.GetValue() : cyclist.GetOverallValue();
        }
        float best = values.Values.Max();
        float worst = values.Values.Min();
        float bestTime = etape.StaticData.BestTimeTrialTime;
        float worstTime = etape.StaticData.WorstTimeTrialTime;

        CyclistData winner = null;
        float winnerTime = float.MaxValue;
        foreach (CyclistData cyclist in cyclists)
        {
            float share = best > worst ? (best - values[cyclist]) / (best - worst) : 0f;
            float time = bestTime + share * (worstTime - bestTime);
            cyclist.TotalTime += time;
            if (time < winnerTime)
            {
                winnerTime = time;
                winner = cyclist;
            }
        }
        winner.EtapesWon++;

        UpdateJerseys(cyclists, competition.StaticData.Type, etape.StaticData.SubType);

        competition._tourCyclists = null;
        competition.UnlockNextEtapeIfNeeded(etape.StaticData.EtapeId, etape.StaticData.EtapeNumber);
        competition.SaveDynamicData();
    }

    /// <summary>
    /// Hands the jerseys to the leaders of the rankings of the stored totals, sets the Vuelta
    /// combined points, the jersey each rider wears and the count of stages each jersey was held.
    /// </summary>
    internal static void UpdateJerseys(List<CyclistData> cyclists, CompetitionType competitionType, EtapeSubType etapeSubType)
    {
        List<CyclistData> byTime = OrderForJerseyRanking(cyclists, JerseyType.TIME_RANKING_JERSEY, competitionType);
        List<CyclistData> bySprint = OrderForJerseyRanking(cyclists, JerseyType.SPRINT_RANKING_JERSEY, competitionType);
        List<CyclistData> byMountain = OrderForJerseyRanking(cyclists, JerseyType.MOUNTAIN_RANKING_JERSEY, competitionType);
        foreach (CyclistData cyclist in cyclists)
        {
            cyclist.CombinedRankingPoints = byTime.IndexOf(cyclist) + bySprint.IndexOf(cyclist) + byMountain.IndexOf(cyclist) + 3;
        }
        List<CyclistData> byAdditional = OrderForJerseyRanking(cyclists, JerseyType.ADDITIONAL_RANKING_JERSEY, competitionType);

        foreach (CyclistData cyclist in cyclists)
        {
            cyclist.IsTimeRankingJerseyWearer = byTime.Count > 0 && byTime[0] == cyclist;
            cyclist.IsSprintRankingJerseyWearer = bySprint.Count > 0 && bySprint[0] == cyclist;
            cyclist.IsMountainRankingJerseyWearer = byMountain.Count > 0 && byMountain[0] == cyclist;
            cyclist.IsAdditionalRankingJerseyWearer = byAdditional.Count > 0 && byAdditional[0] == cyclist;

            if (cyclist.IsTimeRankingJerseyWearer) cyclist.StagesCountThatHadMainJersey++;
            if (cyclist.IsSprintRankingJerseyWearer) cyclist.StagesCountThatHadSprintJersey++;
            if (cyclist.IsMountainRankingJerseyWearer) cyclist.StagesCountThatHadMountainJersey++;
            if (cyclist.IsAdditionalRankingJerseyWearer) cyclist.StagesCountThatHadAdditionalJersey++;

            JerseyType worn = Helpers.GetWearingJersey(cyclist, etapeSubType);
            cyclist.JerseyType = worn == JerseyType.UNKNOWN_JERSEY ? JerseyType.TEAM_JERSEY : worn;
        }
    }

    private static bool IsYoungRider(CyclistData cyclist)
    {
        return cyclist.StaticData != null && cyclist.StaticData.Age <= ADDITIONAL_RANKING_MAX_AGE;
    }
}
