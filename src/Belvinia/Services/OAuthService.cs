/*
 * Talks to the oauth endpoints. LogIn posts to oauth/sessions and stores the returned session as
 * the current one; IsUserIdUsed reads a yes/no answer from oauth/{provider}/{userId};
 * EnableAuthorization posts a link to oauth/accounts. Each method rejects an empty provider or
 * user id through errorCallback before sending anything, while the access token is passed on as
 * given. LogIn is the only method here that changes the shared session state.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using Belvinia.Core;
using Belvinia.Entities;

namespace Belvinia.Services
{
    /// <summary>
    /// Sign-in through an outside provider (e.g. "facebook") and linking such sign-ins to the account.
    /// </summary>
    public class OAuthService : CommunicationModule
    {
        const string BASE_URI = "oauth";

        static OAuthService _instance;

        public OAuthService()
        {
            SessionsService = Belvinia.Services.SessionsService.Instance;
        }

        public static OAuthService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new OAuthService();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Opens a session for the provider's user (creating the account first when autoCreateAccount); the
        /// session becomes the current one. additionalParameters are sent along with the sign-in.
        /// </summary>
        public void LogIn(string provider, string userId, string accessToken, bool autoCreateAccount, Action<Session> callback,
            Action<Exception> errorCallback = null, Dictionary<string, object> additionalParameters = null)
        {
            if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(provider, "provider", errorCallback))
                return;

            if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(userId, "userId", errorCallback))
                return;

            // The body starts from additionalParameters, and the fixed keys below are written
            // afterwards. They therefore replace any entries of the same name that the caller
            // passed.
            var body = new DictionaryBasedEntity(additionalParameters);
            body.Data["provider"] = provider;
            body.Data["user_id"] = userId;
            body.Data["access_token"] = accessToken;
            body.Data["auto_create_account"] = autoCreateAccount;
            // The application id comes from Settings, so Settings.ApplicationID must be set before
            // logging in.
            body.Data["application_id"] = Settings.ApplicationID;
            requestEntity<Session>(attachUrlParameter("sessions", BASE_URI), HTTPMethods.Post, body.ToJSONSkipNulls(), (session) =>
            {
                // The session is stored before the caller's callback runs, so requests made from
                // inside that callback already use the new session.
                SessionsService.CurrentSession = session;
                CallbackTools.NotifySuccess(session, callback);
            }, errorCallback);
        }

        /// <summary>
        /// Whether an account is already linked to the provider's user.
        /// </summary>
        public void IsUserIdUsed(string userId, string provider, Action<bool> callback, Action<Exception> errorCallback = null)
        {
            if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(provider, "provider", errorCallback))
                return;

            if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(userId, "userId", errorCallback))
                return;

            // userId comes first in the signature, but the path is built with provider first and
            // userId second.
            requestText(attachUrlParameter(userId, attachUrlParameter(provider, BASE_URI)), HTTPMethods.Get, null, (text) =>
            {
                // parseBool turns the plain response text into a bool before it reaches callback.
                CallbackTools.NotifySuccess(parseBool(text), callback);
            }, errorCallback);
        }

        /// <summary>
        /// Links the provider's user to the logged-in account.
        /// </summary>
        public void EnableAuthorization(string provider, string userId, string accessToken, Action<OAuthAccount> callback, Action<Exception> errorCallback = null)
        {
            if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(provider, "provider", errorCallback))
                return;

            if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(userId, "userId", errorCallback))
                return;

            // Unlike LogIn, this body sends no application id and no extra parameters. The link is
            // made for the account that is currently logged in.
            var body = new DictionaryBasedEntity();
            body.Data["provider"] = provider;
            body.Data["user_id"] = userId;
            body.Data["access_token"] = accessToken;
            requestEntity(attachUrlParameter("accounts", BASE_URI), HTTPMethods.Post, body.ToJSONSkipNulls(), callback, errorCallback);
        }
    }
}
