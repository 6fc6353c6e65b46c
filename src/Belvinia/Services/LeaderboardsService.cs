/*
 * Wraps the leaderboard calls around one piece of state, CurrentLeaderboard. GetSingleByName looks
 * a leaderboard up by application id and name and can store the result there. Every score call
 * then builds its path from that leaderboard's id through scoresUri, so a score call made before a
 * leaderboard is set stops with an InvalidSDKUsageException. Submitting and reading one's own
 * score also need a current profile id; listing and counting scores do not.
 */
using System;
using System.Globalization;
using BestHTTP;
using Belvinia.Core;
using Belvinia.Entities;

namespace Belvinia.Services
{
    /// <summary>
    /// Leaderboards ("leaderboards"): found by name, then the score calls work on CurrentLeaderboard for the
    /// current profile.
    /// </summary>
    public class LeaderboardsService : CommunicationModule
    {
        const string BASE_URI = "leaderboards";
        const string SCORES = "scores";

        /// <summary>
        /// Created on the first read of Instance and reused. A CurrentLeaderboard set through
        /// Instance is therefore seen by every later caller of Instance.
        /// </summary>
        static LeaderboardsService _instance;

        public LeaderboardsService()
        {
            SessionsService = Belvinia.Services.SessionsService.Instance;
        }

        public static LeaderboardsService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new LeaderboardsService();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The leaderboard the score calls work on.
        /// </summary>
        public Leaderboard CurrentLeaderboard { get; set; }

        /// <summary>
        /// The leaderboard of that name; with makeCurrent it also becomes CurrentLeaderboard.
        /// </summary>
        public void GetSingleByName(string name, Action<Leaderboard> callback, Action<Exception> errorCallback = null, bool makeCurrent = false)
        {
            if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(name, "name", errorCallback))
                return;

            // Built from the inside out: the base path, then the application id, then the literal
            // "name" segment, then the name itself.
            string uri = attachUrlParameter(name, attachUrlParameter("name", attachUrlParameter(currentApplicationId(), BASE_URI)));
            requestEntity<Leaderboard>(uri, HTTPMethods.Get, null, (leaderboard) =>
            {
                // CurrentLeaderboard changes only after a successful reply, so a failed lookup
                // keeps the previous leaderboard.
                if (makeCurrent)
                {
                    CurrentLeaderboard = leaderboard;
                }
                CallbackTools.NotifySuccess(leaderboard, callback);
            }, errorCallback);
        }

        public void SubmitScore(int value, Action<Score> callback, Action<Exception> errorCallback = null)
        {
            string uri = scoresUri(errorCallback);
            // currentProfileId is skipped when there is no leaderboard, so that failure produces a
            // single error. A null from either step ends the call before any request is sent.
            string profileId = uri != null ? currentProfileId(errorCallback) : null;
            if (profileId == null)
                return;

            var body = new DictionaryBasedEntity();
            body.Data["profile_id"] = profileId;
            body.Data["value"] = value;
            requestEntity(uri, HTTPMethods.Post, body.ToJSONSkipNulls(), callback, errorCallback);
        }

        /// <summary>
        /// The current profile's score (rank and value unset when it has none).
        /// </summary>
        public void GetMyScore(Action<Score> callback, Action<Exception> errorCallback = null)
        {
            string uri = scoresUri(errorCallback);
            string profileId = uri != null ? currentProfileId(errorCallback) : null;
            if (profileId == null)
                return;

            // The profile id is appended after the scores path of the current leaderboard, so each
            // profile's score has its own path.
            requestEntity(attachUrlParameter(profileId, uri), HTTPMethods.Get, null, callback, errorCallback);
        }

        /// <summary>
        /// A page of scores, best first, each with the profile's name and the listed profile properties.
        /// </summary>
        public void GetScores(Action<Score[]> callback, Action<Exception> errorCallback = null, uint limit = 100, uint offset = 0, string[] profileProperties = null)
        {
            string uri = scoresUri(errorCallback);
            if (uri == null)
                return;

            // Both paging parameters are always sent, with invariant-culture digits. offset counts
            // the scores skipped, so with limit 100 the second page uses offset 100.
            uri += "?" + queryParameter("limit", limit.ToString(CultureInfo.InvariantCulture))
                + "&" + queryParameter("offset", offset.ToString(CultureInfo.InvariantCulture));
            // Properties are added only when at least one is named, joined by commas; for example
            // {"level", "avatar"} becomes "level,avatar".
            if (profileProperties != null && profileProperties.Length > 0)
            {
                uri += "&" + queryParameter("properties", string.Join(",", profileProperties));
            }
            requestEntities(uri, HTTPMethods.Get, null, callback, errorCallback);
        }

        /// <summary>
        /// Scores of the profiles in the given relation (e.g. friends).
        /// </summary>
        public void GetFriendsScores(string relationId, Action<Score[]> callback, Action<Exception> errorCallback = null)
        {
            string uri = scoresUri(errorCallback);
            if (uri == null)
                return;

            // relationId is not checked here, so a null or empty id is passed to queryParameter as
            // it is.
            requestEntities(uri + "?" + queryParameter("relation_id", relationId), HTTPMethods.Get, null, callback, errorCallback);
        }

        /// <summary>
        /// Number of scores on the leaderboard.
        /// </summary>
        public void Count(Action<uint> callback, Action<Exception> errorCallback = null)
        {
            string uri = scoresUri(errorCallback);
            if (uri == null)
                return;

            requestText(attachUrlParameter("count", uri), HTTPMethods.Get, null, (text) =>
            {
                uint count;
                // The reply must be bare integral text. "42" gives 42, while "-1", "4.5" or a
                // quoted "\"42\"" fail and are reported as a protocol error.
                if (!uint.TryParse(text, out count))
                {
                    CallbackTools.NotifyError(new ProtocolBrokenException(string.Format("Non-integral value ({0}) returned back from the server", text)), errorCallback);
                    return;
                }
                CallbackTools.NotifySuccess(count, callback);
            }, errorCallback);
        }

        string scoresUri(Action<Exception> errorCallback)
        {
            // Checked on every call, because CurrentLeaderboard has a public setter and can be
            // replaced or cleared between calls.
            if (CurrentLeaderboard == null)
            {
                CallbackTools.NotifyError(new InvalidSDKUsageException("Current leaderboard not set."), errorCallback);
                return null;
            }
            // Gives the scores path of the current leaderboard. Callers append the profile id,
            // "count" or a query string to it.
            return attachUrlParameter(SCORES, attachUrlParameter(CurrentLeaderboard.id, BASE_URI));
        }
    }
}
