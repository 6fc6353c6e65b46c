/*
 * One career step: its display assets, two logo slots that point at competitions by id, and its
 * pages. InitializeDependencies resolves the localized name and logo images, then passes
 * initialization down to each page and from there to each competition.
 */
using System.Collections.Generic;
using FenvaLin.Localization;
using UnityEngine;

public class CareerStepStaticData
{
    public int CareerStepId;
    public int Order;
    public bool IsActive;
    public string Name { get; private set; }
    public string NameLocalizationId;
    public string BoxImageName;
    public string BoxHeaderIconName;
    public string BackgroundName;
    public string BackgroundAssetBundleName;
    public int Logo1CompetitionId;
    public string Logo1ImageName { get; private set; }
    public string Logo1ImageBundleName { get; private set; }
    public int Logo2CompetitionId;
    public string Logo2ImageName { get; private set; }
    public string Logo2ImageBundleName { get; private set; }
    public CompetitionStaticData CompetitionToBeFinishedToUnlock { get; private set; }
    public List<CareerStepPageStaticData> Pages;

    /// <summary>
    /// Logo lookups need only competition ids and logo fields, so they can run before the pages and
    /// competitions resolve their own names.
    /// </summary>
    public void InitializeDependencies()
    {
        Name = LocalizationManager.Instance.GetLocalizedString(NameLocalizationId);

        var logo1Comp = FindCompetition(Logo1CompetitionId);
        Logo1ImageName = logo1Comp != null ? logo1Comp.LogoImageName : null;
        // If no competition on this step's pages has the id, the image name is null and the bundle
        // falls back to the "logos-default-gfx" bundle name.
        Logo1ImageBundleName = logo1Comp != null ? logo1Comp.LogoImageAssetBundle : "logos-default-gfx";

        var logo2Comp = FindCompetition(Logo2CompetitionId);
        Logo2ImageName = logo2Comp != null ? logo2Comp.LogoImageName : null;
        Logo2ImageBundleName = logo2Comp != null ? logo2Comp.LogoImageAssetBundle : "logos-default-gfx";
        for (int i = 0; i < Pages.Count; i++)
        {
            Pages[i].InitializeDependencies();
        }
    }

    /// <summary>
    /// Searches only this step's own pages, in page order, and returns the first competition with
    /// the id, or null.
    /// </summary>
    public CompetitionStaticData FindCompetition(int competitionId)
    {
        for (int i = 0; i < Pages.Count; i++)
        {
            CompetitionStaticData comp = Pages[i].Competitions.Find(c => c.CompetitionId == competitionId);
            if (comp != null)
            {
                return comp;
            }
        }
        return null;
    }
}
