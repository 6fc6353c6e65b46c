/*
 * Maps a participation count onto the bar Image's fill in three linear segments, one per reward
 * tier, so the tier thresholds land at FirstFillAmount, SecondFillAmount and full. SetObjectives
 * must run before SetParticipationCount, because it stores the thresholds and fetches the Image.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using static UnityEngine.UI.Image;

public class ParticipationBarManager : MonoBehaviour
{
    Image loadingBar;
    int participationCount;
    int[] objectives = new int[3];

    public float FirstFillAmount = 0.334f;
    public float SecondFillAmount = 0.667f;

    public void SetObjectives(int first, int second, int third)
    {
        objectives = new int[] { first, second, third };

        loadingBar = GetComponent<Image>();
    }

    /// <summary>
    /// With fill points 0.334 and 0.667 and thresholds 3, 6 and 10, a count of 8 gives 0.667 +
    /// 0.333 * 2/4 = 0.8335. A count of 2 gives 0.334 * 2/3, about 0.223, and any count above 10
    /// gives full.
    /// </summary>
    public void SetParticipationCount(int newParticipationCount)
    {
        participationCount = newParticipationCount;
        if (participationCount > objectives[2])
        {
            loadingBar.fillAmount = 1f;
        }
        else if (participationCount > objectives[1])
        {
            loadingBar.fillAmount = SecondFillAmount + (1f - SecondFillAmount) * (((float)participationCount - (float)objectives[1]) / (objectives[2] - objectives[1]));
        }
        else if (participationCount > objectives[0])
        {
            loadingBar.fillAmount = FirstFillAmount + (SecondFillAmount - FirstFillAmount) * (((float)participationCount - (float)objectives[0]) / (objectives[1] - objectives[0]));
        }
        else
        {
            loadingBar.fillAmount = FirstFillAmount * participationCount / objectives[0];
        }
    }
}
