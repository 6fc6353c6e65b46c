using System.Collections.Generic;

/// <summary>
/// State of one page of a career step: its competitions and which one is selected.
/// </summary>
public class CareerStepPageStateData
{
    public CareerStepPageStaticData StaticData;
    public CareerStepStateData CareerStepReference;
    public List<CompetitionStateData> Competitions;

    private CompetitionStateData selectedCompetition;

    public CareerStepPageStateData(CareerStepPageStaticData staticData, CareerStepStateData careerStep)
    {
        StaticData = staticData;
        CareerStepReference = careerStep;
        Competitions = new List<CompetitionStateData>();
        for (int i = 0; i < staticData.Competitions.Count; i++)
        {
            CompetitionStateData competition = new CompetitionStateData(staticData.Competitions[i]);
            competition.PageReference = this;
            Competitions.Add(competition);
        }
    }

    /// <summary>
    /// The selected competition; the first one when none was selected.
    /// </summary>
    public CompetitionStateData GetSelectedCompetition()
    {
        if (selectedCompetition == null && Competitions.Count > 0)
        {
            selectedCompetition = Competitions[0];
        }
        return selectedCompetition;
    }

    /// <summary>
    /// Selects the competition with this id; an unknown id keeps the current selection.
    /// </summary>
    public void SetSelectedCompetition(int competitionId)
    {
        CompetitionStateData competition = Competitions.Find(c => c.StaticData.CompetitionId == competitionId);
        if (competition != null)
        {
            selectedCompetition = competition;
        }
    }

    public int GetCompetitionIndex(int competitionId)
    {
        return Competitions.FindIndex(c => c.StaticData.CompetitionId == competitionId);
    }

    internal void SelectDefault(CompetitionStateData seasonCompetition)
    {
        if (selectedCompetition == null)
        {
            selectedCompetition = seasonCompetition != null && seasonCompetition.PageReference == this ? seasonCompetition : (Competitions.Count > 0 ? Competitions[0] : null);
        }
    }
}
