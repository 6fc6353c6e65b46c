/*
 * Modal that shows available energy points and runs separate callbacks on confirm and on close.
 */
using TMPro;

using UnityEngine;

public class EnergyAlertModalController : AbstractModalController
{

    public System.Action closeCallback;

    public TextMeshProUGUI LabelAvaliablePoints;


    internal void SetAvaliablePloints(int value)
    {
        LabelAvaliablePoints.text = value.ToString();
    }

    public override void Open(Object param = null)
    {
        base.Open(param);

    }

    /// <summary>
    /// Goes to the base Close directly, skipping this override and its closeCallback, then runs
    /// confirmCallback.
    /// </summary>
    public override void onConfirm()

    {
        base.Close();
        confirmCallback();
    }

    public override void Close(Object param = null)
    {
        if (!opened)
            return;

        base.Close(param);
        if (closeCallback != null)
            closeCallback();
    }
}
