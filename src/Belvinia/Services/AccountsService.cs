/*
 * Sends account requests to the "accounts" path through the CommunicationModule helpers. Create
 * posts the account's non-null fields, and Update puts them under the account's id. When the
 * account has no id, Update uses the current session's account id. Both stop before sending when a
 * validation check fails.
 */
using System;
using BestHTTP;
using Belvinia.Core;
using Belvinia.Entities;

namespace Belvinia.Services
{
    /// <summary>
    /// Player accounts: creation (no session needed) and changes to the logged-in account.
    /// </summary>
    public class AccountsService : CommunicationModule
    {
        const string BASE_URI = "accounts";

        /// <summary>
        /// Created on the first read of Instance and reused after that.
        /// </summary>
        static AccountsService _instance;

        public AccountsService()
        {
            // Update reads the current session from here when it needs a fallback account id.
            SessionsService = Belvinia.Services.SessionsService.Instance;
        }

        public static AccountsService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AccountsService();
                }
                return _instance;
            }
        }

        public void Create(Account account, Action<Account> callback, Action<Exception> errorCallback = null)
        {
            if (!ValidatorTools.ArgumentIsNotNull(account, "account", errorCallback))
                return;

            requestEntity(BASE_URI, HTTPMethods.Post, account.ToJSONSkipNulls(), callback, errorCallback);
        }

        /// <summary>
        /// Changes the fields set on account; without an id the session's account is changed.
        /// </summary>
        public void Update(Account account, Action<Exception> errorCallback = null, Action callback = null)
        {
            if (!ValidatorTools.ArgumentIsNotNull(account, "account", errorCallback))
                return;

            string accountId = account.id;
            // Only a null id takes this fallback, and an explicit id is used as given. An
            // empty-string id skips the fallback and then fails the check below. With no id and no
            // session, nothing is sent.
            if (accountId == null && SessionsService.CurrentSession != null)
            {
                accountId = SessionsService.CurrentSession.account_id;
            }
            if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(accountId, "account id", errorCallback))
                return;

            // The reply text is ignored. callback takes no arguments and only signals that the
            // request succeeded.
            requestText(attachUrlParameter(accountId, BASE_URI), HTTPMethods.Put, account.ToJSONSkipNulls(), (text) =>
            {
                CallbackTools.Call(callback);
            }, errorCallback);
        }
    }
}
