/*
 * Builds the end-of-competition podium and the screen that shows it. PodiumScreen.TransitionIn
 * runs the screen's Build, then the base transition, then PodiumController.Build. PodiumController
 * reads the selected competition from GameDataManager, picks a theme colour, shows the competition
 * logo if one is set, and fills five CyclistPodiumController slots in a fixed order: time, sprint,
 * mountain, additional jersey, best team. Each slot sets its texts, loads its jersey sprite from
 * the bundle for that rule set and recolours its graphics. PodiumScreen also creates the full
 * ranking panel on first request and defers building it.
 */
using UnityEngine;
using System.Collections.Generic;
using FenvaLin.ResourcesManagement.Loading;
using FenvaLin.Localization;
using FenvaLin.Player;

public class CyclistPodiumController : MonoBehaviour {
  public TMPro.TextMeshProUGUI CyclistName;
  public TMPro.TextMeshProUGUI TeamName;

  public List<UnityEngine.UI.Graphic> GraphicList;
  public UnityEngine.UI.Image Jersey;
  public Color ColorStandard;
  public Color ColorTeam;
  public UnityEngine.UI.RawImage Background;

  /// <summary>
  /// Every Graphic in GraphicList receives the theme colour; the background is set separately and
  /// marks a slot held by the player's team with ColorTeam.
  /// </summary>
  public void Build(string cyclistName, string teamName, Color color, CompetitionType competitionType, JerseyType jerseyType, bool isTeam = false) {
    CyclistName.text = cyclistName;
    TeamName.text = teamName;

    SetupJersey(Jersey, competitionType, jerseyType);
    changeColors(color);
    if (isTeam) {
      Background.color = ColorTeam;
    } else {
      Background.color = ColorStandard;
    }
  }

  private void changeColors(Color color) {
    foreach (UnityEngine.UI.Graphic graphic in GraphicList) {
      graphic.color = color;
    }
  }

  private void SetupJersey(UnityEngine.UI.Image jersey, CompetitionType competitionType, JerseyType jerseyType) {
    // The default label shares the Tour de France branch, so any competition type other than the
    // Vuelta rules uses the jerseys-fenvalin-gfx bundle. In both branches an unknown jersey type
    // falls through to the time jersey sprite.
    switch (competitionType) {
      case CompetitionType.TOUR_DE_FRANCE_RULES_COMPETITION:
      default:
        switch (jerseyType) {
          case JerseyType.TEAM_JERSEY:
            SpriteLoader.LoadSprite(jersey, "jerseys-fenvalin-gfx", "team_jersey");
            break;
          case JerseyType.MOUNTAIN_RANKING_JERSEY:
            SpriteLoader.LoadSprite(jersey, "jerseys-fenvalin-gfx", "mountain_jersey");
            break;
          case JerseyType.TIME_RANKING_JERSEY:
          default:
            SpriteLoader.LoadSprite(jersey, "jerseys-fenvalin-gfx", "time_jersey");
            break;
          case JerseyType.SPRINT_RANKING_JERSEY:
            SpriteLoader.LoadSprite(jersey, "jerseys-fenvalin-gfx", "sprint_jersey");
            break;
          case JerseyType.ADDITIONAL_RANKING_JERSEY:
            SpriteLoader.LoadSprite(jersey, "jerseys-fenvalin-gfx", "additional_jersey");
            break;
        }
        break;
      case CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION:
        switch (jerseyType) {
          case JerseyType.TEAM_JERSEY:
            SpriteLoader.LoadSprite(jersey, "jerseys-lv-gfx", "team_jersey");
            break;
          case JerseyType.MOUNTAIN_RANKING_JERSEY:
            SpriteLoader.LoadSprite(jersey, "jerseys-lv-gfx", "mountain_jersey");
            break;
          case JerseyType.TIME_RANKING_JERSEY:
          default:
            SpriteLoader.LoadSprite(jersey, "jerseys-lv-gfx", "time_jersey");
            break;
          case JerseyType.SPRINT_RANKING_JERSEY:
            SpriteLoader.LoadSprite(jersey, "jerseys-lv-gfx", "sprint_jersey");
            break;
          case JerseyType.ADDITIONAL_RANKING_JERSEY:
            SpriteLoader.LoadSprite(jersey, "jerseys-lv-gfx", "additional_jersey");
            break;
        }
        break;
    }
  }
}

