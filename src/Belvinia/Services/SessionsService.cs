using System;
using System.Collections.Generic;
using BestHTTP;
using Belvinia.Core;
using Belvinia.Entities;

namespace Belvinia.Services
{
    /// <summary>
    /// Password sign-in: opens the session (kept as CurrentSession) that every other service's requests are
    /// made in.
    /// </summary>
    public class SessionsService : CommunicationModule, ISessionsService
    {
        const string BASE_URI = "sessions";

        static SessionsService _instance;

        public SessionsService()
        {
            SessionsService = this;
        }

        public static SessionsService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SessionsService();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The open session; null when logged out.
        /// </summary>
        public Session CurrentSession { get; set; }

        /// <summary>
        /// Signs in to the configured application; the session also becomes CurrentSession.
        /// </summary>
        public void Login(LoginData loginData, Action<Session> callback, Action<Exception> errorCallback = null)
        {
            if (!ValidatorTools.ArgumentIsNotNull(loginData, "loginData", errorCallback))
                return;

            var body = new DictionaryBasedEntity(loginData.Data);
            body.Data["application_id"] = Settings.ApplicationID;
            requestEntity<Session>(BASE_URI, HTTPMethods.Post, body.ToJSONSkipNulls(), (session) =>
            {
                CurrentSession = session;
                CallbackTools.NotifySuccess(session, callback);
            }, errorCallback);
        }

        /// <summary>
        /// Closes the current session on the platform and forgets it.
        /// </summary>
        public void Logout(Action callback, Action<Exception> errorCallback)
        {
            if (CurrentSession == null)
            {
                CallbackTools.Call(callback);
                return;
            }
            requestText(BASE_URI + "/current", HTTPMethods.Delete, null, (text) =>
            {
                CurrentSession = null;
                CallbackTools.Call(callback);
            }, errorCallback);
        }
    }
}
