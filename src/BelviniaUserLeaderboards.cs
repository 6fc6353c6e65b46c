/*
 * Sends queued scores to the leaderboard service and fetches stage scores for the player and their
 * friends, each as a chain of asynchronous callbacks. Sending peeks at the head of a queue of
 * pending scores, looks up the leaderboard named after that entry's competition and stage, and
 * submits the score only when the returned name matches and the score is positive. The
 * profile-update success handler then re-enters SendUnsentScoresQueued while entries remain, or
 * reports success. Fetching stores the stage, competition and callbacks in fields, makes sure
 * friends are loaded, selects the stage leaderboard, then turns service scores into values for the
 * player and matching friends. A second fetch overwrites the fields of one still in flight, and
 * HandleLogout clears callbacks and queue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Belvinia.Entities;
using Belvinia.Services;

public delegate void FriendsCallback(List<BelviniaUser> friends);
/// <summary>
/// Receives the converted entries of a fetch; GetSingleplayerLeaderboardScoresSuccess always passes
/// a newly built list, which may be empty but is not null.
/// </summary>
public delegate void LeaderboardCallback(List<BelviniaLeaderboardValue> scores);

public class BelviniaUserLeaderboardsHandler
{
	#region variables

	//PLAYER_____________

	private Callback postScoreCallback = null;
	/// <summary>
	/// Passed to the shared error helper by each failure handler of the send chain, and called
	/// directly with "Error" when the looked-up leaderboard does not match the queued entry.
	/// </summary>
	private ErrorCallback postScoreErrorCallback = null;

	//LEADERBOARD

	private LeaderboardCallback getScoresCallback = null;
	private ErrorCallback getScoresErrorCallback = null;

	/// <summary>
	/// Stage and competition of the pending fetch, kept in fields because the service callbacks
	/// carry no context; GetFriendsSuccess reads them to build the leaderboard name.
	/// </summary>
	private int getScoresStageNumber = 0;
	private CompetitionType getScoresCompetitionType = CompetitionType.Tour;

	#endregion //variables

	#region helper_variables

	/// <summary>
	/// Pending scores in first-in, first-out order. The send chain only peeks at the head, so the
	/// entry stays in place while its requests run.
	/// </summary>
	private Queue<ScoreToSend> scoresToSend = new Queue<ScoreToSend>();

	#endregion //helper_variables

	#region functions

	public BelviniaUserLeaderboardsHandler()
	{
	}

	/// <summary>
	/// Success responses that arrive after this find null callbacks and report nothing. Stage and
	/// competition fields are left as they are.
	/// </summary>
	public void HandleLogout()
	{
		postScoreCallback = null;
		postScoreErrorCallback = null;

		getScoresCallback = null;
		getScoresErrorCallback = null;

		if (scoresToSend != null) scoresToSend.Clear();
	}

	public void ReportSingleplayerLeaderboardScore(			int _scoreToSend,
															int _stageNumber,
															CompetitionType _competitionType,
															float _teamValue,
															int _jerseyId,
															int _nationalityId,
															int[] _teamCyclistsIds,
															int[] _bikeLevels,
															Callback _postScoreCallback,
															ErrorCallback _postScoreErrorCallback		)
	{
	}

	/// <summary>
	/// With an empty queue this reports success at once; otherwise it asks the service for the head
	/// entry's leaderboard and continues in SwitchToReportSingleplayerLeaderboardScoreSuccess or
	/// SwitchToReportSingleplayerLeaderboardScoreError.
	/// </summary>
	private void SendUnsentScoresQueued()
	{
		Helpers.DebugLog("BelviniaUserLeaderboardsHandler::SendUnsentScoresQueued - scoresToSend count: " + scoresToSend.Count.ToString(), DebugType.GENERIC);
		if (scoresToSend.Count <= 0)
		{
			if (postScoreCallback != null) postScoreCallback();
			return;
		}

		// Peek, not Dequeue: the success handler reads the same head entry again once the lookup
		// returns.
		ScoreToSend scoreToSend = scoresToSend.Peek();

		LeaderboardsService.Instance.GetSingleByName(GetSingleplayerLeaderboardName(scoreToSend.CompetitionType, scoreToSend.StageNumber), SwitchToReportSingleplayerLeaderboardScoreSuccess, SwitchToReportSingleplayerLeaderboardScoreError, true);
	}

	private void SwitchToReportSingleplayerLeaderboardScoreSuccess(Leaderboard leaderboard)
	{
		Helpers.DebugLog("BelviniaUserLeaderboardsHandler::SwitchToReportSingleplayerLeaderboardScoreSuccess - scoresToSend count: " + scoresToSend.Count.ToString(), DebugType.GENERIC);

		ScoreToSend scoreToSend = scoresToSend.Peek();

		// The name comparison catches a lookup that answered for another leaderboard than the head
		// entry's, and a score of zero or below is treated as an error rather than submitted. For
		// example a Tour stage 3 entry with score 1200 is submitted only if leaderboard.name
		// equals the name built for Tour stage 3.
		if (scoreToSend.Data.Score > 0 && GetSingleplayerLeaderboardName(scoreToSend.CompetitionType, scoreToSend.StageNumber).Equals(leaderboard.name))
		{
			Helpers.DebugLog("BelviniaUserLeaderboardsHandler::SwitchToReportSingleplayerLeaderboardScoreSuccess - sending score: " + scoreToSend.Data.Score, DebugType.GENERIC);
			// No leaderboard name travels with the score, so this submission only follows the
			// lookup above.
			LeaderboardsService.Instance.SubmitScore(scoreToSend.Data.Score, ReportSingleplayerLeaderboardScoreSuccess, ReportSingleplayerLeaderboardScoreError);
		}
		else
		{
			Helpers.AssertError(false, "BelviniaUserLeaderboardsHandler::SwitchToReportSingleplayerLeaderboardScoreSuccess - error - scoreToSend: " + scoreToSend.Data.Score + ", currentCompetition: " + scoreToSend.CompetitionType + ", currentStageNumber: " + scoreToSend.StageNumber + ", leaderboard name: " + leaderboard.name);
			if (postScoreErrorCallback != null) postScoreErrorCallback("Error");
		}
	}

	private void SwitchToReportSingleplayerLeaderboardScoreError(Exception error)
	{
		Helpers.DefaultBelviniaErrorHandling("BelviniaUserLeaderboardsHandler::SwitchToReportSingleplayerLeaderboardScoreError", error, postScoreErrorCallback);
	}

	private void ReportSingleplayerLeaderboardScoreSuccess(Score score)
	{
	}

	/// <summary>
	/// Continues the send chain after the player's profile update: it finishes with the success
	/// callback when the queue is empty, otherwise sends the head entry again through
	/// SendUnsentScoresQueued.
	/// </summary>
	private void ReportSingleplayerLeaderboardScoreProfileUpdateSuccess()
	{
		if (scoresToSend.Count <= 0)
		{
			if (postScoreCallback != null) postScoreCallback();
			return;
		}

		SendUnsentScoresQueued();
	}

	private void ReportSingleplayerLeaderboardScoreProfileUpdateError(Exception error)
	{
		Helpers.DefaultBelviniaErrorHandling("BelviniaUserLeaderboardsHandler::ReportSingleplayerLeaderboardScoreProfileUpdateError (Server player profile update error)", error, postScoreErrorCallback);
	}

	private void ReportSingleplayerLeaderboardScoreError(Exception error)
	{
		Helpers.DefaultBelviniaErrorHandling("BelviniaUserLeaderboardsHandler::ReportSingleplayerLeaderboardScoreError", error, postScoreErrorCallback);
	}

	/// <summary>
	/// Stores the parameters and callbacks in fields, then reaches GetFriendsSuccess either
	/// directly with the cached friends or after loading them. The friends argument is not read
	/// there; the list is re-read from the user when scores arrive.
	/// </summary>
	public void GetSingleplayerLeaderboardScores(			int _stageNumber,
															CompetitionType _competitionType,
															LeaderboardCallback _getScoresCallback,
															ErrorCallback _getScoresErrorCallback	)
	{
		Helpers.DebugLog("BelviniaUserLeaderboardsHandler::GetSingleplayerLeaderboardScores - stageNumber: " + _stageNumber + ", competitionType: " + _competitionType, DebugType.GENERIC);

		getScoresCallback = _getScoresCallback;
		getScoresErrorCallback = _getScoresErrorCallback;

		getScoresStageNumber = _stageNumber;
		getScoresCompetitionType = _competitionType;


		// A null list means friends were never loaded; an empty list counts as loaded and triggers
		// no request.
		if (BelviniaManager.Instance.User.Friends == null) BelviniaManager.Instance.GetFriends(GetFriendsSuccess, GetFriendsError);
		else GetFriendsSuccess(BelviniaManager.Instance.User.Friends);
	}
	private void GetFriendsSuccess(List<BelviniaUser> friends)
	{ 		
		LeaderboardsService.Instance.GetSingleByName(GetSingleplayerLeaderboardName(getScoresCompetitionType, getScoresStageNumber), GetSingleplayerLeaderboardForScoresSuccess, GetSingleplayerLeaderboardForScoresError, true);
	}
	private void GetFriendsError(string error)
	{
		// The error text is dropped and null is passed in place of an exception.
		Helpers.DefaultBelviniaErrorHandling("BelviniaUserLeaderboardsHandler::GetFriendsError", null, getScoresErrorCallback);
	}
	private void GetSingleplayerLeaderboardForScoresSuccess(Leaderboard leaderboard)
	{
		Helpers.DebugLog("BelviniaUserLeaderboardsHandler::GetSingleplayerLeaderboardForScoresSuccess - leaderboard name: " + leaderboard.name, DebugType.GENERIC);
		Helpers.DebugLog("BelviniaUserLeaderboardsHandler::GetSingleplayerLeaderboardForScoresSuccess - RelationID: " + BelviniaManager.Instance.User.RelationId, DebugType.GENERIC);

		// With a relation id the friends' scores are requested; without one only the player's own
		// score is fetched, so both paths end in GetSingleplayerLeaderboardScoresSuccess.
		if (BelviniaManager.Instance.User.RelationId != null) LeaderboardsService.Instance.GetFriendsScores(BelviniaManager.Instance.User.RelationId, GetSingleplayerLeaderboardScoresSuccess, GetSingleplayerLeaderboardScoresError);
		else LeaderboardsService.Instance.GetMyScore(GetSingleplayerLeaderboardScoresOnlyPlayerScoreSuccess, GetSingleplayerLeaderboardScoresError);
	}
	private void GetSingleplayerLeaderboardForScoresError(Exception error)
	{
		Helpers.DefaultBelviniaErrorHandling("BelviniaUserLeaderboardsHandler::GetSingleplayerLeaderboardForScoresError", error, getScoresErrorCallback);
	}

	private void GetSingleplayerLeaderboardScoresOnlyPlayerScoreSuccess(Score score)
	{
		Helpers.DebugLog("BelviniaUserLeaderboardsHandler::GetSingleplayerLeaderboardScoresOnlyPlayerScoreSuccess - score: " + (score != null ? score.value.ToString() : "NULL"), DebugType.GENERIC);
		// Wraps the single score in a one-element array; if score is null the array holds one null
		// entry, which the loop skips.
		GetSingleplayerLeaderboardScoresSuccess(new Score[1] { score });
	}

	/// <summary>
	/// An entry is kept only when value, rank and profile_id are all set. It maps to the current
	/// user when profile_id matches the current profile, otherwise to each friend with that profile
	/// id. The stored data come from the matched user's profile properties, not from score.value.
	/// For example, scores for the player at rank 4, a listed friend at rank 2 and an entry with
	/// null rank give two values, in the service's order.
	/// </summary>
	private void GetSingleplayerLeaderboardScoresSuccess(Score[] scores)
	{
		Helpers.DebugLog("BelviniaUserLeaderboardsHandler::GetSingleplayerLeaderboardScoresSuccess - scores count: " + (scores != null ? scores.Length.ToString() : "NULL"), DebugType.GENERIC);

        List<BelviniaLeaderboardValue> belviniaLeaderboardValues = new List<BelviniaLeaderboardValue>();
        List<BelviniaUser> userFriends = BelviniaManager.Instance.User.Friends;

		if (scores != null)
		{
            int scoresCount = scores.Length;
            for (int e = 0; e < scoresCount; e++)
            {
                Score score = scores[e];
                
				Helpers.DebugLog("BelviniaUserLeaderboardsHandler::GetSingleplayerLeaderboardScoresSuccess - checking score of: " + (score != null && score.profile_id != null ? score.profile_id.ToString() : "NULL"), DebugType.GENERIC);
				Helpers.AssertWarning(score != null && score.profile_id != null, "BelviniaUserLeaderboardsHandler::GetSingleplayerLeaderboardScoresSuccess - score.profile_id is null");
				Helpers.AssertWarning(score != null && score.value != null, "BelviniaUserLeaderboardsHandler::GetSingleplayerLeaderboardScoresSuccess - score.value is null");
				Helpers.AssertWarning(score != null && score.rank != null, "BelviniaUserLeaderboardsHandler::GetSingleplayerLeaderboardScoresSuccess - score.rank is null");

				if (score != null && score.value != null)
                {
					if (score.rank != null && score.profile_id != null)
					{
						// The player's entry needs no friends list, so it is added even when
						// userFriends is null.
						if (score.profile_id.Equals(ProfilesService.Instance.CurrentProfile.id)) belviniaLeaderboardValues.Add(new BelviniaLeaderboardValue(BelviniaManager.Instance.User, score.rank != null ? score.rank.Value : 1, GetSingleplayerLeaderboardValueDataFromProfileProperties(BelviniaManager.Instance.User.BelviniaProfile.properties)));
						else if (userFriends != null)
						{
							// Each matching friend is added, so a profile id that appears twice in
							// the friends list yields two values.
							foreach(BelviniaUser user in userFriends)
							{
								Helpers.AssertError(user != null, "BelviniaUserLeaderboardsHandler::GetSingleplayerLeaderboardScoresSuccess - friend is null");
								Helpers.AssertError(user.BelviniaProfile != null, "BelviniaUserLeaderboardsHandler::GetSingleplayerLeaderboardScoresSuccess - friend.BelviniaProfile is null");
								Helpers.AssertError(user.BelviniaProfile == null || user.BelviniaProfile.id != null, "BelviniaUserLeaderboardsHandler::GetSingleplayerLeaderboardScoresSuccess - friend.BelviniaProfile.id is null");
								// A friend without a profile or profile id is skipped here rather
								// than compared.
								if (user != null && user.BelviniaProfile != null && user.BelviniaProfile.id != null && user.BelviniaProfile.id.Equals(score.profile_id))
								{
									belviniaLeaderboardValues.Add(new BelviniaLeaderboardValue(user, score.rank != null ? score.rank.Value : 1, GetSingleplayerLeaderboardValueDataFromProfileProperties(user.BelviniaProfile.properties)));
									Helpers.DebugLog("BelviniaUserLeaderboardsHandler::GetSingleplayerLeaderboardScoresSuccess - found friend score: " + user.FBUser.Name + ", score: " + (score.value != null ? score.value.Value : -1), DebugType.GENERIC);
								}
							}
						}
					}
                }
            }
        }

		// Called even when nothing matched, with an empty list.
		if (getScoresCallback != null) getScoresCallback(belviniaLeaderboardValues);
	}

	private void GetSingleplayerLeaderboardScoresError(Exception error)
	{
		Helpers.DefaultBelviniaErrorHandling("BelviniaUserLeaderboardsHandler::GetSingleplayerLeaderboardScoresError", error, getScoresErrorCallback);
	}

	public static Profile SetSingleplayerLeaderboardValueDataForProfileProperties(Profile profile, int score)
	{
		return null;
	}

	/// <summary>
	/// Reads team details stored under keys prefixed with the current leaderboard name, so the
	/// matching leaderboard must be current first. Example: for Leaderboard_Singleplayer_FenvaLin_03 the
	/// score key is HighScoreData_Leaderboard_Singleplayer_FenvaLin_03_Score.
	/// </summary>
	public static BelviniaLeaderboardValueData GetSingleplayerLeaderboardValueDataFromProfileProperties(Dictionary<string, object> properties)
	{
		Helpers.DebugLog("BelviniaUserLeaderboardsHandler::GetSingleplayerLeaderboardValueDataFromProfileProperties", DebugType.GENERIC);

		// Every key below shares this prefix, so all values come from one leaderboard's stored
		// data.
		string leaderboardNameBasedPropertyPrefix = "HighScoreData_" + LeaderboardsService.Instance.CurrentLeaderboard.name + "_";
		Helpers.DebugLog("BelviniaUserLeaderboardsHandler::GetSingleplayerLeaderboardValueDataFromProfileProperties - leaderboard prefix: " + leaderboardNameBasedPropertyPrefix, DebugType.GENERIC);

		Helpers.AssertError(properties != null, "BelviniaUserLeaderboardsHandler::GetSingleplayerLeaderboardValueDataFromProfileProperties - properties are NULL!");

		// Missing keys fall back to score -1, team value 0, jersey and nationality 0. The casts
		// unbox directly, so int fields must hold a boxed int and TeamValue a boxed double, which
		// is then narrowed to float.
		int 	score = properties.ContainsKey(leaderboardNameBasedPropertyPrefix + "Score") ? (int)properties[leaderboardNameBasedPropertyPrefix + "Score"] : -1;
		float	teamValue = properties.ContainsKey(leaderboardNameBasedPropertyPrefix + "TeamValue") ? (float)(double)properties[leaderboardNameBasedPropertyPrefix + "TeamValue"] : 0f;
		int 	jerseyId = properties.ContainsKey(leaderboardNameBasedPropertyPrefix + "JerseyId") ? (int)properties[leaderboardNameBasedPropertyPrefix + "JerseyId"] : 0;
		int 	nationalityId = properties.ContainsKey(leaderboardNameBasedPropertyPrefix + "NationalityId") ? (int)properties[leaderboardNameBasedPropertyPrefix + "NationalityId"] : 0;
		// Five cyclist slots suffixed 1 to 5; a missing slot defaults to its own index, so an
		// empty dictionary gives {1,2,3,4,5}.
		int[]	teamCyclistsIds = new int[5] 	{	
													properties.ContainsKey(leaderboardNameBasedPropertyPrefix + "TeamCyclistsIds1") ? (int)properties[leaderboardNameBasedPropertyPrefix + "TeamCyclistsIds1"] : 1,
													properties.ContainsKey(leaderboardNameBasedPropertyPrefix + "TeamCyclistsIds2") ? (int)properties[leaderboardNameBasedPropertyPrefix + "TeamCyclistsIds2"] : 2,
													properties.ContainsKey(leaderboardNameBasedPropertyPrefix + "TeamCyclistsIds3") ? (int)properties[leaderboardNameBasedPropertyPrefix + "TeamCyclistsIds3"] : 3,
													properties.ContainsKey(leaderboardNameBasedPropertyPrefix + "TeamCyclistsIds4") ? (int)properties[leaderboardNameBasedPropertyPrefix + "TeamCyclistsIds4"] : 4,
													properties.ContainsKey(leaderboardNameBasedPropertyPrefix + "TeamCyclistsIds5") ? (int)properties[leaderboardNameBasedPropertyPrefix + "TeamCyclistsIds5"] : 5
												};
		// Bike levels for the same five slots, each defaulting to 0 when absent.
		int[]	bikeLevels = new int[5] 	{	
												properties.ContainsKey(leaderboardNameBasedPropertyPrefix + "BikeLevels1") ? (int)properties[leaderboardNameBasedPropertyPrefix + "BikeLevels1"] : 0,
												properties.ContainsKey(leaderboardNameBasedPropertyPrefix + "BikeLevels2") ? (int)properties[leaderboardNameBasedPropertyPrefix + "BikeLevels2"] : 0,
												properties.ContainsKey(leaderboardNameBasedPropertyPrefix + "BikeLevels3") ? (int)properties[leaderboardNameBasedPropertyPrefix + "BikeLevels3"] : 0,
												properties.ContainsKey(leaderboardNameBasedPropertyPrefix + "BikeLevels4") ? (int)properties[leaderboardNameBasedPropertyPrefix + "BikeLevels4"] : 0,
												properties.ContainsKey(leaderboardNameBasedPropertyPrefix + "BikeLevels5") ? (int)properties[leaderboardNameBasedPropertyPrefix + "BikeLevels5"] : 0
											};
											
		Helpers.DebugLog("BelviniaUserLeaderboardsHandler::GetSingleplayerLeaderboardValueDataFromProfileProperties - score: " + score, DebugType.GENERIC);

		return (new BelviniaLeaderboardValueData(score, teamValue, jerseyId, nationalityId, teamCyclistsIds, bikeLevels));
	}

	/// <summary>
	/// Stage numbers are zero-padded to two digits, e.g. Tour stage 3 gives
	/// Leaderboard_Singleplayer_FenvaLin_03; every competition other than Tour maps to LV.
	/// </summary>
	private string GetSingleplayerLeaderboardName(CompetitionType competitionType, int stageNumber)
	{
		string competitionName = competitionType == CompetitionType.Tour ? "FenvaLin" : "LV";
		// The "00" format pads to at least two digits, so stage 12 stays 12 and stage 123 keeps
		// all three digits.
		return ("Leaderboard_Singleplayer_" + competitionName + "_" + stageNumber.ToString("00"));
	}

	#endregion //functions


	#region helper_classes

	// internal class to track progress of score sending
	//-------------------------------------------------
	private class ScoreToSend
	{
		/// <summary>
		/// Score and team details for one submission; Data.Score must be above 0 to be sent.
		/// </summary>
		public BelviniaLeaderboardValueData Data;
		/// <summary>
		/// Together with StageNumber, selects the target leaderboard through
		/// GetSingleplayerLeaderboardName.
		/// </summary>
		public CompetitionType CompetitionType;
		public int StageNumber;

		public ScoreToSend(BelviniaLeaderboardValueData _data, CompetitionType _competitionType, int _stageNumber)
		{
			Data = _data;
			CompetitionType = _competitionType;
			StageNumber = _stageNumber;
		}
	}

	#endregion //helper_classes
}
