/*
 * Holds scene references to the input field and the text widgets that show AI debug logs and
 * cyclist data.
 */
using UnityEngine.UI;
using TMPro;
using UnityEngine;

public class AIDebugWindow : MonoBehaviour
{
    #region Public
    
    public InputField InputField;
    public Text InputFieldText;
    public TextMeshProUGUI OutputLog;
    public TextMeshProUGUI Inputs;
    public TextMeshProUGUI Outputs;

    public TextMeshProUGUI CyclistDataLabel;
    #endregion
}
