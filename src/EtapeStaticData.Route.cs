/*
 * Static data of one stage: the fields that place it in its parent competition and describe its
 * route, background and ranking images, mountain and sprint points, time bonus and raw type
 * values, with the segments read through from TerrainData.
 */
using FenvaLin.Localization;
using UnityEngine;

/// <summary>
/// Holds the static data related to a EtapeStage.
/// </summary>
public partial class EtapeStaticData
{
    public int ParentCompetitionCareerPageId;
    public int ParentCompetitionId;
    public int CompetitionStageNumber;

    public bool IsRestDay;

    public float Speed;

    public string Description;

    public string BackgroundImageName;
    public string BackgroundImageAssetBundle;

    public string RankingImageName;
    public string RankingImageAssetBundle;

    public float StartingPointPosition;
    public float FinishingPointPosition;
    public float FullRouteLength;

    public string ObjectiveSceneName;

    public TerrainData TerrainData;

    public MountainPoint[] MountainPoints;
    public SprintPoint[] SprintPoints;

    public bool TimeIsBonus;
    public int TimeBonus;

    public int TypeRawValue;

    public int SubTypeRawValue;

    public string HelpId;

    public CompetitionStaticData ParentCompetitionReference;

    /// <summary>
    /// Segments is not stored here but read from TerrainData on each access, so TerrainData must be
    /// set first.
    /// </summary>
    public SegmentStaticData[] Segments => TerrainData.Segments;
}
