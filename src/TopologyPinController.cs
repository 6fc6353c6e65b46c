/*
 * Shows one gate pin on a stage minimap. setIcon hides every icon, then turns on the one for the
 * gate type and recolors the connecting line. Sprint, finish and start gates take fixed entries
 * from Colors. Types without their own case use the default branch, which colors the line by
 * competition type and loads a numbered sprite into the standard image.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using FenvaLin.ResourcesManagement.Loading;

public class TopologyPinController : MonoBehaviour
{
	public Image standard;
	public GameObject sprint1;
	public GameObject restock;
	public GameObject finish;
	public GameObject start;
	public RawImage Line;
	public List<Color> Colors;

	/// <summary>
	/// Colors needs at least nine entries, since indexes 5, 7 and 8 are read. A null Line is
	/// skipped in every branch.
	/// </summary>
	internal void setIcon(EtapeGateType type, CompetitionType competitionType)
	{
		// Disable all

		standard.gameObject.SetActive(false);
		sprint1.SetActive(false);
		restock.SetActive(false);
		finish.SetActive(false);
		start.SetActive(false);


		switch (type)
		{
			case EtapeGateType.GATE_TYPE_INTERMEDIATE_SPRINT:
				sprint1.SetActive(true);
				if (Line != null) Line.color = Colors[5];
				break;

			case EtapeGateType.GATE_TYPE_RESTOCK:
				restock.SetActive(false);
				if (Line != null) Line.gameObject.SetActive(false);
				break;

			case EtapeGateType.GATE_TYPE_FINISH_LINE:
				finish.SetActive(true);
				if (Line != null) Line.color = Colors[7];
				break;

			case EtapeGateType.GATE_TYPE_START_LINE:
				start.SetActive(true);
				if (Line != null) Line.color = Colors[8];
				break;

			default:
				standard.gameObject.SetActive(true);
				// Competition type 0 gets the red line and the "fenvalin" sprite folder; every other
				// value gets the blue line and the "lv" folder.
				if (Line != null) Line.color = ((int)competitionType == 0) ? new Color(0.604f, 0.086f, 0.086f) : new Color(0.102f, 0.298f, 0.655f);
				string spriteFolderName = ((int)competitionType == 0) ? "minimapgates-fenvalin" : "minimapgates-lv";
				// The index is 4 by default; mountain gates 3, 2 and 1 use the same digit and HC
				// uses 5. E.g. GATE_TYPE_MOUNTAIN_2 with competition type 1 loads "2" from
				// "minimapgates-lv".
				string toInsertIndex = "4";
				if (type == EtapeGateType.GATE_TYPE_MOUNTAIN_3) toInsertIndex = "3";
				if (type == EtapeGateType.GATE_TYPE_MOUNTAIN_2) toInsertIndex = "2";
				if (type == EtapeGateType.GATE_TYPE_MOUNTAIN_1) toInsertIndex = "1";
				if (type == EtapeGateType.GATE_TYPE_MOUNTAIN_HC) toInsertIndex = "5";
				SpriteLoader.LoadSprite(standard, spriteFolderName, toInsertIndex, false);
				break;
		}

	}
}
