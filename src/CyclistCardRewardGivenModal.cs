/*
 * Shows a reward modal holding one cyclist card chosen by jersey. Awake creates the card view from
 * the prefab inside the container. Setup builds the card from the static data whose CyclistId
 * matches the jersey, hides its state overlays and opens the modal.
 */
using UnityEngine;

using FenvaLin.Localization;
using FenvaLin.Player;

public class CyclistCardRewardGivenModal : AbstractModalController {

	public CyclistCardView Card;
	public GameObject PrefabCard;
	public RectTransform RectCardContainer;

	void Awake ()
	{
		GameObject cw = Instantiate(PrefabCard, new Vector3(), Quaternion.identity) as GameObject;
		Card = cw.GetComponent<CyclistCardView>();
		// Passing false for worldPositionStays keeps the prefab's local layout inside the
		// container instead of its world position.
		cw.transform.SetParent(RectCardContainer.transform,false);
	}	

	public void Setup (JerseyType jersey)
	{
		// Any other jersey type leaves the card as it is and the modal closed.
		if (jersey == JerseyType.TIME_RANKING_JERSEY) {
			Card.buildCard(new CyclistData(GameDataManager.Instance.CyclistsStaticDataList.Find(delegate(CyclistStaticData cs) { return cs.CyclistId == 454; }), null));
			Card.HideAllStates();
			Open();
		} else if (jersey == JerseyType.SPRINT_RANKING_JERSEY) {
			Card.buildCard(new CyclistData(GameDataManager.Instance.CyclistsStaticDataList.Find(delegate(CyclistStaticData cs) { return cs.CyclistId == 455; }), null));
			Card.HideAllStates();
			Open();
		} else if (jersey == JerseyType.MOUNTAIN_RANKING_JERSEY) {
			Card.buildCard(new CyclistData(GameDataManager.Instance.CyclistsStaticDataList.Find(delegate(CyclistStaticData cs) { return cs.CyclistId == 456; }), null));
			Card.HideAllStates();
			Open();
		}
	}
}
