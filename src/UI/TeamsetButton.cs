using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Button of one team set in the team screen. Each update puts it in one state (locked, next to
/// unlock, or owned) and then highlights the current set on top of its state.
/// </summary>
public class TeamsetButton : MonoBehaviour
{
    public TextMeshProUGUI label;
    public Button button;

    public GameObject lockedState;
    public GameObject possibleUnlockState;
    public GameObject highlightState;

    public void toLock()
    {
        SetState(true, false);
    }

    public void toPossibleUnlock()
    {
        SetState(false, true);
    }

    public void toNormal()
    {
        SetState(false, false);
    }

    public void toHighlight()
    {
        highlightState.SetActive(true);
    }

    private void SetState(bool locked, bool possibleUnlock)
    {
        lockedState.SetActive(locked);
        possibleUnlockState.SetActive(possibleUnlock);
        highlightState.SetActive(false);
    }
}
