/*
 * Shows tour tickets as the current count over the maximum with a countdown, refreshed about once
 * a second from the game data. The countdown container hides when the count reaches the maximum.
 */
using UnityEngine;
using UnityEngine.UI;

public class StaminaController : MonoBehaviour
{
    public TMPro.TextMeshProUGUI LabelCounter;
    public TMPro.TextMeshProUGUI LabelTimer;
    public GameObject LabelContainer;

    private float timer = 0f;
	private float tempCounter;

    // Use this for initialization
    void Start()
    {
        // Hidden at first; the first refresh, about a second in, decides whether it appears.
        LabelContainer.gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        timer += Time.deltaTime;
        if (timer >= 1f)
        {
            timer = 0f;
            UpdateStaminaCounter();
        }
    }

    public void UpdateStaminaCounter()
    {
        Singleton<Controller>.Instance.InitCheck();

        int currentCount = Singleton<GameDataManager>.Instance.PlayerStateData.TourTickets;

        // Example: 3 tickets of 5 displays "3/5".
        LabelCounter.text = currentCount + "/" + Singleton<GameDataManager>.Instance.TourTicketStaticData.MaxTickets;
        LabelTimer.text = Singleton<GameDataManager>.Instance.PlayerStateData.GetTimeLeftForNextTourTicket();

        if (currentCount >= Singleton<GameDataManager>.Instance.TourTicketStaticData.MaxTickets)
        {
            LabelContainer.gameObject.SetActive(false);
        }
        else
        {
            LabelContainer.gameObject.SetActive(true);
        }
    }
}
