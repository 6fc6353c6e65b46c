/*
 * Team screen that, on each TransitionIn, replaces its cards with five new ones built from the
 * first team in PlayerStateData and shows their floored average overall. The start action either
 * loads the selected competition's data and moves to the stage screen in afterLoadData, or, when
 * showGoldenGuys is set, loads the gameplay scene directly.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using DG.Tweening;
using UnityEngine.SceneManagement;
using FenvaLin.ResourcesManagement.Loading;
using UnityEngine.UI;
using System;

public class ShowTeamScreen : AbstractScreen
{
	
	public RectTransform CardsParent;
	
	public GameObject PrefabCard;

    //Texto Media
    public TextMeshProUGUI averageLabel;
    
    //Lista das cartas
	public List<CyclistCardView> ListCyclists;
	
	//Botão de start
	public Button StartButton;
	
	public FENVALINScreenManager FENVALINScreenManager;
    

	public bool forceToMainMenu;

    public TextMeshProUGUI infoText;

    public override void TransitionIn()
	{
		//Chamada para definir tempo do fade da tansição
		base.TransitionIn();
		
        TeamData Team = Singleton<GameDataManager>.Instance.PlayerStateData.TeamDataList[0];

		if (ListCyclists != null)
			foreach (CyclistCardView oldCard in ListCyclists)
				if (oldCard != null) Destroy(oldCard.gameObject);

		ListCyclists = new List<CyclistCardView>();
		
		// Always five cards, so the team must hold at least five cyclists.
		for(int i=0;i<5;i++)
		{
			GameObject card = Instantiate(PrefabCard) as GameObject;

            card.transform.SetParent(CardsParent.transform,false);

			CyclistCardView CCV = card.GetComponent<CyclistCardView>();
			
			CCV.buildCard(Team.Cyclists[i]);
			
			CCV.HideAllStates();

            CCV.inTemSet = false;

            CCV.updateState();

			ListCyclists.Add(CCV);

		}
        updateAverage();
    }

    /// <summary>
    /// LoadDynamicData calls afterLoadData when it finishes, which is the only route to ToStage
    /// here.
    /// </summary>
    public void ButtonAction()
	{
        if (!FENVALINScreenManager.showGoldenGuys)
        {
            Singleton<GameDataManager>.Instance.CareerStateData.InitInside();
            Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition().LoadDynamicData(afterLoadData);
        }
        else
            SceneRedirector.LoadScene("Gameplay", "gameplay-scene");
    }

    public void afterLoadData()
    {
        FENVALINScreenManager.ToStage();
    }

    public override void Build()
	{
		base.Build();
	}

    /// <summary>
    /// Sums overall values and divides by 5, e.g. 70+72+75+80+81 = 378, /5 = 75.6, shown as 75; the
    /// label is not rewritten if the text is unchanged.
    /// </summary>
    void updateAverage()
    {
        float totalAverage = 0;
        foreach(CyclistCardView CCV in ListCyclists)
        {
            CyclistData Cyclist = CCV.cyclistModel;
            totalAverage += Cyclist.GetOverallValue();

            CCV.HideAllStates();
            CCV.inTemSet = false;
            CCV.updateState();
            CCV.HideAllStates();
        }


        totalAverage /= 5;

        if (averageLabel.text == Math.Floor(totalAverage)+"")
            return;

        averageLabel.text = Math.Floor(totalAverage)+"";
    }
}
