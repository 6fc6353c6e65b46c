/*
 * Drives a hub button that cycles through the tournament types that have event data and opens the
 * one on show when clicked. Update counts a timer down. Each time it expires, Update plays the
 * Flip animation and starts a coroutine that, 0.25 seconds later, moves to the next available type
 * and restyles the button for it. SelectNextContent steps with TournamentType.GetNext until it
 * reaches a type with non-null data in GameDataManager, or returns to the type it started from.
 * SetContent sets the background, card art and label from the event running for that type, and
 * Clicked passes currentContentType to the delegate given to Setup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using FenvaLin.ResourcesManagement.Loading;

[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(Button))]
public class MainHubMultiplayerButton : MonoBehaviour
{
    [SerializeField]
    private SpriteWithData goldCardSprite;
    [SerializeField]
    private SpriteWithData silverCardSprite;
    [SerializeField]
    private SpriteWithData bronzeCardSprite;
    [SerializeField]
    private Sprite defaultMultiplayerSprite;
    [SerializeField]
    private TextMeshProUGUI eventNameLabel;
    [SerializeField]
    private GameObject cardParent;
    [SerializeField]
    private Image background;
    [SerializeField]
    private Image cardLight;
    [SerializeField]
    private Image cardLeftSide;
    [SerializeField]
    private Image cardRightSide;
    /// <summary>
    /// Seconds between flips after the first one. The Range attribute limits it to 1 to 100 in the
    /// Inspector.
    /// </summary>
    [SerializeField]
    [Range(1f, 100f)]
    private float exchangeContentTime;
    private Animator animatorComponent;
    /// <summary>
    /// Set by Setup. Until then it is null and clicks do nothing.
    /// </summary>
    private System.Action<TournamentType> goToElementDelegate;
    /// <summary>
    /// Counts down to the next flip. Awake starts it at 0.2, so the first flip comes almost at
    /// once.
    /// </summary>
    private float exchangeContentTimer;
    /// <summary>
    /// The type the button currently represents. It starts as STANDARD, but the visuals are only
    /// applied once the first flip calls SetContent.
    /// </summary>
    private TournamentType currentContentType;
    private void Awake()
    {
        gameObject.GetComponent<Button>().onClick.AddListener(Clicked);
        animatorComponent = gameObject.GetComponent<Animator>();
        exchangeContentTimer = 0.2f;
        currentContentType = TournamentType.STANDARD;
    }
    private void Update()
    {
        exchangeContentTimer -= Time.deltaTime;
        if (exchangeContentTimer <= 0)
        {
            // Adding instead of resetting carries any overshoot into the next interval. For
            // example, with exchangeContentTime 5 and the timer at -0.03, the next flip is due in
            // 4.97 seconds.
            exchangeContentTimer += exchangeContentTime;
            animatorComponent.Play("Flip");
            StartCoroutine(ExchangeContent());
        }
    }
    public void Setup(System.Action<TournamentType> goToElement)
    {
        goToElementDelegate = goToElement;
    }
    private IEnumerator ExchangeContent()
    {
        // The content swap lands 0.25 seconds into the Flip animation instead of at its start.
        yield return new WaitForSeconds(0.25f);
        SetContent(SelectNextContent(currentContentType));
        yield return null;
    }
    private TournamentType SelectNextContent(TournamentType fromContent)
    {
        TournamentType next = fromContent;
        // The do-while always advances at least once. It ends when a type has data, or when
        // stepping comes back to fromContent, in which case fromContent is returned and re-applied
        // even if it has no data.
        do
        {
            next = next.GetNext();
        }
        while (!TournamentAvailable(next) && next != fromContent);
        return next;
    }
    private bool TournamentAvailable(TournamentType type)
    {
        // A type counts as available only when MultiEventsData has a key for it and the stored
        // value is not null.
        return Singleton<GameDataManager>.Instance.MultiplayerStateData.MultiEventsData.ContainsKey(type) && Singleton<GameDataManager>.Instance.MultiplayerStateData.MultiEventsData[type] != null;
    }
    private void SetContent(TournamentType contentType)
    {
        currentContentType = contentType;
        List<MultiEventStaticData> tournamentList = null;
        switch (currentContentType)
        {
            case TournamentType.STANDARD:
            // default shares the STANDARD branch. Any type without its own case gets the plain
            // multiplayer sprite, the card art hidden and a fully transparent card light.
            default:
                tournamentList = Singleton<GameDataManager>.Instance.WeeklyEventStaticDataList;
                background.sprite = defaultMultiplayerSprite;
                background.type = Image.Type.Simple;
                cardParent.SetActive(false);
                cardLight.color = new Color(0, 0, 0, 0);
                break;
            case TournamentType.BRONZE_ONLY:
                tournamentList = Singleton<GameDataManager>.Instance.BronzeEventsStaticDataList;
                SpriteLoader.LoadSprite(background, "careersteps-gfx", "step_02", false);
                // Each tier case loads its step artwork through SpriteLoader, then switches the
                // image to sliced mode. The STANDARD branch sets it back to simple mode so the
                // plain sprite is not drawn sliced.
                background.type = Image.Type.Sliced;
                cardLeftSide.sprite = bronzeCardSprite.Sprite;
                cardRightSide.sprite = bronzeCardSprite.Sprite;
                cardParent.SetActive(true);
                cardLight.color = bronzeCardSprite.Color;
                break;
            case TournamentType.SILVER_ONLY:
                tournamentList = Singleton<GameDataManager>.Instance.SilverEventsStaticDataList;
                SpriteLoader.LoadSprite(background, "careersteps-gfx", "step_01", false);
                background.type = Image.Type.Sliced;
                cardLeftSide.sprite = silverCardSprite.Sprite;
                cardRightSide.sprite = silverCardSprite.Sprite;
                cardParent.SetActive(true);
                cardLight.color = silverCardSprite.Color;
                break;
            case TournamentType.GOLD_ONLY:
                tournamentList = Singleton<GameDataManager>.Instance.GoldEventsStaticDataList;
                SpriteLoader.LoadSprite(background, "careersteps-gfx", "step_04", false);
                background.type = Image.Type.Sliced;
                cardLeftSide.sprite = goldCardSprite.Sprite;
                cardRightSide.sprite = goldCardSprite.Sprite;
                cardParent.SetActive(true);
                cardLight.color = goldCardSprite.Color;
                break;
        }
        bool done = false;
        if (tournamentList != null && tournamentList.Count > 0)
        {
            for (int i = 0; i < tournamentList.Count; i++)
            {
                // Takes the first event in list order whose window strictly contains the server
                // time. An event starting or ending exactly now does not match.
                if (tournamentList[i].StartTime < ServerTime.Now && ServerTime.Now < tournamentList[i].EndTime)
                {
                    eventNameLabel.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(tournamentList[i].EventNameShort);
                    done = true;
                    break;
                }
            }
        }
        // Falls back to the generic ID_MULTIPLAYER label when the list is null or empty, or when
        // no event in it is running now.
        if (!done)
        {
            eventNameLabel.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_MULTIPLAYER");
        }
    }
    private void Clicked()
    {
        // Reports whichever type is stored at the time of the click. During the 0.25-second wait
        // after a flip starts, that is still the previous type.
        if (goToElementDelegate != null)
            goToElementDelegate(currentContentType);
    }
}
