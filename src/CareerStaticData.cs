/*
 * Holds the ordered career steps and finds a competition by id by walking steps, then pages, then
 * competitions.
 */
using System.Collections.Generic;

public class CareerStaticData
{
    public List<CareerStepStaticData> CareerSteps;

    /// <summary>
    /// Linear search in list order. If an id appears more than once, the first match wins, and an
    /// unknown id returns null. CareerSteps and every nested list must be non-null.
    /// </summary>
    public CompetitionStaticData GetCompetitionWithId(int competitionId)
    {
        for (int i = 0; i < CareerSteps.Count; i++)
        {
            var careerStep = CareerSteps[i];
            for (int j = 0; j < careerStep.Pages.Count; j++)
            {
                var page = careerStep.Pages[j];
                for (int k = 0; k < page.Competitions.Count; k++)
                {
                    var competition = page.Competitions[k];
                    if (competition.CompetitionId == competitionId)
                    {
                        return competition;
                    }
                }
            }
        }
        return null;
    }
}
