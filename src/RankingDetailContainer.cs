/*
 * Displays one ranking row: a background bar, jersey and flag sprites, and rank, name, value and
 * gap texts. The six-argument Build shows integer points on alternating grey and black bars. The
 * overload called by RankingController highlights the player's team in blue and formats the value
 * as a time, points or a distance, along with the gap to the leader.
 */
using UnityEngine.UI;
using UnityEngine;
using TMPro;
using System;

public class RankingDetailContainer : MonoBehaviour 
{
	public GameObject black;
	public GameObject grey;
	public GameObject blue;
	public Image jerseyImage;
    public Image flagImage;
    public TextMeshProUGUI labelRanking;
	public TextMeshProUGUI labelRider;
	public TextMeshProUGUI labelTime;
	public TextMeshProUGUI labelGap;

    /// <summary>
    /// Here odd indexes get the grey bar, while the other overload gives grey to even indexes. The
    /// jersey appears only for ids above zero and the flag only for a non-empty nationality.
    /// </summary>
    public void Build(int index, int rank, string teamName, int points, int jerseyId, string nationality)
    {
		grey.SetActive(false);
		black.SetActive(false);

		if(index % 2 == 1)
		{
			grey.SetActive(true);
		}
		else
		{
			black.SetActive(true);
		}

        jerseyImage.gameObject.SetActive(jerseyId > 0);
        if (jerseyId > 0)
            FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(jerseyImage, "teamjerseys-gfx", jerseyId.ToString(), false);

        flagImage.gameObject.SetActive(nationality != null && nationality != string.Empty);
        if (nationality != null && nationality != string.Empty)
            FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(flagImage, "flagssmall-gfx", nationality, false);

		labelRanking.text = rank.ToString();
        labelRider.text = teamName;
		labelTime.text = points.ToString();
    }

    public void Build(RankingController controller, int index, int rank, string name, TeamData team, string nationality, float timeOrPoints, float gap, bool displayAll, bool isPointsInsteadOfTime = false, bool isDistanceInsteadOfPoints = false)
	{
		blue.SetActive(false);
		grey.SetActive(false);
		black.SetActive(false);

		if (team.IsPlayerTeam)
		{
			blue.SetActive(true);
		}
		else if( index % 2 == 0)
		{
			grey.SetActive(true);
		}
		else
		{
			black.SetActive(true);
		}

		labelRanking.text = rank.ToString();
        labelRider.text = name;

        // The jersey id comes from the team's jersey, else its static data reference, else a fixed
        // default id.
        FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(jerseyImage, "teamjerseys-gfx", (team.Jersey != null) ? team.Jersey.JerseyDataId.ToString() : (team.StaticData != null) ? team.StaticData.JerseyStaticDataReference.JerseyDataId.ToString() : (23).ToString(), false);

        flagImage.gameObject.SetActive(true);

        if (nationality == null || nationality == string.Empty)
            flagImage.gameObject.SetActive(false);
        else
            FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(flagImage, "flagssmall-gfx", nationality, false);

        string time;

        if(isPointsInsteadOfTime)
        {
            // Points use format "0", so 12.4 shows as 12; a distance uses two decimals followed by
            // the localized suffix.
            time = timeOrPoints.ToString(isDistanceInsteadOfPoints ? "0.00 " + Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_DISTANCE_SUFFIX") : "0"); 
        }
        else
        {
            // Hours include whole days, so 90061 seconds shows as 25h01m01s; fractions of a second
            // are dropped.
            var t = TimeSpan.FromSeconds(timeOrPoints);

            time =  string.Format("{0}h{1:D2}m{2:D2}s",
                                    t.Hours + (t.Days*24),
                                    t.Minutes,
                                    t.Seconds);
        }

        labelTime.text = time;

        string gapLabel;
        if(isPointsInsteadOfTime && !isDistanceInsteadOfPoints)
        {
            // Whole-number gap, with zero shown as a dash.
            gapLabel = gap == 0 ? "-" : gap.ToString("0");
        }
        else
        {
            var g = TimeSpan.FromSeconds(gap);
            var displayHoursGap = g.Hours + (g.Days*24);

            gapLabel = string.Empty;

            // Time and distance gaps: zero gives a dash, 125 seconds gives +02'05'' and 3725
            // seconds gives +1h02m, leaving out the seconds.
            if (gap == 0)
                gapLabel = "-";
            else if (displayHoursGap <= 0)
                gapLabel = "+" + string.Format("{0:D2}'{1:D2}''",
                                                 g.Minutes,
                                                 g.Seconds);
            else
            {
                gapLabel = "+" + displayHoursGap.ToString() + "h" + string.Format("{0:D2}m", g.Minutes);
            }
        }

		labelGap.text = gapLabel;
	}
}
