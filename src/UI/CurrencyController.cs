using FenvaLin.Player;
using TMPro;
using UnityEngine;

/// <summary>
/// Shows the player's soft and hard currency in the HUD; the HUD refreshes it when it shows the
/// panel.
/// </summary>
public class CurrencyController : MonoBehaviour
{
    public TextMeshProUGUI LabelSoftCurrency;
    public TextMeshProUGUI LabelHardCurrency;

    public void RefreshCurrency()
    {
        LabelSoftCurrency.text = Singleton<PlayerInventory>.Instance.SoftCurrencyAmount.ToString();
        LabelHardCurrency.text = Singleton<PlayerInventory>.Instance.HardCurrencyAmount.ToString();
    }
}
