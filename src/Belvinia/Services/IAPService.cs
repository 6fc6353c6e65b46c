using System;
using BestHTTP;
using Belvinia.Core;
using Belvinia.Entities;

namespace Belvinia.Services
{
    /// <summary>
    /// In-app purchases ("iap/transactions"): a transaction is started for a package before the store
    /// purchase, then completed with the store's receipt, which the platform checks before crediting the
    /// package's contents.
    /// </summary>
    public class IAPService : CommunicationModule
    {
        const string BASE_URI = "iap/transactions";

        static IAPService _instance;

        public IAPService()
        {
            SessionsService = Belvinia.Services.SessionsService.Instance;
        }

        public static IAPService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new IAPService();
                }
                return _instance;
            }
        }

        public void Start(string packageId, Action<IAPTransaction> callback, Action<Exception> errorCallback = null)
        {
            if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(packageId, "packageId", errorCallback))
                return;

            string profileId = currentProfileId(errorCallback);
            if (profileId == null)
                return;

            var body = new DictionaryBasedEntity();
            body.Data["profile_id"] = profileId;
            body.Data["package_id"] = packageId;
            requestEntity(BASE_URI, HTTPMethods.Post, body.ToJSONSkipNulls(), callback, errorCallback);
        }

        public void Buy(string transactionId, string payload, string localizedPrice, Action<IAPTransaction> callback, Action<Exception> errorCallback = null)
        {
            Buy(transactionId, payload, null, localizedPrice, callback, errorCallback);
        }

        /// <summary>
        /// Completes the transaction with the store receipt (payload) and its signature, when the store gives
        /// one.
        /// </summary>
        public void Buy(string transactionId, string payload, string signature, string localizedPrice, Action<IAPTransaction> callback, Action<Exception> errorCallback = null)
        {
            if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(transactionId, "transactionId", errorCallback))
                return;

            var body = new DictionaryBasedEntity();
            body.Data["payload"] = payload;
            body.Data["signature"] = signature;
            body.Data["localized_price"] = localizedPrice;
            requestEntity(attachUrlParameter(transactionId, BASE_URI), HTTPMethods.Put, body.ToJSONSkipNulls(), callback, errorCallback);
        }
    }
}
