using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The rankings of the running race (time, sprint, mountain, additional), kept in order while the
/// riders pass the gates, and the points the gates give.
/// </summary>
public class StatisticsHelper : Singleton<StatisticsHelper>
{
    public Cyclist[] TimeRanking;
    public Cyclist[] SprintRanking;
    public Cyclist[] MountainRanking;
    public Cyclist[] AdditionalRanking;

    private List<Cyclist> cyclists = new List<Cyclist>();

    private static CompetitionType RaceCompetitionType
    {
        get { return (CompetitionType)GameplayController.Instance.CompetitionRawType; }
    }

    /// <summary>
    /// Sprint points the rider in this place (1 for the first) gets at the gate. A place below 1
    /// asks for the first place's points. A finish line gives the finish table of the stage's
    /// profile, an intermediate sprint the intermediate table; other gates give none.
    /// </summary>
    public static int SprintPointForGate(EtapeStaticData etape, EtapeGateStaticData gate, int position, int competitionRawType)
    {
        EtapeGateTypeStaticData points = GetPointsTables(competitionRawType);
        if (points == null)
        {
            return 0;
        }
        int[] table = null;
        if (gate.IsFinishLine || gate.Type == EtapeGateType.GATE_TYPE_FINISH_LINE)
        {
            if (etape.Type == EtapeType.ETAPE_TIME_TRIAL || etape.Type == EtapeType.ETAPE_TEAM_TIME_TRIAL)
                table = points.SprintFinishTimeTrial;
            else if (etape.SubType == EtapeSubType.NORMAL_MOUNTAIN)
                table = points.SprintFinishHardMountains;
            else if (etape.SubType == EtapeSubType.NORMAL_BUMPY)
                table = points.SprintFinishMediumMountains;
            else
                table = points.SprintFinishFlat;
        }
        else if (gate.Type == EtapeGateType.GATE_TYPE_INTERMEDIATE_SPRINT)
        {
            table = points.SprintIntermediate;
        }
        return PointsAt(table, position);
    }

    /// <summary>
    /// Mountain points the rider in this place (1 for the first) gets at the gate, by the climb's
    /// category; doubled on a summit finish when the rules say so. A place below 1 asks for the
    /// first place's points.
    /// </summary>
    public static int MountainPointForGate(EtapeStaticData etape, EtapeGateStaticData gate, int position, int competitionRawType)
    {
        EtapeGateTypeStaticData points = GetPointsTables(competitionRawType);
        if (points == null)
        {
            return 0;
        }
        int[] table = null;
        switch (gate.Type)
        {
            case EtapeGateType.GATE_TYPE_MOUNTAIN_HC: table = points.MountainHC; break;
            case EtapeGateType.GATE_TYPE_MOUNTAIN_1: table = points.MountainCAT1; break;
            case EtapeGateType.GATE_TYPE_MOUNTAIN_2: table = points.MountainCAT2; break;
            case EtapeGateType.GATE_TYPE_MOUNTAIN_3: table = points.MountainCAT3; break;
            case EtapeGateType.GATE_TYPE_MOUNTAIN_4: table = points.MountainCAT4; break;
        }
        int result = PointsAt(table, position);
        if (gate.IsFinishLine && points.ShouldPointsBeDoubledForMountainGatesOnFinishLine)
        {
            result *= 2;
        }
        return result;
    }

    /// <summary>
    /// Orders the riders of the race that starts, from what they bring from the previous stages.
    /// </summary>
    public void StartRanking(List<Cyclist> raceCyclists)
    {
        cyclists = new List<Cyclist>(raceCyclists);
        TimeRanking = RankingsHelpers.OrderForJerseyRanking(cyclists, JerseyType.TIME_RANKING_JERSEY, RaceCompetitionType);
        SprintRanking = RankingsHelpers.OrderForJerseyRanking(cyclists, JerseyType.SPRINT_RANKING_JERSEY, RaceCompetitionType);
        MountainRanking = RankingsHelpers.OrderForJerseyRanking(cyclists, JerseyType.MOUNTAIN_RANKING_JERSEY, RaceCompetitionType);
        UpdatePositions();
    }

    public void ClearRanking()
    {
        cyclists = new List<Cyclist>();
        TimeRanking = new Cyclist[0];
        SprintRanking = new Cyclist[0];
        MountainRanking = new Cyclist[0];
        AdditionalRanking = new Cyclist[0];
    }

    public int GetMainRankingIndex(Cyclist cyclist)
    {
        return TimeRanking != null ? Array.IndexOf(TimeRanking, cyclist) : -1;
    }

    public int GetSprintRankingIndex(Cyclist cyclist)
    {
        return SprintRanking != null ? Array.IndexOf(SprintRanking, cyclist) : -1;
    }

    public int GetMountainRankingIndex(Cyclist cyclist)
    {
        return MountainRanking != null ? Array.IndexOf(MountainRanking, cyclist) : -1;
    }

    public int GetAdditionalRankingIndex(Cyclist cyclist)
    {
        return AdditionalRanking != null ? Array.IndexOf(AdditionalRanking, cyclist) : -1;
    }