public class PodiumController : MonoBehaviour {

  public List<CyclistPodiumController> CyclistsPodiumController;
  public UnityEngine.UI.Image Logo1;
  public UnityEngine.UI.Image Logo2;
  public UnityEngine.UI.Image Logo3;

  public List<UnityEngine.UI.Graphic> GraphicList;
  public GameObject MainImageContainer;

  public void Build() {
    Singleton<SoundManager>.Instance.PlaySound("PODIUM");

    CompetitionStateData competitionData = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition();
    CompetitionType competitionType = competitionData.StaticData.Type;
    // Yellow is the starting value, so competition types not listed below keep the Tour colour.
    Color color = Color.yellow;
    switch (competitionType) {
      case CompetitionType.TOUR_DE_FRANCE_RULES_COMPETITION: {
          color = Color.yellow;
          break;
        }

      case CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION: {
          color = Color.red;
          break;
        }
    }

    changeColors(color);

    // The logo is shown only when LogoImageName is neither null nor empty; the same sprite is
    // loaded into all three logo images, and the main image container is shown or hidden together
    // with them.
    if (competitionData.StaticData.LogoImageName != null && competitionData.StaticData.LogoImageName != string.Empty) {
      Logo1.gameObject.SetActive(true);
      Logo2.gameObject.SetActive(true);
      Logo3.gameObject.SetActive(true);

      MainImageContainer.SetActive(true);

      SpriteLoader.LoadSprite(Logo1, competitionData.StaticData.LogoImageAssetBundle, competitionData.StaticData.LogoImageName);
      SpriteLoader.LoadSprite(Logo2, competitionData.StaticData.LogoImageAssetBundle, competitionData.StaticData.LogoImageName);
      SpriteLoader.LoadSprite(Logo3, competitionData.StaticData.LogoImageAssetBundle, competitionData.StaticData.LogoImageName);
    } else {
      Logo1.gameObject.SetActive(false);
      Logo2.gameObject.SetActive(false);
      Logo3.gameObject.SetActive(false);

      MainImageContainer.SetActive(false);
    }

    List<CyclistData> cyclists = competitionData.TourCyclists;
    List<TeamData> teams = competitionData.TourTeams;

    // Each ranking's first entry is its winner; indexing [0] throws if the cyclist list is empty,
    // so these three slots need at least one cyclist.
    CyclistData _cyclist = RankingsHelpers.OrderForJerseyRanking(cyclists, JerseyType.TIME_RANKING_JERSEY, competitionType)[0];
    // Slots 0 to 4 of CyclistsPodiumController are used by position, so the list must hold at
    // least five controllers in this jersey order.
    CyclistsPodiumController[0].Build(_cyclist.StaticData.Name, _cyclist.TeamData.Name, color, competitionType, JerseyType.TIME_RANKING_JERSEY, _cyclist.TeamData.IsPlayerTeam);

    CyclistData _cyclistSprint = RankingsHelpers.OrderForJerseyRanking(cyclists, JerseyType.SPRINT_RANKING_JERSEY, competitionType)[0];
    CyclistsPodiumController[1].Build(_cyclistSprint.StaticData.Name, _cyclistSprint.TeamData.Name, color, competitionType, JerseyType.SPRINT_RANKING_JERSEY, _cyclistSprint.TeamData.IsPlayerTeam);

    CyclistData _cyclistKoH = RankingsHelpers.OrderForJerseyRanking(cyclists, JerseyType.MOUNTAIN_RANKING_JERSEY, competitionType)[0];
    CyclistsPodiumController[2].Build(_cyclistKoH.StaticData.Name, _cyclistKoH.TeamData.Name, color, competitionType, JerseyType.MOUNTAIN_RANKING_JERSEY, _cyclistKoH.TeamData.IsPlayerTeam);

    List<CyclistData> _cyclistsAdditionalJersey = RankingsHelpers.OrderForJerseyRanking(cyclists, JerseyType.ADDITIONAL_RANKING_JERSEY, competitionType);
    // The additional ranking can be empty; the slot is then built with empty name and team texts
    // and the standard background.
    CyclistData _cyclistAdditionalJersey = _cyclistsAdditionalJersey.Count > 0 ? _cyclistsAdditionalJersey[0] : null;
    CyclistsPodiumController[3].Build(_cyclistAdditionalJersey != null ? _cyclistAdditionalJersey.StaticData.Name : string.Empty, _cyclistAdditionalJersey != null ? _cyclistAdditionalJersey.TeamData.Name : string.Empty, color, competitionType, JerseyType.ADDITIONAL_RANKING_JERSEY, _cyclistAdditionalJersey == null ? false : _cyclistAdditionalJersey.TeamData.IsPlayerTeam);

    TeamData _team = RankingsHelpers.OrderForTeamRanking(teams)[0];
    // The title is the localized best-team string. A team without StaticData is treated as the
    // player's team, and the name is taken from the player profile's UniqueTeamName.
    CyclistsPodiumController[4].Build(LocalizationManager.Instance.GetLocalizedString("ID_THE_BEST_TEAM"), _team.StaticData != null ? _team.StaticData.Name : PlayerProfile.Instance.UniqueTeamName, color, competitionType, JerseyType.TEAM_JERSEY, _team.IsPlayerTeam);
  }

