/*
 * Compares two cyclists before a team change. Awake creates two card views, and setData fills them
 * and works out the team's average before and after the change. The result appears as a label, a
 * coloured difference and a fill bar. Confirming closes the modal first and then runs
 * confirmCallback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class ChangeCardsModalController : AbstractModalController
{
    public CyclistCardView toChange;
    public CyclistCardView current;
    public bool Swap;

    public GameObject PrefabCard;
    public RectTransform RectCardContainer;
    public RectTransform RectCurrentCardContainer;

    public TextMeshProUGUI averageLabel;
    public TextMeshProUGUI averageLabelDiff;
    public RectTransform averageFill;
    public RectTransform averageBackground;

    void Awake()
    {
        GameObject cardInstance = Instantiate(PrefabCard, Vector3.zero, Quaternion.identity) as GameObject;
        current = cardInstance.GetComponent<CyclistCardView>();
        // current goes under RectCardContainer, while toChange goes under
        // RectCurrentCardContainer.
        cardInstance.transform.SetParent(RectCardContainer.transform, false);

        cardInstance = Instantiate(PrefabCard, Vector3.zero, Quaternion.identity) as GameObject;
        toChange = cardInstance.GetComponent<CyclistCardView>();
        cardInstance.transform.SetParent(RectCurrentCardContainer.transform, false);
    }

    public override void Start()
    {
        base.Start();
        // The listener is added each time Start runs, so onConfirm is wired to the confirm button
        // from code.
        confirmButton.onClick.AddListener(onConfirm);
    }

    public override void onConfirm()
    {
        // Close runs before confirmCallback, so the callback sees the modal already closed.
        Close();
        confirmCallback();
    }

    internal void setData(CyclistData cyclistToChange, CyclistData currenteSelectedCyclist, bool swap = false, int team = 0)
    {
        Swap = swap;
        toChange.inChange = true;
        current.inChange = true;
        toChange.buildCard(cyclistToChange);
        toChange.HideAllStates();
        current.buildCard(currenteSelectedCyclist);
        current.HideAllStates();

        updateAverage(team);
    }

    private void updateAverage(int team = 0)
    {
        float average = 0;
        float currentAverage = 0;
        float newAverage = 0;

        // The team index selects an entry in TeamDataList, and the loop sums the overall values of
        // its cyclists.
        foreach (CyclistData data in GameDataManager.Instance.PlayerStateData.TeamDataList[team].Cyclists)
        {
            average += data.GetOverallValue();
            currentAverage += data.GetOverallValue();
        }

        // The new sum swaps current's value for toChange's, and both sums are divided by 5 and
        // floored. Example: a sum of 400 with current at 70 and toChange at 80 gives 80 now and 82
        // after, so the difference is +2.
        average /= 5;
        newAverage = currentAverage - current.cyclistModel.GetOverallValue() + toChange.cyclistModel.GetOverallValue();

        currentAverage = Mathf.Floor(currentAverage / 5);
        newAverage = Mathf.Floor(newAverage / 5);

        float diff = newAverage - currentAverage;
        // A drop shows in one rich-text colour, and a gain shows in another with an explicit "+".
        // No change clears the label.
        if (diff < 0)
        {
            averageLabelDiff.text = "<color=#D22B2BFF>" + diff;
        }
        else if (diff > 0)
        {
            averageLabelDiff.text = "<color=#3C8D11FF>+" + diff;
        }
        else
        {
            averageLabelDiff.text = string.Empty;
        }

        // If the label already shows the new average, the method returns early and leaves the bar
        // untouched.
        if (averageLabel.text == Math.Floor(newAverage).ToString())
        {
            return;
        }
        averageLabel.text = Math.Floor(newAverage).ToString();
        // DOKill stops any tween already running on the fill before a 0.15 s shrink starts. The
        // bar's extent then comes from anchorMax, so an average of 82 fills 0.82 of the width.
        averageFill.DOKill();
        Vector2 size = averageFill.sizeDelta;
        size.x = 0;
        averageFill.DOSizeDelta(size, 0.15f);
        size = averageFill.sizeDelta;
        size.x = averageBackground.rect.width * (newAverage / 100.0f);
        averageFill.anchorMin = new Vector2(0, 0);
        averageFill.anchorMax = new Vector2(newAverage / 100.0f, 1);
    }
}
