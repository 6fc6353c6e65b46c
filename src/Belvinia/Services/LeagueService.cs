/*
 * Builds league URIs for a profile in an application and makes three calls on them: reading the
 * profile's league, listing its group's scores and posting a score. Every public method first runs
 * leagueUri, which validates both ids and reports a failure through errorCallback. A null result
 * from leagueUri stops the method before any request is made. Each instance takes its session
 * holder from SessionsService.Instance when it is constructed.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using Belvinia.Core;
using Belvinia.Entities;

namespace Belvinia.Services
{
    /// <summary>
    /// Leagues ("leagues/{application_id}/{profile_id}"): the league a profile is placed in by its accumulated
    /// score, the scores of its league group, and score submission.
    /// </summary>
    public class LeagueService : CommunicationModule
    {
        const string BASE_URI = "leagues";
        const string SCORES = "scores";

        static LeagueService _instance;

        public LeagueService()
        {
            // The namespace-qualified name points at the SessionsService class, not at the
            // inherited property of the same name that is being assigned. Every service built this
            // way shares the session holder of SessionsService.Instance.
            SessionsService = Belvinia.Services.SessionsService.Instance;
        }

        public static LeagueService Instance
        {
            get
            {
                // The instance is created on first access, and later reads return the same object.
                if (_instance == null)
                {
                    _instance = new LeagueService();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The profile's league; an UndefinedObjectException when it is in none.
        /// </summary>
        public void GetLeagueInfo(string profileId, string applicationId, Action<LeagueInfo> callback, Action<Exception> errorCallback = null)
        {
            string uri = leagueUri(profileId, applicationId, errorCallback);
            if (uri == null)
                return;

            requestEntity(uri, HTTPMethods.Get, null, callback, errorCallback);
        }

        /// <summary>
        /// Scores of the profile's league group, each with the listed profile properties.
        /// </summary>
        public void ViewLeagueScores(string profileId, string applicationId, Action<Score[]> callback, Action<Exception> errorCallback = null, List<string> profileProperties = null)
        {
            string uri = leagueUri(profileId, applicationId, errorCallback);
            if (uri == null)
                return;

            // Scores hang below the league URI, so the path becomes
            // leagues/{applicationId}/{profileId}/scores.
            uri = attachUrlParameter(SCORES, uri);
            // An empty list adds no query string. For a list of name and level, the properties
            // parameter carries the value name,level.
            if (profileProperties != null && profileProperties.Count > 0)
            {
                uri += "?" + queryParameter("properties", string.Join(",", profileProperties.ToArray()));
            }
            requestEntities(uri, HTTPMethods.Get, null, callback, errorCallback);
        }

        /// <summary>
        /// Adds value to the profile's league score.
        /// </summary>
        public void SubmitScore(string profileId, string applicationId, int value, Action<Score> callback, Action<Exception> errorCallback = null)
        {
            string uri = leagueUri(profileId, applicationId, errorCallback);
            if (uri == null)
                return;

            var body = new DictionaryBasedEntity();
            // The body carries only the amount, because the profile and the application travel in
            // the URI.
            body.Data["value"] = value;
            requestEntity(attachUrlParameter(SCORES, uri), HTTPMethods.Post, body.ToJSONSkipNulls(), callback, errorCallback);
        }

        string leagueUri(string profileId, string applicationId, Action<Exception> errorCallback)
        {
            if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(profileId, "profileId", errorCallback))
                return null;

            if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(applicationId, "applicationId", errorCallback))
                return null;

            // The inner call attaches applicationId first, so the application id comes before the
            // profile id in the path.
            return attachUrlParameter(profileId, attachUrlParameter(applicationId, BASE_URI));
        }
    }
}
