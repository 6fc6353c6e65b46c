/*
 * A page of competitions inside a career step. Which league categories may enter it is held in
 * AllowedRiders, and InitializeDependencies passes localization down to every competition on the
 * page.
 */
using System.Collections.Generic;
using FenvaLin.Localization;

public class CareerStepPageStaticData
{
    public int CareerStepId;
    public int PageId;
    public int Variant;
    public string Name { get; private set; }
    public string NameLocalizationId;
    public List<LeagueCategory> AllowedRiders;
    public string InviteTitle { get; private set; }
    public string InviteTitleLocalizationId;
    public string InviteDescription { get; private set; }
    public string InviteDescriptionLocalizationId;
    public List<CompetitionStaticData> Competitions;


    /// <summary>
    /// Resolves the page name, then lets each competition resolve its own name and stage data.
    /// </summary>
    public void InitializeDependencies()
    {
        Name = LocalizationManager.Instance.GetLocalizedString(NameLocalizationId);
        for (int i = 0; i < Competitions.Count; i++)
        {
            Competitions[i].InitializeDependencies();
        }
    }

    /// <summary>
    /// True only if the league category is in AllowedRiders. AllowedRiders must be non-null.
    /// </summary>
    public bool IsAccepted(LeagueCategory league)
    {
        return AllowedRiders.Contains(league);
    }
}