  private void changeColors(Color color) {
    foreach (UnityEngine.UI.Graphic graphic in GraphicList) {
      graphic.color = color;
    }
  }
}

public class PodiumScreen : AbstractScreen {
  public RankingController RankingController;
  public PodiumController PodiumController;
  public RectTransform RankingContainer;
  public RectTransform RankingContainerParent;
  public GameObject RankingPrefab;

  private bool rankingBuild = false;

	void Update()
	{
	}
	
  public override void TransitionIn() {
    // The screen's Build runs before the base transition, and the podium is filled after it, so
    // the podium sound and data load once the screen has started appearing.
    Build();

    base.TransitionIn();

    this.PodiumController.Build();
  }

  public void EndTour() {
    Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");

    // Leaving the podium returns to the main menu scene.
    SceneRedirector.LoadScene("MainMenu", "menu-scene");
  }

  public void BuildRanking() {
    this.RankingController.Build(false);
  }

  public void ShowRanking() {
    Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");

    // The ranking prefab is created only on the first call; later calls reuse the
    // RankingController captured here.
    if (!rankingBuild) {
      GameObject gameObjectPrefab = Instantiate(RankingPrefab, new Vector2(), Quaternion.identity) as GameObject;
      this.RankingController = gameObjectPrefab.GetComponent<RankingController>();
      // Passing false as the second argument keeps the prefab's local layout instead of its world
      // position. The anchors 0,0 to 1,1 then stretch it to fill RankingContainerParent.
      gameObjectPrefab.GetComponent<Transform>().SetParent(RankingContainerParent, false);
      gameObjectPrefab.GetComponent<Transform>().localScale = new Vector3(1.0f, 1.0f, 1.0f);
      RectTransform rectTransform = gameObjectPrefab.GetComponent<RectTransform>();
      rectTransform.anchorMin = new Vector2(0.0f, 0.0f);
      rectTransform.anchorMax = new Vector2(1.0f, 1.0f);
    }
    rankingBuild = true;

    // BuildRanking is called by name through Invoke half a second later, so renaming that method
    // breaks the deferred build without a compile error; the container is shown right away in the
    // meantime.
    if (!this.RankingController.built) {
      // dirty hack
      this.Invoke("BuildRanking", 0.5f);
    }

    RankingContainer.gameObject.SetActive(true);
  }

  public void CloseRanking() {
    RankingContainer.gameObject.SetActive(false);
  }

  public override void endTransitionIn() {
    base.endTransitionIn();
  }
}
