/*
 * Drives one stage button on the career screen. Build shows the icon for an etape subtype,
 * SetStandard adds a standard, and SetBackType turns on one background state. Update then
 * re-checks that state every two seconds for whichever mode was last passed to SetBackType.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class StageButtonController : MonoBehaviour
{
	public Button button;

	public RectTransform standards;

	public List<GameObject> standardList;

	public RectTransform rect;

	public List<GameObject> iconList;

	public List<GameObject> statesList;
	private float refreshStateTimer;
	/// <summary>
	/// Holds the mode passed as the second argument of SetBackType. The default of -1 matches no
	/// branch in Update, so no re-check happens.
	/// </summary>
	private int type;
	public int RestDayEtapeNumber;

	private void Update()
	{
		refreshStateTimer -= Time.deltaTime;
		if (refreshStateTimer <= 0f)
		{
			// The timer starts at 0, so the first Update re-checks at once, and every two seconds
			// after that.
			refreshStateTimer = 2f;
			if (type == 0)
			{
				SetBackType((!Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition().Objectives.IsThereAnythingToClaim()) ? 0 : 2, 0);
			}
			else if (type == 2)
			{
				SetBackType((!Singleton<GameDataManager>.Instance.BikeStaticData.CanBeUpgraded(Singleton<GameDataManager>.Instance.PlayerStateData.BikeData)) ? 0 : 2, 2);
			}
			else if (type == 1)
			{
				CompetitionStateData selectedCompetition = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition();
				// Shows state 2 only while energy points remain and at least one cyclist is short
				// of full energy.
				SetBackType(selectedCompetition.EnergyPointsAvailable <= 0 || !selectedCompetition.IsAnyCyclistNotFullEnergy() ? 0 : 2, 1);
			}
			else if (type == 4)
			{
				CompetitionStateData selectedCompetition2 = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition();
				// The rest day counts only just after it has passed. For example,
				// RestDayEtapeNumber 3 matches when CurrentEtapeNumber is 4.
				bool canReplaceRiders = RestDayEtapeNumber == selectedCompetition2.CurrentEtapeNumber - 1 && selectedCompetition2.CanReplaceCyclists() && selectedCompetition2.ReplacementsLeft > 0;
				SetBackType((!canReplaceRiders) ? 3 : 2, 4);
			}
		}
	}

	internal void SetStandard(int id)
	{
		foreach (GameObject icon in iconList)
		{
			icon.SetActive(false);
		}
		standards.gameObject.SetActive(true);
		// The id indexes standardList, which Build has already cleared, and the etape icons are
		// hidden in favour of the standard.
		standardList[id].SetActive(true);
	}

	internal void SetBackType(int id, int _type = -1)
	{
		type = _type;
		foreach (GameObject states in statesList)
		{
			states.SetActive(false);
		}
		statesList[id].SetActive(true);
	}

	internal void Build(EtapeSubType type)
	{
		foreach (GameObject states in statesList)
		{
			states.SetActive(false);
		}
		foreach (GameObject standard in standardList)
		{
			standard.SetActive(false);
		}
		foreach (GameObject icon in iconList)
		{
			icon.SetActive(false);
		}
		standards.gameObject.SetActive(false);
		// Subtype values map one below their value, so subtype 1 shows iconList[0].
		iconList[(int)(type - 1)].SetActive(true);
	}

	internal void Deactive()
	{
		// Killing running tweens first keeps Active and Deactive from fighting over the Y position
		// when they are called in quick succession.
		rect.DOKill();
		rect.DOMoveY(0f, 0.5f);
	}

	internal void Active()
	{
		rect.DOKill();
		rect.DOMoveY(10f, 0.5f).SetEase(Ease.OutBack);
	}
}
