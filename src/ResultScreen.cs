/*
 * Runs the race result screen: TransitionIn rebuilds the dragged panel with a result page and then
 * a ranking page, restarts the music with the result track, wires two tab buttons that swap canvas
 * alphas and scroll the panel, and fills both pages 0.3 seconds later through buildControllers.
 * confirmCallback returns to the main menu after multiplayer or a non-final etape, and goes to the
 * podium screen after the last etape of a career competition.
 */
using FenvaLin.Localization;
using UnityEngine;
using UnityEngine.UI;

public class ResultScreen : AbstractScreen
{
    public RankingController RankingController;
    public ResultController ResultController;

    public GameObject RankingPrefab;
    public GameObject ResultPrefab;

    public DraggedPanel DraggedPanel;

    public Button ContinueButton;

    public Button ButtonRanking;
    public Button ButtonResult;

    public CanvasGroup CanvasRanking;
    public CanvasGroup CanvasResult;

    public GameObject Fade;


    public override void TransitionIn()
    {
        base.TransitionIn();
        Build();
        DraggedPanel.DestroyContents();
        DraggedPanel.Init();
        SoundManager.Instance.StopAllMusics(0.0f, new System.Action(() =>
        {
            SoundManager.Instance.PlayMusic("RESULT_MUSIC", true, 0.5f);
        }));

        GameObject resultGameObject = DraggedPanel.addDynamicContent(ResultPrefab);
        ResultController = resultGameObject.GetComponent<ResultController>();
        ResultController.transform.localScale = Vector3.one;

        GameObject rankingGameObject = DraggedPanel.addDynamicContent(RankingPrefab);
        RankingController = rankingGameObject.GetComponent<RankingController>();
        RankingController.transform.localScale = Vector3.one;

        DraggedPanel.Build();
        DraggedPanel.Reset(-1);

        ButtonResult.gameObject.SetActive(true);
        ButtonRanking.gameObject.SetActive(true);

        // CanvasRanking starts shown; each tab button sets the two alphas to opposite values, 1
        // and 0, before scrolling the panel to its page.
        CanvasRanking.alpha = 1.0f;
        CanvasResult.alpha = 0.0f;

        ButtonRanking.onClick.AddListener(() =>
        {
            SoundManager.Instance.PlaySound("MENU_SELECT", false);
            CanvasRanking.alpha = 0;
            CanvasResult.alpha = 1;
            DraggedPanel.GoTo(1, 0, false);
        });

        ButtonResult.onClick.AddListener(() =>
        {
            SoundManager.Instance.PlaySound("MENU_SELECT", false);
            CanvasRanking.alpha = 1;
            CanvasResult.alpha = 0;
            DraggedPanel.GoTo(0, 0, false);
        });

        ContinueButton.gameObject.SetActive(false);

        // Invoke finds the method by its name string, so renaming buildControllers requires
        // changing this string too.
        Invoke("buildControllers", 0.3f);
    }

    public void confirmCallback()
    {
        SoundManager.Instance.PlaySound("MENU_SELECT", false);
        if (GameplayController.Instance.IsMultiplayer)
        {
            SceneRedirector.LoadScene("MainMenu", "menu-scene");
            return;
        }

        CompetitionStateData competition = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition();
        // The selected etape is final when its index equals Count - 1; for example, with 5 etapes
        // the selected one must be at index 4 to reach the podium.
        if (competition.EtapesDataList.FindIndex((EtapeData e) => { return e.StaticData.EtapeId == competition.SelectedEtapeId; }) == competition.EtapesDataList.Count - 1)
            TransitionOut(GameplayUI.Instance.PodiumScreen);
        else
        {
            SceneRedirector.LoadScene("MainMenu", "menu-scene");
        }

    }

    private void buildControllers()
    {
        RankingController.Build(true);
        ResultController.Build();
    }

    public override void endTransitionIn()
    {
        base.endTransitionIn();
    }
}
