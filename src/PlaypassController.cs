/*
 * Shows the player's play passes as a row of icons plus a countdown to the next pass. Start
 * creates one icon per maximum pass from a prefab. Update refreshes about once a second, lighting
 * the first icons up to the current count. The timer shows only while the count is below the
 * maximum.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlaypassController : MonoBehaviour
{
    public GameObject PrefabPlaypass;
    public RectTransform PassContainer;

    public TMPro.TextMeshProUGUI LabelTimer;
    public GameObject LabelContainer;

    private List<PlaypassView> ListPassView;

    /// <summary>
    /// Collects frame time; it resets to zero rather than dropping one second, so leftover time is
    /// lost.
    /// </summary>
    private float timer = 0f;

    // Use this for initialization
    void Start()
    {
        LabelContainer.gameObject.SetActive(false);

        Singleton<Controller>.Instance.InitCheck();

        for (int i = 0; i < Singleton<GameDataManager>.Instance.PlaypassStaticData.MaxTickets; i++)
        {
            AddPlayPass();
        }
    }

    // Update is called once per frame
    void Update()
    {
        timer += Time.deltaTime;
        if (timer >= 1f)
        {
            timer = 0f;
            UpdatePlaypassCounter();
        }
    }

    public void UpdatePlaypassCounter()
    {
        Singleton<Controller>.Instance.InitCheck();

        int currentCount = Singleton<GameDataManager>.Instance.PlayerStateData.PlayPasses;
        int maxPlaypass = Singleton<GameDataManager>.Instance.PlaypassStaticData.MaxTickets;

        if (currentCount >= maxPlaypass)
        {
            LabelContainer.gameObject.SetActive(false);
        }
        else
        {
            LabelContainer.gameObject.SetActive(true);
            LabelTimer.text = Singleton<GameDataManager>.Instance.PlayerStateData.GetTimeLeftForNextPlaypass();
        }

        for (int j = 0; j < maxPlaypass; j++)
        {
            // Example: with 2 passes of 5, icons 0 and 1 are active and icons 2 to 4 are inactive.
            ListPassView[j].Active.SetActive(currentCount > j);
        }
    }

    void AddPlayPass()
    {
        if (ListPassView == null)
            ListPassView = new List<PlaypassView>();

        GameObject item = Instantiate(PrefabPlaypass);
        // Passing false keeps the prefab's local layout instead of its world position.
        item.transform.SetParent(PassContainer, false);

        ListPassView.Add(item.GetComponent<PlaypassView>());
    }
}
