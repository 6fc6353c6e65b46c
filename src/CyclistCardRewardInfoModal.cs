/*
 * Shows an info modal for a jersey's card reward. Awake creates the card view under its container.
 * For each jersey, Setup picks the cyclist id, the player's current chance count and the matching
 * icon, then opens the modal. The three branches differ only in those three values, and any other
 * jersey does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using FenvaLin.Player;
using FenvaLin.Localization;

public class CyclistCardRewardInfoModal : AbstractModalController {

	public CyclistCardView Card;
	public GameObject PrefabCard;
	public RectTransform RectCardContainer;

	/// <summary>
	/// Its text comes from a localized template in which {0} is replaced by the chance count for
	/// the chosen jersey.
	/// </summary>
	public TextMeshProUGUI AquiredChancesLabel;

	public Image ChangeIcon;
	public Sprite TimeChanceIcon;
	public Sprite SprintChanceIcon;
	public Sprite MountainChanceIcon;

	void Awake ()
	{
		GameObject cw = Instantiate(PrefabCard, new Vector3(), Quaternion.identity) as GameObject;
		Card = cw.GetComponent<CyclistCardView>();
		cw.transform.SetParent(RectCardContainer.transform,false);
	}

	public void Setup (JerseyType jersey)
	{
		if (jersey == JerseyType.TIME_RANKING_JERSEY) {
			// Replace swaps only the literal "{0}" instead of using string.Format, so a count of 3
			// fills that placeholder and any other braces in the template are left as they are.
			AquiredChancesLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_CARD_REWARD_CLOSUP_POPUP_CURRENT_AMOUNT").Replace("{0}", PlayerInventory.Instance.ChancesTimeRanking.ToString());
			Card.buildCard(new CyclistData(GameDataManager.Instance.CyclistsStaticDataList.Find(delegate(CyclistStaticData cs) { return cs.CyclistId == 454; }), null));
			Card.HideAllStates();
			ChangeIcon.sprite = TimeChanceIcon;
			Open();
		} else if (jersey == JerseyType.SPRINT_RANKING_JERSEY) {
			AquiredChancesLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_CARD_REWARD_CLOSUP_POPUP_CURRENT_AMOUNT").Replace("{0}", PlayerInventory.Instance.ChancesSprintRanking.ToString());
			Card.buildCard(new CyclistData(GameDataManager.Instance.CyclistsStaticDataList.Find(delegate(CyclistStaticData cs) { return cs.CyclistId == 455; }), null));
			Card.HideAllStates();
			ChangeIcon.sprite = SprintChanceIcon;
			Open();
		} else if (jersey == JerseyType.MOUNTAIN_RANKING_JERSEY) {
			AquiredChancesLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_CARD_REWARD_CLOSUP_POPUP_CURRENT_AMOUNT").Replace("{0}", PlayerInventory.Instance.ChancesMountainRanking.ToString());
			Card.buildCard(new CyclistData(GameDataManager.Instance.CyclistsStaticDataList.Find(delegate(CyclistStaticData cs) { return cs.CyclistId == 456; }), null));
			Card.HideAllStates();
			ChangeIcon.sprite = MountainChanceIcon;
			Open();
		}
	}
}
