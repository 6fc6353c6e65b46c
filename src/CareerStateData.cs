using System.Collections.Generic;
using System.Linq;
using FenvaLin.Player;

/// <summary>
/// What the player does in the career: the state of every career step, page and competition
/// (built over CareerStaticData), which of them is selected, and lookups over them.
/// The season runs through the active career steps in Order, their pages and their
/// competitions in list order, and starts again from the first one.
/// </summary>
public class CareerStateData
{
    public List<CareerStepStateData> CareerStepStateDataList;

    private CareerStaticData staticData;
    private CareerStepStateData selectedCareerStep;

    public CareerStateData(CareerStaticData careerStaticData)
    {
        staticData = careerStaticData;
        CareerStepStateDataList = new List<CareerStepStateData>();
        for (int i = 0; i < careerStaticData.CareerSteps.Count; i++)
        {
            CareerStepStateDataList.Add(new CareerStepStateData(careerStaticData.CareerSteps[i]));
        }
    }

    /// <summary>
    /// Builds the stages and teams of every competition, then selects the competition the season
    /// is at (read from the loaded player profile).
    /// </summary>
    public void Init()
    {
        foreach (CompetitionStateData competition in AllCompetitions())
        {
            // A stage's gates and messages come from its map (Resources/Data/Maps) before its state is built.
            foreach (EtapeStaticData etape in competition.StaticData.EtapeStaticDataList)
            {
                if (etape.EtapeGatesStaticData == null)
                {
                    SaveHelper.LoadStaticEtapeGatesAndMessages(etape);
                }
            }
            competition.Init();
        }
        selectedCareerStep = null;
        InitInside();
    }

    /// <summary>
    /// Makes sure a career step, one of its pages and one of its competitions are selected, so that
    /// GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition() can be read. Defaults to
    /// the competition the season is at. A selection already made is kept.
    /// </summary>
    public void InitInside()
    {
        CompetitionStateData seasonCompetition = FindCompetition(Singleton<PlayerProfile>.Instance.GetSeasonCurrentCompetitionId());
        if (selectedCareerStep == null)
        {
            selectedCareerStep = seasonCompetition != null ? seasonCompetition.PageReference.CareerStepReference : OrderedSteps().FirstOrDefault();
        }
        if (selectedCareerStep != null)
        {
            selectedCareerStep.SelectDefault(seasonCompetition);
        }
    }

    public CareerStepStateData GetSelectedCareerStep()
    {
        if (selectedCareerStep == null)
        {
            InitInside();
        }
        return selectedCareerStep;
    }

    /// <summary>
    /// Selects the career step with this id; its page and competition selections are kept.
    /// </summary>
    public void SetSelectedCareerStep(int careerStepId)
    {
        CareerStepStateData step = CareerStepStateDataList.Find(s => s.StaticData.CareerStepId == careerStepId);
        if (step != null)
        {
            selectedCareerStep = step;
        }
    }

    /// <summary>
    /// Saves every competition whose progress changed since it was last saved.
    /// </summary>
    public void SaveProgressIfNeeded()
    {
        foreach (CompetitionStateData competition in AllCompetitions())
        {
            competition.SaveProgressIfNeeded();
        }
    }

    /// <summary>
    /// Returns the competition with this id, or null.
    /// </summary>
    public CompetitionStateData FindCompetition(int competitionId)
    {
        foreach (CompetitionStateData competition in AllCompetitions())
        {
            if (competition.StaticData.CompetitionId == competitionId)
            {
                return competition;
            }
        }
        return null;
    }

    public CompetitionStaticData FindCompetitionStaticData(int competitionId)
    {
        return staticData.GetCompetitionWithId(competitionId);
    }

    /// <summary>
    /// Returns the career step that holds the competition, or null.
    /// </summary>
    public CareerStepStaticData FindCompetitionCareerStepStaticData(int competitionId)
    {
        CompetitionStateData competition = FindCompetition(competitionId);
        return competition != null ? competition.PageReference.CareerStepReference.StaticData : null;
    }

    /// <summary>
    /// The competition after this one in the season; after the last one comes the first one
    /// (a new season). Null when the id is unknown.
    /// </summary>
    public CompetitionStateData FindNextCompetition(int competitionId)
    {
        List<CompetitionStateData> season = SeasonCompetitions(competitionId);
        int index = season.FindIndex(c => c.StaticData.CompetitionId == competitionId);
        return index < 0 ? null : season[(index + 1) % season.Count];
    }

    /// <summary>
    /// The competition before this one in the season; before the first one comes the last one.
    /// Null when the id is unknown.
    /// </summary>
    public CompetitionStateData FindPreviousCompetition(int competitionId)
    {
        List<CompetitionStateData> season = SeasonCompetitions(competitionId);
        int index = season.FindIndex(c => c.StaticData.CompetitionId == competitionId);
        return index < 0 ? null : season[(index + season.Count - 1) % season.Count];
    }

    /// <summary>
    /// True when the season has already gone past this competition: it comes before the
    /// competition the season is at.
    /// </summary>
    public bool IsPassed(int competitionId)
    {
        List<CompetitionStateData> season = SeasonCompetitions(competitionId);
        int index = season.FindIndex(c => c.StaticData.CompetitionId == competitionId);
        int current = season.FindIndex(c => c.StaticData.CompetitionId == Singleton<PlayerProfile>.Instance.GetSeasonCurrentCompetitionId());
        return index >= 0 && current >= 0 && index < current;
    }

    private IEnumerable<CareerStepStateData> OrderedSteps()
    {
        return CareerStepStateDataList.OrderBy(s => s.StaticData.Order);
    }

    private IEnumerable<CompetitionStateData> AllCompetitions()
    {
        foreach (CareerStepStateData step in CareerStepStateDataList)
        {
            foreach (CareerStepPageStateData page in step.Pages)
            {
                foreach (CompetitionStateData competition in page.Competitions)
                {
                    yield return competition;
                }
            }
        }
    }

    /// <summary>
    /// The competitions of the active career steps in season order. A competition of an inactive
    /// step is looked up among all steps, so that it still has neighbours.
    /// </summary>
    private List<CompetitionStateData> SeasonCompetitions(int competitionId)
    {
        List<CompetitionStateData> season = new List<CompetitionStateData>();
        List<CompetitionStateData> all = new List<CompetitionStateData>();
        foreach (CareerStepStateData step in OrderedSteps())
        {
            foreach (CareerStepPageStateData page in step.Pages)
            {
                all.AddRange(page.Competitions);
                if (step.StaticData.IsActive)
                {
                    season.AddRange(page.Competitions);
                }
            }
        }
        return season.Exists(c => c.StaticData.CompetitionId == competitionId) ? season : all;
    }
}
