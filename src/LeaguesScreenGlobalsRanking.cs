/*
 * Shows the global leaderboard as a list of row objects. Row instances are kept between refreshes:
 * rows are reused by index, created when more are needed, and destroyed when the new list is
 * shorter.
 */
using FenvaLin.Localization;
using UnityEngine;
using Belvinia.Entities;
using System.Collections.Generic;
using System;

public class LeaguesScreenGlobalsRanking : MonoBehaviour {

	[SerializeField]
	private GameObject rankingRowPrefab;

	[SerializeField]
	private GameObject rankingRowsParent;

	[SerializeField]
	private GameObject emptyRankingInfoParent;


	private List<RankingDetailContainer> rows = new List<RankingDetailContainer>(); 


	public void Refresh(List<Score> scores) {
		// The empty notice shows for a null or empty list. A null list leaves the existing rows as
		// they are.
		this.emptyRankingInfoParent.SetActive(scores == null || scores.Count <= 0);

		if(scores != null) {
			for(int i = 0; i < scores.Count; i++) {
				// Uses the server rank when present, otherwise the 1-based position. Missing
				// points count as 0.
				int rank = scores[i].rank.HasValue?scores[i].rank.Value:(i+1);
				int points = scores[i].value.HasValue ? scores[i].value.Value : 0;

				Profile profile = scores[i].profile;
				// UniqueTeamName is read without a presence check. Nationality defaults to null
				// and Jersey to -1, and Jersey is parsed with int.Parse.
				string uniqueTeamName = profile.properties["UniqueTeamName"].ToString();
				string nationality = profile.properties.ContainsKey("Nationality") ? profile.properties["Nationality"].ToString() : null;
				int jerseyId = profile.properties.ContainsKey("Jersey") ? int.Parse(profile.properties["Jersey"].ToString()) : -1;

				// Reuses row i when it exists. Otherwise a new row is created under the parent
				// with unit scale and zero local position.
				if(this.rows.Count > i) {
					this.rows[i].Build(i, rank, uniqueTeamName, points, jerseyId, nationality);
				} else {
					var go = GameObject.Instantiate(this.rankingRowPrefab, Vector3.zero, Quaternion.identity) as GameObject;
					go.transform.SetParent(this.rankingRowsParent.transform);
					go.transform.localScale = Vector3.one;
					go.transform.localPosition = Vector3.zero;

					RankingDetailContainer rankingDetailContainer = go.GetComponent<RankingDetailContainer>();
					rankingDetailContainer.Build(i, rank, uniqueTeamName, points, jerseyId, nationality);
					
					this.rows.Add(rankingDetailContainer);
				}
				

			}
			// Extra rows are destroyed and nulled, then RemoveAll compacts the list. With 10 rows
			// and 7 scores, rows 7 to 9 go and the list shrinks to 7.
			if(this.rows.Count > scores.Count) {
				for(int i = scores.Count;i<this.rows.Count;i++) {
					DestroyImmediate(this.rows[i].gameObject);
					this.rows[i] = null;
				}
			}
			this.rows.RemoveAll(r => r == null);
		}
	}
}
