/*
 * Reads and changes the current profile's inventory under "inventories/{profile_id}".
 * GetMyInventory turns the platform's JSON object of label-to-count pairs into an ItemsCollection.
 * Adding and removing both go through change, which posts the items under the action's path
 * segment and passes the parsed boolean reply to callback. Each call stops without sending a
 * request when currentProfileId yields null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BestHTTP;
using Belvinia.Core;
using Belvinia.Entities;
using Belvinia.Entities.Inventory;

namespace Belvinia.Services
{
    /// <summary>
    /// The current profile's inventory ("inventories/{profile_id}"): item counts by label.
    /// </summary>
    public class InventoryService : CommunicationModule
    {
        const string BASE_URI = "inventories";

        static InventoryService _instance;

        public InventoryService()
        {
            SessionsService = Belvinia.Services.SessionsService.Instance;
        }

        public static InventoryService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new InventoryService();
                }
                return _instance;
            }
        }

        public void GetMyInventory(Action<ItemsCollection> callback, Action<Exception> errorCallback = null)
        {
            string profileId = currentProfileId(errorCallback);
            if (profileId == null)
                return;

            requestText(attachUrlParameter(profileId, BASE_URI), HTTPMethods.Get, null, (text) =>
            {
                var items = new ItemsCollection();
                try
                {
                    // For a reply such as {"sword": 2, "gold": 150}, the loop sets items["sword"]
                    // = 2 and items["gold"] = 150. A reply that is not a JSON object makes the
                    // cast throw, and a negative count makes Convert.ToUInt32 throw. Both errors
                    // land in the catch below.
                    var counts = (Dictionary<string, object>)JSONConverter.ToObject(text);
                    foreach (KeyValuePair<string, object> count in counts)
                    {
                        items[count.Key] = Convert.ToUInt32(count.Value, CultureInfo.InvariantCulture);
                    }
                }
                catch (Exception e)
                {
                    // Reported as a protocol error rather than passed through, so the caller sees
                    // a malformed inventory as the platform's fault.
                    CallbackTools.NotifyError(new ProtocolBrokenException("Inventory is not a JSON object of counts: " + e.Message), errorCallback);
                    // Returning here keeps callback from also running with a partly filled
                    // collection.
                    return;
                }
                CallbackTools.NotifySuccess(items, callback);
            }, errorCallback);
        }

        /// <summary>
        /// callback gets true once the items are added.
        /// </summary>
        public void AddItemsToMyInventory(ItemsCollection items, Action<bool> callback, Action<Exception> errorCallback = null)
        {
            change("add", items, callback, errorCallback);
        }

        /// <summary>
        /// callback gets false (and nothing is removed) when the inventory holds too few of an item.
        /// </summary>
        public void RemoveItemsFromMyInventory(ItemsCollection items, Action<bool> callback, Action<Exception> errorCallback = null)
        {
            change("remove", items, callback, errorCallback);
        }

        /// <summary>
        /// Shared by add and remove. The action string becomes the path segment after the profile
        /// id, so "add" and "remove" reach different endpoints with the same body.
        /// </summary>
        void change(string action, ItemsCollection items, Action<bool> callback, Action<Exception> errorCallback)
        {
            // A null items argument is caught before the profile lookup, so it is reported even
            // when no profile is set.
            if (!ValidatorTools.ArgumentIsNotNull(items, "items", errorCallback))
                return;

            string profileId = currentProfileId(errorCallback);
            if (profileId == null)
                return;

            requestText(attachUrlParameter(action, attachUrlParameter(profileId, BASE_URI)), HTTPMethods.Post, JSONConverter.ToJSON(items), (text) =>
            {
                // A false reply from parseBool still goes to callback, not errorCallback. For
                // remove, false means the inventory held too few of an item.
                CallbackTools.NotifySuccess(parseBool(text), callback);
            }, errorCallback);
        }
    }
}
