using UnityEngine;
using System.Collections.Generic;
using TMPro;

/// <summary>
/// Thumbnail that shows how many stages of one subtype a competition has, greyed out when the count
/// is zero.
/// </summary>
public class CompetitionThumbView : MonoBehaviour
{
    public EtapeSubType type;
    //list of icons, each corresponding to type of stage
    public List<GameObject> iconList;
    public CanvasGroup canvasGroup;
    //used for highlighting if number of that type of etape more than 0 else it greys out
    public GameObject unactiveWarning, activeWarning;
    //total number of that type in competition
    public TextMeshProUGUI totalLabel;

    void Awake()
    {
        //at start turn all the icons off since we switch anyway
        foreach (GameObject icon in iconList)
        {
            icon.SetActive(false);
        }

        // A value of -1 only selects the icon and leaves the warnings and the label as they are.
        SetNumberOfEtapes(type, -1);

        if (unactiveWarning != null) unactiveWarning.SetActive(true);
        if (activeWarning != null) activeWarning.SetActive(false);
    }

    public void SetNumberOfEtapes(EtapeSubType newType, int value)
    {
        type = newType;
        foreach (GameObject icon in iconList)
        {
            icon.SetActive(false);
        }
        // Enum values start at 1, so icon index = value - 1; iconList must have one entry for each
        // subtype in enum order.
        iconList[(int)type - 1].SetActive(true);
        if (value < 0) return;
        unactiveWarning.SetActive(true);
        activeWarning.SetActive(false);
        // Here value is never negative, so this branch only handles zero, which is shown as "0"
        // with the inactive look.
        if (value <= 0)
        {
            activeWarning.SetActive(false);
            unactiveWarning.SetActive(true);
            totalLabel.text = "0";
        }
        else
        {
            activeWarning.SetActive(true);
            unactiveWarning.SetActive(false);
            totalLabel.text = value.ToString();
        }
    }
}
