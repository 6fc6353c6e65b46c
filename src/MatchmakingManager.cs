/*
 * Shows a matchmaking table of the player's team and its opponents while the gameplay scene loads,
 * then enables a start button that enters the game. MatchmakingTableFiller waits in Update until
 * the multiplayer opponents list has entries and builds the table once. From then on it drives the
 * load bar from GameplayController progress. The first MatchmakingElement in the list is both the
 * player's row and the template cloned for each opponent row.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using FenvaLin;
using System.Linq;
using FenvaLin.Localization;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement.Loading;

/// <summary>
/// Row view holding the labels and images for one team in the table.
/// </summary>
public class MatchmakingElement : MonoBehaviour
{
    public Image backgroundImage;
    public TextMeshProUGUI teamName;
    public TextMeshProUGUI rating;
    public TextMeshProUGUI bikeLvl;
    public Image jersey;
    public Image flag;

    /// <summary>
    /// Row colors for the player's row and for alternating opponent rows. The last color has zero
    /// alpha, so those rows show no background.
    /// </summary>
    public static readonly Color32 myTeamBackground = new Color32(0, 77, 183, 255);
    public static readonly Color32 oddTeamBackground = new Color32(0, 0, 0, 150);
    public static readonly Color32 pairTeamBackground = new Color32(0, 0, 0, 0);
}

public class MatchmakingTableFiller : MonoBehaviour
{
    public ScrollRect matchMakingContainer;
    public List<MatchmakingElement> matchMakingElements;
    public TextMeshProUGUI LabelLoader; public Image LoadBar;
    public Button StartButton;
    /// <summary>
    /// initialized is set once by Build. loadingFinished is set when the loader reaches full and
    /// keeps the label from switching back to a loading text.
    /// </summary>
    bool initialized = false;
    bool loadingFinished = false;

    private void Update()
    {
        // Without row 0 there is no template or player row, so nothing happens.
        if (matchMakingElements.Count <= 0)
            return;

        // Build runs on the first frame where opponents exist. Until then the null checks keep
        // Update idle while GameDataManager is still loading.
        if (!initialized && GameDataManager.Instance != null
            && GameDataManager.Instance.MultiplayerStateData != null
            && GameDataManager.Instance.MultiplayerStateData.CurrentMultiplayerOpponents != null
            && GameDataManager.Instance.MultiplayerStateData.CurrentMultiplayerOpponents.Count > 0)
        {
            Build();
        }

        if (initialized)
        {
            // Progress is pushed every frame. Once IsEverythingLoaded is true the bar is forced to
            // full, which enables the start button.
            float progress = GameplayController.Instance.GetStartingProgress();
            UpdateLoader(progress);

            // The label shows the asset-bundle step until scene preparation starts, then the
            // generic loading text.
            if (!loadingFinished)
                LabelLoader.text = LocalizationManager.Instance.GetLocalizedString(
                    GameplayController.Instance.ScenePreparationStarted ? "ID_LOADING" : "ID_LOADING_STEP_ASSET_BUNDLES");

            if (GameplayController.Instance.IsEverythingLoaded())
                UpdateLoader(1f);
        }
    }

    /// <summary>
    /// Fills row 0 with the given values and loads its jersey and flag from the player's own state
    /// data.
    /// </summary>
    public void SetPlayerRatingData(string teamName, int rating, int bikeLvl)
    {
        matchMakingElements[0].teamName.text = teamName;
        matchMakingElements[0].rating.text = rating.ToString();
        matchMakingElements[0].bikeLvl.text = bikeLvl.ToString();

        SpriteLoader.LoadSprite(matchMakingElements[0].jersey, "teamjerseys-gfx", GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamJersey.JerseyDataId.ToString());
        SpriteLoader.LoadSprite(matchMakingElements[0].flag, "flagssmall-gfx", GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamNationality);
    }

    public void AddRatingData(string teamName, int rating, int bikeLvl, int jerseyId, string nationality)
    {
        // Clones row 0 as a template, so a new row keeps the player's texts and sprites until they
        // are overwritten below.
        MatchmakingElement toAdd = Instantiate(matchMakingElements[0].gameObject).GetComponent<MatchmakingElement>();
        toAdd.transform.SetParent(matchMakingContainer.transform);
        toAdd.transform.localScale = Vector3.one;

        // The background alternates by list size before adding. The first opponent sees a count of
        // 1 and gets the odd color; the second sees 2 and gets the transparent one.
        toAdd.backgroundImage.color = (matchMakingElements.Count % 2 == 0) ? MatchmakingElement.pairTeamBackground : MatchmakingElement.oddTeamBackground;
        toAdd.teamName.text = teamName;
        toAdd.rating.text = rating.ToString();
        toAdd.bikeLvl.text = bikeLvl.ToString();

        // A jersey ID of 0 or less, such as the -1 that Build passes when there is no jersey,
        // hides the jersey image.
        toAdd.jersey.gameObject.SetActive(jerseyId > 0);
        if (jerseyId > 0)
            SpriteLoader.LoadSprite(toAdd.jersey, "teamjerseys-gfx", jerseyId.ToString());

        // The flag is hidden for a null or empty nationality.
        toAdd.flag.gameObject.SetActive(nationality != null && nationality != string.Empty);
        if (nationality != null && nationality != string.Empty)
            SpriteLoader.LoadSprite(toAdd.flag, "flagssmall-gfx", nationality);

        matchMakingElements.Add(toAdd);
    }

    void Build()
    {
        if (initialized)
            return;

        initialized = true;

        if (GameDataManager.Instance.MultiplayerStateData.CurrentMultiplayerOpponents != null
            && GameDataManager.Instance.MultiplayerStateData.CurrentMultiplayerOpponents.Count > 0)
        {
            // An opponent's rating is its team value truncated to int, and its bike level is the
            // sum of its bike upgrade levels.
            for (int i = 0; i < GameDataManager.Instance.MultiplayerStateData.CurrentMultiplayerOpponents.Count; i++)
            {
                TeamData team = GameDataManager.Instance.MultiplayerStateData.CurrentMultiplayerOpponents[i];
                AddRatingData(team.MultiplayerOpponentName,
                              (int)team.GetValue(),
                              team.GetMultiplayerBikeUpgradeLevels().ToList().Sum(),
                              team.MultiplayerOpponentTeamJersey != null ? team.MultiplayerOpponentTeamJersey.JerseyDataId : -1,
                              team.MultiplayerOpponentTeamNationality);
            }

            // The player's rating comes from the daily challenge team when a daily challenge is
            // being played, and otherwise from the selected multi-event team.
            int ratingData = (int)(GameDataManager.Instance.MultiplayerStateData.IsPlayingDailyChallenge
                ? GameDataManager.Instance.MultiplayerStateData.CurrentDailyChallengeData.SelectedTeam.GetValue()
                : GameDataManager.Instance.MultiplayerStateData.SelectedMultiEventData.SelectedTeam.GetValue());
            SetPlayerRatingData(Singleton<PlayerProfile>.Instance.UniqueTeamName,
                                ratingData,
                                GameDataManager.Instance.BikeStaticData.GetBikeLevel(GameDataManager.Instance.PlayerStateData.BikeData));
        }

        // Disabled until UpdateLoader receives a full value, even when there were no opponents to
        // list.
        StartButton.enabled = false;
    }

    /// <summary>
    /// Sets the bar fill. At 1 or more it also enables the start button and switches the label to
    /// the start text.
    /// </summary>
    public void UpdateLoader(float percent)
    {
        LoadBar.fillAmount = percent;

        if (percent >= 1f)
        {
            StartButton.enabled = true;
            LabelLoader.text = LocalizationManager.Instance.GetLocalizedString("ID_START");
            loadingFinished = true;
        }
    }

    public void RedirectToGame()
    {
        SoundManager.Instance.PlaySound("MENU_SELECT");
        // Hides this table's parent, shows the gameplay UI and calls Pause(true), then starts the
        // game only if it has not started yet.
        gameObject.transform.parent.gameObject.SetActive(false);
        GameplayUI.Instance.ShowGameplayUI(true);
        GameplayController.Instance.Pause(true);

        if (!GameplayController.Instance.Started)
            GameplayController.Instance.StartGame();
    }
}