    /// <summary>
    /// The rider got sprint points: the sprint ranking is ordered again.
    /// </summary>
    public void ReorderSprintRanking(Cyclist cyclist)
    {
        SprintRanking = RankingsHelpers.OrderForJerseyRanking(SprintRanking.ToList(), JerseyType.SPRINT_RANKING_JERSEY, RaceCompetitionType);
        UpdatePositions();
    }

    /// <summary>
    /// The rider got mountain points: the mountain ranking is ordered again.
    /// </summary>
    public void ReorderMountainRanking(Cyclist cyclist)
    {
        MountainRanking = RankingsHelpers.OrderForJerseyRanking(MountainRanking.ToList(), JerseyType.MOUNTAIN_RANKING_JERSEY, RaceCompetitionType);
        UpdatePositions();
    }

    /// <summary>
    /// Estimates the total time of the riders still racing (their time before the stage, the race
    /// time so far and their gap on the road to the stage leader, at his average speed) and orders
    /// the time ranking again. Riders who finished keep their time.
    /// </summary>
    public void UpdateVirtualTimeRanking()
    {
        float raceTime = GameplayController.Instance.GetCurrentRaceTime();
        List<Cyclist> racing = cyclists.FindAll(c => !c.Finished);
        if (racing.Count > 0 && raceTime > 0f)
        {
            float leaderX = racing.Max(c => c.Position.x);
            float leaderSpeed = leaderX / raceTime;
            foreach (Cyclist cyclist in racing)
            {
                float gap = leaderSpeed > 0f ? (leaderX - cyclist.Position.x) / leaderSpeed : 0f;
                cyclist.VirtualTotalTime = cyclist.Data.TotalTime + raceTime + gap;
            }
        }
        TimeRanking = RankingsHelpers.OrderForJerseyRanking(cyclists, JerseyType.TIME_RANKING_JERSEY, RaceCompetitionType);
        UpdatePositions();
    }

    /// <summary>
    /// At the end of the stage: keeps the riders' times and points and hands the jerseys to the
    /// leaders of the rankings.
    /// </summary>
    public void UpdateCyclistJerseys()
    {
        TimeRanking = RankingsHelpers.OrderForJerseyRanking(cyclists, JerseyType.TIME_RANKING_JERSEY, RaceCompetitionType);
        SprintRanking = RankingsHelpers.OrderForJerseyRanking(cyclists, JerseyType.SPRINT_RANKING_JERSEY, RaceCompetitionType);
        MountainRanking = RankingsHelpers.OrderForJerseyRanking(cyclists, JerseyType.MOUNTAIN_RANKING_JERSEY, RaceCompetitionType);
        UpdatePositions();

        // All the riders of the competition take part, also those the race did not simulate.
        CompetitionStateData competition = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition();
        List<CyclistData> data = competition != null ? competition.TourCyclists : cyclists.Select(c => c.Data).ToList();
        foreach (Cyclist cyclist in cyclists)
        {
            cyclist.Data.TotalTime = cyclist.VirtualTotalTime;
            cyclist.Data.SprintPoints = cyclist.VirtualSprintPoints;
            cyclist.Data.MountainPoints = cyclist.VirtualMountainPoints;
        }
        RankingsHelpers.UpdateJerseys(data, RaceCompetitionType, GameplayController.Instance.Map.EtapeData.StaticData.SubType);
    }

    /// <summary>
    /// Writes each rider's places and Vuelta combined points, then orders the additional ranking.
    /// </summary>
    private void UpdatePositions()
    {
        for (int i = 0; i < TimeRanking.Length; i++) TimeRanking[i].VirtualTimeRankingPosition = i + 1;
        for (int i = 0; i < SprintRanking.Length; i++) SprintRanking[i].VirtualSprintRankingPosition = i + 1;
        for (int i = 0; i < MountainRanking.Length; i++) MountainRanking[i].VirtualMountainRankingPosition = i + 1;
        foreach (Cyclist cyclist in cyclists)
        {
            cyclist.VirtualLaVueltaCombinedRankingPoints = cyclist.VirtualTimeRankingPosition + cyclist.VirtualSprintRankingPosition + cyclist.VirtualMountainRankingPosition;
            cyclist.VirtualAdditionalRankingPosition = -1;
        }
        AdditionalRanking = RankingsHelpers.OrderForJerseyRanking(cyclists, JerseyType.ADDITIONAL_RANKING_JERSEY, RaceCompetitionType);
        for (int i = 0; i < AdditionalRanking.Length; i++) AdditionalRanking[i].VirtualAdditionalRankingPosition = i + 1;
    }

    private static EtapeGateTypeStaticData GetPointsTables(int competitionRawType)
    {
        Dictionary<int, EtapeGateTypeStaticData> tables = Singleton<GameDataManager>.Instance.EtapeGateTypeStaticDataDictionary;
        return tables != null && tables.ContainsKey(competitionRawType) ? tables[competitionRawType] : null;
    }

    private static int PointsAt(int[] table, int position)
    {
        if (table == null || table.Length == 0)
        {
            return 0;
        }
        int index = position < 1 ? 0 : position - 1;
        return index < table.Length ? table[index] : 0;
    }
}
