/*
 * Shows one competition objective and redraws it with a projected value as stage results come in.
 * Build must run first, because it stores the objective data and competition type that
 * UpdateValues reads. Each UpdateValues call works out what the current stage would add, adds that
 * to the stored current value, caps it at the target and draws a copy. The stored data therefore
 * stays unchanged, and repeated calls do not pile up.
 */
using UnityEngine;

/// <summary>
/// One objective of the competition on the race screen, with its progress as it would stand if
/// the stage ended now (counted the way CompetitionObjectivesData.UpdateObjectives counts it).
/// </summary>
public class InGameObjectives : MonoBehaviour
{
    public SingleObjectiveController Objective;

    private CompetitionObjectivesSingleData objectiveData;
    private CompetitionType competitionType;

    public void Build(CompetitionObjectivesSingleData data, CompetitionType type)
    {
        objectiveData = data;
        competitionType = type;
        Objective.drawObjective(objectiveData, competitionType);
    }

    public void UpdateValues(int bestStageRanking, int sprintPointsGathered, int mountainPointsGathered,
        int currentBestOverallTimeRankingPosition, int currentBestOverallSprintRankingPosition, int currentBestOverallMountainRankingPosition,
        int previousBestOverallTimeRankingPosition, int previousBestOverallSprintRankingPosition, int previousBestOverallMountainRankingPosition,
        int finalBestTimeRankingPosition, int finalBestSprintRankingPosition, int finalBestMountainRankingPosition)
    {
        // Objective types not listed below add nothing.
        int gained = 0;
        switch (objectiveData.Type)
        {
            case CareerObjectiveType.BE_TOP_1_STAGE_RANKING:
                // Ranking objectives add one when met, while the points objectives add the points
                // themselves.
                gained = bestStageRanking == 1 ? 1 : 0;
                break;
            case CareerObjectiveType.BE_TOP_X_STAGE_RANKING:
                // Example: with TargetValueSpecial 3, a best stage ranking of 2 gives 1 and a
                // ranking of 4 gives 0.
                gained = bestStageRanking <= objectiveData.TargetValueSpecial ? 1 : 0;
                break;
            case CareerObjectiveType.SPRINT_POINTS:
                gained = sprintPointsGathered;
                break;
            case CareerObjectiveType.MOUNTAIN_POINTS:
                gained = mountainPointsGathered;
                break;
            case CareerObjectiveType.BE_TOP_X_TIME_RANKING:
                // This case compares the final time position with TargetValue, while the sprint
                // and mountain cases compare current positions with TargetValueSpecial.
                gained = finalBestTimeRankingPosition <= objectiveData.TargetValue ? 1 : 0;
                break;
            case CareerObjectiveType.DEFEND_TIME_RANKING_JERSEY:
                // A defence counts only when the best rider led this ranking both before the stage
                // and now.
                gained = previousBestOverallTimeRankingPosition == 1 && currentBestOverallTimeRankingPosition == 1 ? 1 : 0;
                break;
            case CareerObjectiveType.BE_TOP_X_SPRINT_RANKING:
                gained = currentBestOverallSprintRankingPosition <= objectiveData.TargetValueSpecial ? 1 : 0;
                break;
            case CareerObjectiveType.DEFEND_SPRINT_RANKING_JERSEY:
                gained = previousBestOverallSprintRankingPosition == 1 && currentBestOverallSprintRankingPosition == 1 ? 1 : 0;
                break;
            case CareerObjectiveType.BE_TOP_X_MOUNTAIN_RANKING:
                gained = currentBestOverallMountainRankingPosition <= objectiveData.TargetValueSpecial ? 1 : 0;
                break;
            case CareerObjectiveType.DEFEND_MOUNTAIN_RANKING_JERSEY:
                gained = previousBestOverallMountainRankingPosition == 1 && currentBestOverallMountainRankingPosition == 1 ? 1 : 0;
                break;
        }

        // A fresh object is drawn so that objectiveData keeps its stored current value.
        CompetitionObjectivesSingleData projected = new CompetitionObjectivesSingleData();
        projected.Type = objectiveData.Type;
        projected.TargetValue = objectiveData.TargetValue;
        projected.TargetValueSpecial = objectiveData.TargetValueSpecial;
        // Example: CurrentValue 40, 25 sprint points gained and TargetValue 50 give min(65, 50) =
        // 50, so the drawn value never passes the target.
        projected.CurrentValue = Mathf.Min(objectiveData.CurrentValue + gained, objectiveData.TargetValue);
        Objective.drawObjective(projected, competitionType);
    }
}
