/*
 * Sends purchase requests for single items or for item packages. Both public methods reduce to buy
 * and differ only in the id and label field names they fill. buy validates the price, looks up the
 * current profile's id and posts one body to transactions. The resulting BuyTransaction is passed
 * to callback.
 */
using System;
using BestHTTP;
using Belvinia.Core;
using Belvinia.Entities;

namespace Belvinia.Services
{
    /// <summary>
    /// Purchases paid with the player's currencies ("transactions"): the platform takes the price from the
    /// current profile's inventory and adds what was bought.
    /// </summary>
    public class TransactionService : CommunicationModule
    {
        const string BASE_URI = "transactions";

        static TransactionService _instance;

        public TransactionService()
        {
            SessionsService = Belvinia.Services.SessionsService.Instance;
        }

        public static TransactionService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TransactionService();
                }
                return _instance;
            }
        }

        public void BuyItem(Item item, Price price, Action<BuyTransaction> callback, Action<Exception> errorCallback = null)
        {
            if (!ValidatorTools.ArgumentIsNotNull(item, "item", errorCallback))
                return;

            // For an item, the body holds profile_id, item_id, item_label and price. BuyPackage
            // uses package_id and package_label instead.
            buy("item_id", item.id, "item_label", item.label, price, callback, errorCallback);
        }

        public void BuyPackage(ItemPackage package, Price price, Action<BuyTransaction> callback, Action<Exception> errorCallback = null)
        {
            if (!ValidatorTools.ArgumentIsNotNull(package, "package", errorCallback))
                return;

            buy("package_id", package.id, "package_label", package.label, price, callback, errorCallback);
        }

        void buy(string idField, string id, string labelField, string label, Price price, Action<BuyTransaction> callback, Action<Exception> errorCallback)
        {
            if (!ValidatorTools.ArgumentIsNotNull(price, "price", errorCallback))
                return;

            // The caller never passes in a profile. A null id from currentProfileId stops the
            // purchase before any request is sent.
            string profileId = currentProfileId(errorCallback);
            if (profileId == null)
                return;

            var body = new DictionaryBasedEntity();
            body.Data["profile_id"] = profileId;
            body.Data[idField] = id;
            body.Data[labelField] = label;
            // The Price object itself goes into the body and is serialized along with it.
            body.Data["price"] = price;
            requestEntity(BASE_URI, HTTPMethods.Post, body.ToJSONSkipNulls(), callback, errorCallback);
        }
    }
}
