using System.Collections.Generic;
using FenvaLin.Player;

/// <summary>
/// State of one career step: its pages and which page is selected.
/// </summary>
public class CareerStepStateData
{
    public CareerStepStaticData StaticData;
    public List<CareerStepPageStateData> Pages;

    private CareerStepPageStateData selectedPage;

    /// <summary>
    /// Share of the step's best performances reached so far, from 0 to 1 (level 1 progress).
    /// </summary>
    public float Progress
    {
        get { return Singleton<PlayerProfile>.Instance.PlayerProgress.GetLVL1ProgressData().GetStepProgress(StaticData.CareerStepId); }
    }

    public CareerStepStateData(CareerStepStaticData staticData)
    {
        StaticData = staticData;
        Pages = new List<CareerStepPageStateData>();
        for (int i = 0; i < staticData.Pages.Count; i++)
        {
            Pages.Add(new CareerStepPageStateData(staticData.Pages[i], this));
        }
    }

    /// <summary>
    /// The selected page; the first page when none was selected.
    /// </summary>
    public CareerStepPageStateData GetSelectedPage()
    {
        if (selectedPage == null && Pages.Count > 0)
        {
            selectedPage = Pages[0];
        }
        return selectedPage;
    }

    /// <summary>
    /// Selects the page with this id; an unknown id keeps the current selection.
    /// </summary>
    public void SetSelectedPage(int pageId)
    {
        CareerStepPageStateData page = Pages.Find(p => p.StaticData.PageId == pageId);
        if (page != null)
        {
            selectedPage = page;
        }
    }

    public int GetPageIndex(int pageId)
    {
        return Pages.FindIndex(p => p.StaticData.PageId == pageId);
    }

    /// <summary>
    /// Only the career step the season is at can be played; the steps before and after it are
    /// locked.
    /// </summary>
    public bool IsLocked()
    {
        CareerStepStaticData seasonStep = Singleton<GameDataManager>.Instance.CareerStateData.FindCompetitionCareerStepStaticData(Singleton<PlayerProfile>.Instance.GetSeasonCurrentCompetitionId());
        return seasonStep == null || seasonStep.CareerStepId != StaticData.CareerStepId;
    }

    /// <summary>
    /// The league categories allowed on any page of the step, each once.
    /// </summary>
    public List<LeagueCategory> GetAcceptedRiders()
    {
        List<LeagueCategory> accepted = new List<LeagueCategory>();
        for (int i = 0; i < Pages.Count; i++)
        {
            List<LeagueCategory> allowed = Pages[i].StaticData.AllowedRiders;
            if (allowed == null)
            {
                continue;
            }
            for (int j = 0; j < allowed.Count; j++)
            {
                if (!accepted.Contains(allowed[j]))
                {
                    accepted.Add(allowed[j]);
                }
            }
        }
        return accepted;
    }

    /// <summary>
    /// Selects a page and competition when none is selected yet: the season's competition when it
    /// is in this step, otherwise the first ones.
    /// </summary>
    internal void SelectDefault(CompetitionStateData seasonCompetition)
    {
        if (selectedPage == null)
        {
            selectedPage = seasonCompetition != null && seasonCompetition.PageReference.CareerStepReference == this ? seasonCompetition.PageReference : (Pages.Count > 0 ? Pages[0] : null);
        }
        if (selectedPage != null)
        {
            selectedPage.SelectDefault(seasonCompetition);
        }
    }
}
