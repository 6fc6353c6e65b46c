/*
 * Fills one gate row of a stage's detail list. Build picks the row background, sets the gate's pin
 * icon and writes the name, distance, length and percentage texts.
 */
using UnityEngine.UI;
using TMPro;
using UnityEngine;

public class StageDetailController : MonoBehaviour {
	 public TextMeshProUGUI gate;
	 public TextMeshProUGUI distance;
	 public TextMeshProUGUI lenght;
	 public TextMeshProUGUI percent;
	 public GameObject bgBlack;
	 public GameObject bgGrey;
	 public TopologyPinController topologyPin;
    internal void Build(int id, string gateName, string gateDistanceText, string gatePercentText, string gateLengthText, EtapeGateType gateType, CompetitionType competitionType) {
        
        bgGrey.SetActive(false);
        bgBlack.SetActive(false);

        // Both backgrounds are hidden first, so exactly one shows: grey for even ids and black for
        // odd ids.
        if (id % 2 == 0)
            bgGrey.SetActive(true);
        else
            bgBlack.SetActive(true);

        topologyPin.setIcon(gateType, competitionType);

        gate.text = gateName;
        distance.text = gateDistanceText;
        lenght.text = gateLengthText;
        percent.text = gatePercentText;

    }
}
