/*
 * Runs the energy assignment screen for the selected competition's player team. Build pairs each
 * cyclist with a card, a fill button and a morale button, and each fill press spends one point
 * through CyclistConditionHandler inside a coroutine. After each successful spend,
 * updateFillButtons re-reads the remaining pool, sets the fill buttons from cyclist energy and
 * tweens the pool bar. A morale button swaps the main canvas group for the morale panel, and
 * CloseMoraleAssigmentScreen swaps them back and refreshes the cards. Build must run first, since
 * it sets the maxEnergy and cardList that the other methods read.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class EnergyFillController : MonoBehaviour
{
    public GameObject teamListPanel;
    public CyclistCardView[] cardList;
    public GameObject PrefabCard;
    public List<TwoStatesButton> Buttons;
    public List<Button> MoraleButtons;
    public TextMeshProUGUI LabelAmountEnergy;
    private int energy;
    public RectTransform RectEnergyBar;


    /// <summary>
    /// Pool size captured in Build; updateFillButtons divides the live pool by it to size the bar.
    /// </summary>
    private int maxEnergy;
    public Button AssingAll;
    private Image assignAllButtonImage;

    public GameObject PrefabParticle;


    private bool Built = false;

    [SerializeField] private CanvasGroup mainEnergyScreenCanvasGroup;
    [SerializeField] private CanvasGroup moraleControllerParentCanvasGroup;

    /// <summary>
    /// True while the morale panel is shown; set by the show and close methods.
    /// </summary>
    public bool ShowingMoraleScreen { get; private set; }

    [SerializeField] private MoraleController moraleController;

    private void Awake()
    {
        Built = false;
        assignAllButtonImage = AssingAll.gameObject.GetComponent<Image>();

    }

    /// <summary>
    /// Returns null when the competition has no player team or the team has no cyclist list;
    /// UpdateCards checks for this.
    /// </summary>
    public List<CyclistData> GetCurrentCyclists()
    {
        CompetitionStateData StageData = Singleton<GameDataManager>.Instance.CareerStateData.
            GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition();

        if (StageData.PlayerTeam == null || StageData.PlayerTeam.Cyclists == null)
            return null;

        return StageData.PlayerTeam.Cyclists;

    }

    public void Build()
    {
        Built = true;

        CompetitionStateData StageData = Singleton<GameDataManager>.Instance.CareerStateData.
           GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition();

        maxEnergy = StageData.EnergyPointsAvailable;

        List<CyclistData> currentCyclistList = GetCurrentCyclists();

        cardList = teamListPanel.GetComponentsInChildren<CyclistCardView>();

        //verifica se precisa instanciar card para esses dados
        for (int i = 0; i < currentCyclistList.Count; i++)
        {
            // Cards are created only when the panel had none at all: then one card is instantiated
            // per cyclist, since cardList is not refreshed inside this loop; if any card already
            // exists, none are added.
            if (cardList.Length <= 0)
            {
                GameObject card = Instantiate(PrefabCard) as GameObject;
                card.transform.SetParent(teamListPanel.transform, false);
            }
        }

        // Re-reads the children so the new cards are included; cards and cyclists are then paired
        // by index, and Buttons and MoraleButtons must have an entry for each such pair.
        cardList = teamListPanel.GetComponentsInChildren<CyclistCardView>();

        for (int i = 0; i < cardList.Length && i < currentCyclistList.Count; i++)
        {
            cardList[i].buildCard(currentCyclistList[i]);
            cardList[i].UpdateEnergy(currentCyclistList[i].Energy / Globals.CYCLIST_MAX_ENERGY, 0, 0);

            //passa o id pra closure
            int cathcedID = i;

            // Listeners are cleared before adding so a rebuild does not stack handlers; each
            // closure uses the per-iteration copy of the index, since capturing the loop variable
            // itself would give every button its final value.
            Buttons[i].button.onClick.RemoveAllListeners();
            Buttons[i].button.onClick.AddListener(() =>
            {
                Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);

                StartCoroutine(FillCyclist(cathcedID));

            });

            MoraleButtons[i].onClick.RemoveAllListeners();
            MoraleButtons[i].onClick.AddListener(() =>
            {
                Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
                OpenMoraleScreenForCyclist(cathcedID);
            });

            cardList[i].HideAllStates();
            cardList[i].ShowEnergy();
        }

        AssingAll.onClick.AddListener(() =>
        {
            Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);

            FillAll();
        });

        updateFillButtons();

        CloseMoraleAssigmentScreen(true);
    }

    /// <summary>
    /// Rebinds cards and buttons like Build but creates no cards, and does nothing if cardList is
    /// unset or there are no cyclists.
    /// </summary>
    public void UpdateCards()
    {
        List<CyclistData> currentCyclistList = GetCurrentCyclists();

        if (cardList != null)
        {
            if (currentCyclistList != null)
            {
                for (int i = 0; i < cardList.Length && i < currentCyclistList.Count; i++)
                {
                    cardList[i].buildCard(currentCyclistList[i]);
                    cardList[i].UpdateEnergy(currentCyclistList[i].Energy / Globals.CYCLIST_MAX_ENERGY, 0, 0);

                    //passa o id pra closure
                    int cathcedID = i;

                    Buttons[i].button.onClick.RemoveAllListeners();
                    Buttons[i].button.onClick.AddListener(() =>
                    {
                        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);

                        StartCoroutine(FillCyclist(cathcedID));

                    });

                    MoraleButtons[i].onClick.RemoveAllListeners();
                    MoraleButtons[i].onClick.AddListener(() =>
                    {
                        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
                        OpenMoraleScreenForCyclist(cathcedID);
                    });

                    cardList[i].HideAllStates();
                    cardList[i].ShowEnergy();
                }
            }
        }
    }

    /// <summary>
    /// Asks CyclistConditionHandler how many points each cyclist should get, then starts one
    /// delayed FillCyclist per point; the delay is i*0.2 + k*0.4 seconds, so cyclist 1's third
    /// point (k = 2) waits 0.2 + 0.8 = 1.0 s, staggering the particles per cyclist and per point.
    /// </summary>
    void FillAll()
    {

        CompetitionStateData StageData = Singleton<GameDataManager>.Instance.CareerStateData.
            GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition();

        List<int> energyList = CyclistConditionHandler.GetListOfEnergyPointsForEachCyclist(StageData.PlayerTeam, StageData);

        for (int i = 0; i < energyList.Count; i++)
        {
            for (int k = 0; k < energyList[i]; k++)
            {
                StartCoroutine(FillCyclist(i, (i * 0.2f) + (k * 0.4f)));
            }
        }

    }

    /// <summary>
    /// Each call tries to spend one point; the data is looked up after the wait, so it reflects
    /// points spent meanwhile, and if AddEnergyForCyclist returns false nothing on screen changes.
    /// </summary>
    IEnumerator FillCyclist(int id, float delay = 0)
    {
        yield return new WaitForSeconds(delay);

        List<CyclistData> currentCyclistList = GetCurrentCyclists();

        CompetitionStateData StageData = Singleton<GameDataManager>.Instance.CareerStateData.
            GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition();

        bool possibleFill = CyclistConditionHandler.AddEnergyForCyclist(currentCyclistList[id], StageData);

        if (possibleFill == true)
        {
            cardList[id].UpdateEnergy(currentCyclistList[id].Energy / Globals.CYCLIST_MAX_ENERGY, 0.3f, 0);

            updateFillButtons();


            // A particle flies from the pool bar to the card's energy bar in 0.3 s, then shrinks
            // to zero over 1 s with an InBack ease and is destroyed.
            GameObject particle = Instantiate(PrefabParticle) as GameObject;
            particle.transform.SetParent(gameObject.transform);
            particle.transform.localScale = new Vector3(1, 1, 1);
            particle.transform.position = RectEnergyBar.position;
            Vector3 target = cardList[id].energyBar.transform.position;

            particle.transform.DOMove(target, 0.3f).OnComplete(() =>
            {
                particle.GetComponent<RectTransform>()
                    .DOScale(0f, 1).SetEase(Ease.InBack)
                    .OnComplete(() =>
                    {
                        Destroy(particle);
                    });
            });

            //desativa o botão de selecionar esse ciclista...
            Buttons[id].OnTouch();
        }
    }

    void disableAllButtons()
    {
        for (int i = 0; i < cardList.Length && i < Buttons.Count; i++)
        {
            Buttons[i].Disable();
        }

        for (int i = 0; i < cardList.Length && i < MoraleButtons.Count; i++)
        {
            MoraleButtons[i].enabled = false;
        }

        if (assignAllButtonImage != null)
            assignAllButtonImage.color = new Color(0f, 0f, 0f, 0.5f);
    }

    /// <summary>
    /// Disables the fill button of each cyclist at or above Globals.CYCLIST_MAX_ENERGY and enables
    /// the rest, re-enables morale buttons, then shows the live pool; for example 3 of 10 points
    /// left tweens the bar's anchorMax.x to 0.3 over 1 s.
    /// </summary>
    void updateFillButtons()
    {
        List<CyclistData> currentCyclistList = GetCurrentCyclists();

        bool allImFull = true;

        for (int i = 0; i < cardList.Length && i < currentCyclistList.Count; i++)
        {
            if (currentCyclistList[i].Energy >= Globals.CYCLIST_MAX_ENERGY)
                Buttons[i].Disable();
            else
            {
                Buttons[i].Enable();
                allImFull = false;
            }

            MoraleButtons[i].enabled = true;
        }


        energy = Singleton<GameDataManager>.Instance.CareerStateData.
            GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition().EnergyPointsAvailable;

        LabelAmountEnergy.text = energy + "";
        float normalizedValue = (float)energy / (float)maxEnergy;

        DOTween.To(() => RectEnergyBar.anchorMax, x => RectEnergyBar.anchorMax = x, new Vector2(normalizedValue, RectEnergyBar.anchorMax.y), 1);

        // The assign-all image is dimmed to half-transparent black once the pool is empty or no
        // cyclist can take more energy.
        if (energy <= 0 || allImFull)
        {
            if (assignAllButtonImage != null)
                assignAllButtonImage.color = new Color(0f, 0f, 0f, 0.5f);
        }
    }

    private int getCurrentTeamID()
    {
        return 0;
    }

    private void OpenMoraleScreenForCyclist(int cyclistNumberInTeam)
    {
        // Reads the cyclist from the card rather than from the team list, so it follows whatever
        // the card was last built with.
        CyclistData cyclist = cardList[cyclistNumberInTeam].cyclistModel;
        moraleController.SetCyclist(cyclist);
        ShowMoraleAssigmentScreen();
    }

    /// <summary>
    /// With force the tweens have zero duration and the change is immediate, as Build uses it;
    /// otherwise fades and slides take 0.5 s, moving the morale panel to y -2000. The morale panel
    /// is optional, but cardList must already be set.
    /// </summary>
    public void CloseMoraleAssigmentScreen(bool force)
    {

        ShowingMoraleScreen = false;

        mainEnergyScreenCanvasGroup.DOFade(1, force ? 0 : 0.5f);
        mainEnergyScreenCanvasGroup.transform.DOLocalMoveY(0, force ? 0 : 0.5f);

        if (moraleControllerParentCanvasGroup != null)
        {
            moraleControllerParentCanvasGroup.DOFade(0, force ? 0 : 0.5f);
            moraleControllerParentCanvasGroup.transform.DOLocalMoveY(-2000, force ? 0 : 0.5f);
        }

        //UPDATE TEAM
        for (int i = 0; i < cardList.Length; i++)
        {
            cardList[i].update();
            cardList[i].ShowEnergy();
        }

    }

    /// <summary>
    /// Mirrors the close: the main group fades and slides up to y 2000 while the morale panel comes
    /// to y 0, and the cyclist change button is hidden.
    /// </summary>
    private void ShowMoraleAssigmentScreen()
    {
        mainEnergyScreenCanvasGroup.DOFade(0, 0.5f);
        mainEnergyScreenCanvasGroup.transform.DOLocalMoveY(2000, 0.5f);

        if (moraleControllerParentCanvasGroup != null)
        {
            moraleControllerParentCanvasGroup.DOFade(1, 0.5f);
            moraleControllerParentCanvasGroup.transform.DOLocalMoveY(0, 0.5f);
        }

        ShowingMoraleScreen = true;

        moraleController.HideCyclistChangeButton();
    }

}
