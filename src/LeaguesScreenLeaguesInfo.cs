using UnityEngine;
using TMPro;
using System.Collections.Generic;
using FenvaLin.Localization;
using Belvinia.Entities;

/// <summary>
/// Script responsible for generating leagues descriptions list window in the LeaguesScreen.
/// </summary>
public class LeaguesScreenLeaguesInfo : MonoBehaviour {

	/// <summary>
	/// Prefab reference of information leagues UI element window.
	/// </summary>
	[SerializeField]
	private GameObject leagueInfoPrefab;
	/// <summary>
	/// Reference to leagues list content in the ScrollRect.
	/// </summary>
	[SerializeField]
	private GameObject leagueInfoParent;
	/// <summary>
	/// Reference to text element of the window top part.
	/// </summary>
	[SerializeField]
	private TextMeshProUGUI titleLabel;

	/// <summary>
	/// Items are created on the first call and reused afterwards, one per league in the same order
	/// as the reversed config list.
	/// </summary>
	private List<LeagueInfoUI> leagueInfos = new List<LeagueInfoUI>();

	/// <summary>
	/// Method responsible for refreshing state of the information section of the leagues screen, creating leagues list element if needed.
	/// </summary>
	public void Refresh(LeagueInfo playerLeague, int currentPlayerPoints) {
		titleLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_LEAGUE_INFO_TITLE").Replace("{1}", currentPlayerPoints.ToString());

		if (GameDataManager.Instance.LeagueInfoList != null) {
			LeagueConfig nextPlayerLeague = BelviniaLeaguesManager.GetNextPlayerLeagueToReach(GameDataManager.Instance.LeagueInfoList, currentPlayerPoints);
			LeagueConfig nextSeasonLeague = BelviniaLeaguesManager.GetPlayerLeagueNextSeason(GameDataManager.Instance.LeagueInfoList, currentPlayerPoints);
			// Walks the config list backwards, so the UI list shows the last config entry first;
			// index Count - 1 - i maps back to the matching reused item.
			for (int i = GameDataManager.Instance.LeagueInfoList.Count - 1; i >= 0; --i) {
				LeagueInfoUI info = null;

				// Reuse only happens when the counts match exactly; if the league count changes
				// between calls, new items are appended to the old ones instead of replacing them.
				if (leagueInfos.Count == GameDataManager.Instance.LeagueInfoList.Count) {
					info = leagueInfos[GameDataManager.Instance.LeagueInfoList.Count - 1 - i];
				} else {
					GameObject infoObject = Instantiate(leagueInfoPrefab, Vector3.zero, Quaternion.identity) as GameObject;
					infoObject.transform.SetParent(leagueInfoParent.transform);
					infoObject.transform.localPosition = Vector3.zero;
					infoObject.transform.localScale = Vector3.one;
					info = infoObject.GetComponent<LeagueInfoUI>();
					leagueInfos.Add(info);
				}

				// -1 is passed when the player has no league, and the next-league flags compare by
				// min_rating, so two leagues sharing a min_rating would both be marked.
				info.Setup(GameDataManager.Instance.LeagueInfoList[i],
					playerLeague != null ? playerLeague.min_rating : -1,
					currentPlayerPoints,
					nextPlayerLeague != null ? nextPlayerLeague.min_rating == GameDataManager.Instance.LeagueInfoList[i].min_rating : false,
					nextSeasonLeague != null ? nextSeasonLeague.min_rating == GameDataManager.Instance.LeagueInfoList[i].min_rating : false);
			}
		}
	}

}
